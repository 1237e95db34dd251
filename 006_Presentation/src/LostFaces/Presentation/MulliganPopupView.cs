/*
 * Card fan popup plus a confirm button whose click stream the mulligan presenter listens to.
 */
using R3;
using UnityEngine;
using UnityEngine.UI;

namespace LostFaces.Presentation
{
    public class MulliganPopupView : CardFanPopupView
    {
        [SerializeField] private CustomButton confirmButton;

        public Observable<Unit> OnConfirmClicked => confirmButton.OnClickObservable;
    }
}

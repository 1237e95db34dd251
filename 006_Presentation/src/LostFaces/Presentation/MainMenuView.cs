/*
 * Exposes the menu buttons as event streams and lets the presenter toggle three of them. Every
 * stream fires on pointer down rather than on a full click, so an action starts as soon as the
 * button is pressed.
 */
using R3;
using UnityEngine;
using UnityEngine.UI;

namespace LostFaces.Presentation
{
    public class MainMenuView : MonoBehaviour
    {
        [SerializeField] private CustomButton startGameButton;
        [SerializeField] private CustomButton continueButton;
        [SerializeField] private CustomButton tutorialButton;
        [SerializeField] private CustomButton deckEditorButton;
        [SerializeField] private CustomButton profilesButton;
        [SerializeField] private CustomButton quitButton;

        public Observable<Unit> OnStartGameClicked => startGameButton.OnPointerDownObservable;
        public Observable<Unit> OnContinueClicked => continueButton.OnPointerDownObservable;
        public Observable<Unit> OnTutorialClicked => tutorialButton.OnPointerDownObservable;
        public Observable<Unit> OnDeckEditorClicked => deckEditorButton.OnPointerDownObservable;
        public Observable<Unit> OnProfilesClicked => profilesButton.OnPointerDownObservable;
        public Observable<Unit> OnQuitClicked => quitButton.OnPointerDownObservable;

        /// <summary>
        /// Each setter toggles the button's whole GameObject, so a hidden button also receives no
        /// pointer input.
        /// </summary>
        public void SetProfilesVisible(bool visible) => profilesButton.gameObject.SetActive(visible);
        public void SetContinueVisible(bool visible) => continueButton.gameObject.SetActive(visible);
        public void SetTutorialVisible(bool visible) => tutorialButton.gameObject.SetActive(visible);
    }
}

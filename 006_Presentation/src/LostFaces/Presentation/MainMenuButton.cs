using DG.Tweening;
using R3;
using R3.Triggers;
using UnityEngine;

namespace LostFaces.Presentation
{
    /// <summary>
    /// Slides the two carets in from either side on hover and back out on exit.
    /// </summary>
    public class MainMenuButton : MonoBehaviour
    {
        [SerializeField] private CustomButton button;
        
        [SerializeField] private RectTransform leftCaret;
        [SerializeField] private RectTransform rightCaret;
        
        [SerializeField] private float distance;
        [SerializeField] private float inDuration;
        [SerializeField] private float outDuration;
        
        protected void Awake()
        {
            button.OnPointerEnterObservable.Subscribe(_ => OnHover()).AddTo(this);
            button.OnPointerExitObservable.Subscribe(_ => OnUnHover()).AddTo(this);
        }

        private void OnHover()
        {
            // From restarts each caret at its outer offset, so a hover during the exit tween jumps
            // back out before sliding in; the exit tween is killed so it cannot finish last.
            leftCaret.DOKill();
            rightCaret.DOKill();
            leftCaret.DOAnchorPosX(0, inDuration).From(new Vector2(-distance, 0)).SetEase(Ease.OutQuad);
            rightCaret.DOAnchorPosX(0, inDuration).From(new Vector2(distance, 0)).SetEase(Ease.OutQuad);
        }
        
        private void OnUnHover()
        {
            // Leaves the carets at the same offsets OnHover starts from, so the two tweens mirror
            // each other; the enter tween is killed so it cannot finish last.
            leftCaret.DOKill();
            rightCaret.DOKill();
            leftCaret.DOAnchorPosX(-distance, outDuration).SetEase(Ease.OutQuad);
            rightCaret.DOAnchorPosX(distance, outDuration).SetEase(Ease.OutQuad);
        }
    }
}

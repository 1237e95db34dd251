/*
 * A tutorial speech bubble sized to its message and kept beside a target transform, placed above
 * or below it according to the anchor. Show sets the text, picks the matching background, sizes
 * and positions the bubble, then scales it up from zero. Hide clears the target and scales the
 * bubble to zero before deactivating it and restoring its scale. LateUpdate re-places the bubble
 * while a target is set, so it follows the target after other updates have moved it.
 */
using R3;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class TutorialSpeechBubbleView : MonoBehaviour
{
	public enum BubbleAnchor { Hand, PlayerBoard, EnemyBoard, PlayerBoardBelow }

	public Observable<Unit> OnContinue => continueButton.OnClickObservable;

	[SerializeField] RectTransform root;
	[SerializeField] TextMeshProUGUI messageText;
	[SerializeField] CustomButton continueButton;
	[SerializeField] Vector2 handAnchorOffset = Vector2.zero;
	[SerializeField] Vector2 playerBoardAnchorOffset = Vector2.zero;
	[SerializeField] Vector2 enemyBoardAnchorOffset = Vector2.zero;
	[Header("Sizing")]
	[SerializeField] Vector2 minSize = new Vector2(120f, 90f);
	[SerializeField] float maxWidth = 225;
	[Header("Animation")]
	[SerializeField] float appearDuration = 0.25f;
	[SerializeField] float disappearDuration = 0.15f;
	[SerializeField] GameObject aboveBackground;
	[SerializeField] GameObject belowBackground;

	Transform _target;
	BubbleAnchor _anchor;
	/// <summary>
	/// Captured from root in Awake. It is the tween's target scale and feeds the offset math, so
	/// the offsets do not change while the bubble is scaling.
	/// </summary>
	Vector3 _baseScale = Vector3.one;

	void Awake()
	{
		if (root != null)
		{
			_baseScale = root.localScale;
			root.gameObject.SetActive(false);
		}

		SetContinueEnabled(false);
	}

	void LateUpdate() => UpdatePosition();

	public void Show(string text, Transform anchor, BubbleAnchor placement = BubbleAnchor.Hand)
	{
		_target = anchor;
		_anchor = placement;

		// EnemyBoard and PlayerBoardBelow sit below the target; the other anchors sit above it.
		var isBelow = placement == BubbleAnchor.EnemyBoard || placement == BubbleAnchor.PlayerBoardBelow;
		aboveBackground.SetActive(!isBelow);
		belowBackground.SetActive(isBelow);
		if (messageText != null) messageText.text = text;
		if (root == null) return;

		// Stops a running Hide tween, so its OnComplete cannot deactivate the bubble being shown.
		root.DOKill();
		root.gameObject.SetActive(true);
		Canvas.ForceUpdateCanvases();
		Resize();
		UpdatePosition();

		root.localScale = Vector3.zero;
		root.DOScale(_baseScale, appearDuration).SetEase(Ease.OutBack);
	}

	public void Hide()
	{
		// The target is cleared first, so the bubble stops following while it shrinks away.
		_target = null;
		if (root == null || !root.gameObject.activeSelf) return;

		root.DOKill();
		root.DOScale(Vector3.zero, disappearDuration).SetEase(Ease.InBack).OnComplete(() =>
		{
			root.localScale = _baseScale;
			root.gameObject.SetActive(false);
		});
	}

	public void SetContinueEnabled(bool on)
	{
		if (continueButton != null)
			continueButton.gameObject.SetActive(on);
	}

	void UpdatePosition()
	{
		if (_target == null || root == null) return;

		var parent = root.parent;
		// Uses the parent's lossy scale times the base scale rather than root's own lossy scale,
		// so the grow and shrink tweens do not shift the position.
		var worldScaleX = (parent != null ? parent.lossyScale.x : 1f) * _baseScale.x;
		var worldScaleY = (parent != null ? parent.lossyScale.y : 1f) * _baseScale.y;
		var halfHeight = root.rect.height * 0.5f;

		var localOffset = _anchor switch
		{
			BubbleAnchor.PlayerBoard => playerBoardAnchorOffset,
			BubbleAnchor.PlayerBoardBelow => playerBoardAnchorOffset,
			BubbleAnchor.EnemyBoard => enemyBoardAnchorOffset,
			_ => handAnchorOffset
		};

		var offsetX = localOffset.x * worldScaleX;
		var offsetY = (halfHeight + localOffset.y) * worldScaleY;
		// The whole vertical offset is negated, including the anchor offset's y, so below-anchored
		// bubbles are pushed downward by it.
		if (_anchor == BubbleAnchor.EnemyBoard || _anchor == BubbleAnchor.PlayerBoardBelow) offsetY = -offsetY;

		root.position = _target.position + new Vector3(offsetX, offsetY, 0f);
	}
	
	void Resize()
	{
		if (messageText == null || root == null) return;

		// Horizontal room the message can span, after subtracting the padding around the text.
		var padding = -(Vector2)messageText.rectTransform.sizeDelta;
		// The negated sizeDelta of the text rect is read as its total inset; for example, (-30,
		// -20) gives padding (30, 20), which is added back when sizing root.
		var maxTextWidth = Mathf.Max(1f, maxWidth - padding.x);

		var idealWidth = messageText.GetPreferredValues(messageText.text).x;
		// Text that fits on one line keeps its natural width. Longer text uses the narrowest width
		// with the same height, plus 1 as a margin over the search result.
		var targetWidth = idealWidth <= maxTextWidth ? idealWidth : BalancedWidth(maxTextWidth) + 1f;

		var height = messageText.GetPreferredValues(messageText.text, targetWidth, 0).y;

		var width = Mathf.Max(targetWidth + padding.x, minSize.x);
		// Clamping to minSize keeps very short messages at least 120 x 90.
		height = Mathf.Max(height + padding.y, minSize.y);
		root.sizeDelta = new Vector2(width, height);
	}
	
	float BalancedWidth(float maxTextWidth)
	{
		// The wrapped height at full width is the line count the search must not exceed.
		var targetHeight = messageText.GetPreferredValues(messageText.text, maxTextWidth, 0).y;

		// Binary search for the minimum width that still fits in the same 'targetHeight'.
		// Use an error of +-1
		float low = 1, high = maxTextWidth;
		// Twelve halvings narrow the range by a factor of 4096; with maxTextWidth under 4096, the
		// gap ends below one unit.
		for (var i = 0; i < 12; i++)
		{
			var mid = (low + high) * 0.5f;
			// More than 1 unit above the target height means the text wrapped onto another line,
			// so the width is too narrow. high only ever holds widths that fit, starting with
			// maxTextWidth itself.
			if (messageText.GetPreferredValues(messageText.text, mid, 0).y > targetHeight + 1f) low = mid;
			else high = mid;
		}
		return high;
	}
}

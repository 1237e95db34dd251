/*
 * Shows one mana slot. Its fill charges from 0 to 1 at a dimmed alpha, then Complete locks it full
 * at full alpha and punches its scale. SetMax swaps the gradient colours and material for a max
 * look and back, using the colours and material cached in Awake. ShowAsMissing paints a full slot
 * in a single colour. The slot is removed either by blinking or by shrinking, and each ends by
 * destroying the GameObject.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ManaView : MonoBehaviour
{
	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private Image fillImage;
	[SerializeField] private UIGradient fillGradient;
	[SerializeField] private Color maxColor1 = new Color(1f, 0.86f, 0.42f);
	[SerializeField] private Color maxColor2 = new Color(0.76f, 0.48f, 0.10f);
	[SerializeField] private Material maxGlowMaterial;
	[SerializeField] private float chargingAlpha = 0.5f;
	[SerializeField] private float fullAlpha = 1f;
	[SerializeField] private float completePunchScale = 0.4f;
	[SerializeField] private float completePunchDuration = 0.3f;
	[SerializeField] private float despawnDuration = 0.18f;

	/// <summary>
	/// Once Complete or ShowAsMissing sets this flag, further charge updates and Complete calls are
	/// ignored. Nothing here clears it.
	/// </summary>
	private bool _isFull;
	private bool _isMax;
	/// <summary>
	/// The starting gradient colours and material are captured in Awake so SetMax(false) can
	/// restore them.
	/// </summary>
	private Color _baseColor1;
	private Color _baseColor2;
	private Material _baseMaterial;

	private void Awake()
	{
		canvasGroup.alpha = chargingAlpha;

		if (fillImage != null)
		{
			fillImage.fillAmount = 0f;
			_baseMaterial = fillImage.material;
		}

		if (fillGradient != null)
		{
			_baseColor1 = fillGradient.m_color1;
			_baseColor2 = fillGradient.m_color2;
		}
	}

	public void SetChargeProgress(float progress01)
	{
		if (_isFull || fillImage == null)
		{
			return;
		}

		// Clamped, so 1.3 shows as full and -0.2 as empty, though neither marks the slot as full.
		fillImage.fillAmount = Mathf.Clamp01(progress01);
	}

	public void Complete()
	{
		if (_isFull)
		{
			return;
		}

		_isFull = true;
		// Running tweens are killed first so an earlier punch or fade cannot fight the new alpha
		// and scale.
		transform.DOKill();
		canvasGroup.DOKill();

		canvasGroup.alpha = fullAlpha;
		if (fillImage != null)
		{
			fillImage.fillAmount = 1f;
		}

		transform.DOPunchScale(Vector3.one * completePunchScale, completePunchDuration, vibrato: 6, elasticity: 0.6f);
	}

	public void SetMax(bool isMax)
	{
		// Returning early when nothing changes avoids reassigning the material and rebuilding the
		// mesh on every call.
		if (_isMax == isMax)
		{
			return;
		}

		_isMax = isMax;

		if (fillGradient != null)
		{
			fillGradient.m_color1 = isMax ? maxColor1 : _baseColor1;
			fillGradient.m_color2 = isMax ? maxColor2 : _baseColor2;
		}

		if (fillImage != null)
		{
			fillImage.material = isMax && maxGlowMaterial != null ? maxGlowMaterial : _baseMaterial;
			// Marks the image mesh dirty so it is rebuilt with the new gradient colours.
			fillImage.SetVerticesDirty();
		}
	}

	public void ShowAsMissing(Color color)
	{
		// Unlike Complete, this applies even to a slot that is already full, and it plays no
		// punch.
		_isFull = true;
		transform.DOKill();
		canvasGroup.DOKill();

		canvasGroup.alpha = fullAlpha;
		if (fillImage != null)
		{
			fillImage.fillAmount = 1f;
		}

		if (fillGradient != null)
		{
			fillGradient.m_color1 = color;
			fillGradient.m_color2 = color;
			fillImage.SetVerticesDirty();
		}
	}

	/// <summary>
	/// Each blink fades to 0.15 and back, taking perBlink seconds in all. For example, 3 blinks of
	/// 0.4 s destroy the object after 1.2 s.
	/// </summary>
	public void BlinkAndDestroy(int blinks, float perBlink)
	{
		var sequence = DOTween.Sequence();
		for (int i = 0; i < blinks; i++)
		{
			sequence.Append(canvasGroup.DOFade(0.15f, perBlink * 0.5f));
			sequence.Append(canvasGroup.DOFade(fullAlpha, perBlink * 0.5f));
		}

		sequence.OnComplete(() =>
		{
			// Unity's overloaded null check skips Destroy if the object is already gone.
			if (this != null)
			{
				Destroy(gameObject);
			}
		});
	}

	public void Despawn()
	{
		transform.DOKill();
		canvasGroup.DOKill();

		canvasGroup.DOFade(0f, despawnDuration);
		// The fade and the shrink run together; only the scale tween destroys the object.
		transform.DOScale(0f, despawnDuration).SetEase(Ease.InBack).OnComplete(() =>
		{
			if (this != null)
			{
				Destroy(gameObject);
			}
		});
	}

	private void OnDestroy()
	{
		// Stops tweens on this transform and canvas group so none keeps running against a
		// destroyed object.
		transform.DOKill();
		canvasGroup.DOKill();
	}
}

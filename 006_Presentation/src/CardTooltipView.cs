/*
 * Drives one world-space tooltip panel that sits beside a target card and turns with it. Show
 * records the target and a zone-based gap, activates and fills the panel, then positions it.
 * Update repositions it every frame while it is shown. Hide clears the target and deactivates the
 * panel, which Awake also starts off inactive. Without an assigned panel, Show returns early and
 * nothing is displayed.
 */
using DG.Tweening;
using UnityEngine;

public class CardTooltipView : MonoBehaviour
{
    public float CooldownDuration => cooldownDuration;
    
    [SerializeField] float verticalOffsetForBoardCards = 180f;
    [SerializeField] float verticalOffsetForHandCards = 180f;
    [SerializeField] float verticalOffsetForPopupCards = 180f;
    [SerializeField] float cooldownDuration = 0.10f;
    [SerializeField] CardTooltipPanel worldSpaceTooltip;

    RectTransform _tooltipRectTransform;
    Transform _currentTarget;
    float _currentVerticalOffset;

    bool IsShown => worldSpaceTooltip != null && worldSpaceTooltip.gameObject.activeSelf;

    void Awake()
    {
        if (worldSpaceTooltip != null)
        {
            _tooltipRectTransform = worldSpaceTooltip.GetComponent<RectTransform>();
            worldSpaceTooltip.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (IsShown && _currentTarget != null)
        {
            UpdateTooltipPosition();
        }
    }

    public void Show(string title, string description, RarityTier rarity, bool isBeast, Transform target, Zone zone)
    {
        if (worldSpaceTooltip == null)
        {
            return;
        }
        // Repeated hover events for the same visible card return here, so the panel is not
        // refilled and its appear tween does not restart.
        if (IsShown && target == _currentTarget) return;

        _currentTarget = target;
        // Zone.None gets the popup gap, and any other zone falls back to the hand gap.
        _currentVerticalOffset = zone switch
        {
            Zone.Hand => verticalOffsetForHandCards,
            Zone.Board => verticalOffsetForBoardCards,
            Zone.None => verticalOffsetForPopupCards,
            _ => verticalOffsetForHandCards
        };
        worldSpaceTooltip.gameObject.SetActive(true);
        worldSpaceTooltip.Initialize(title, description, rarity, isBeast);
        UpdateTooltipPosition();
    }

    public void Hide()
    {
        // The target is cleared even when the panel is already hidden.
        _currentTarget = null;
        if (worldSpaceTooltip != null && worldSpaceTooltip.gameObject.activeSelf)
        {
            worldSpaceTooltip.gameObject.SetActive(false);
        }
    }

    void UpdateTooltipPosition()
    {
        if (_tooltipRectTransform == null)
        {
            return;
        }

        var targetPos = _currentTarget.position;
        var height = _tooltipRectTransform.rect.height;

        var targetAngle = _currentTarget.localEulerAngles.z;
        // Maps 0–360 to -180–180; for example, 350 becomes -10.
        if (targetAngle > 180) targetAngle -= 360;
        _tooltipRectTransform.localEulerAngles = new Vector3(0, 0, targetAngle);

        var lossyScaleY = _tooltipRectTransform.lossyScale.y;
        // Half the tooltip height plus the gap, converted to world units by the tooltip's lossy
        // scale, puts the tooltip's near edge that far from the card's centre.
        var offset = (height * 0.5f + _currentVerticalOffset) * lossyScaleY;
        // Cards above world y = 0 get the tooltip below them, and all others get it above.
        if (_currentTarget.position.y > 0)
        {
            offset *= -1f;
        }

        var angleRad = targetAngle * Mathf.Deg2Rad;
        // Rotates the vector (0, offset) by the card's angle so the tooltip moves along the card's
        // own up axis. At 90° with an offset of 100, this gives x = -100 and y ≈ 0.
        float offsetX = -Mathf.Sin(angleRad) * offset;
        float offsetY = Mathf.Cos(angleRad) * offset;

        var finalPos = targetPos + new Vector3(offsetX, offsetY, 0f);
        _tooltipRectTransform.position = finalPos;
    }
}

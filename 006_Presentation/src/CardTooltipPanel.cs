/*
 * Fills a card tooltip with a title, a description whose trigger phrases are wrapped in rich-text
 * bold tags, and rarity and beast tag objects. It then sizes the root rect to fit the text and
 * plays a scale-in tween. Initialize sets the content first and forces a canvas update, so the
 * TextMeshPro size queries in Resize measure the new strings before Appear animates the result.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;

public class CardTooltipPanel : MonoBehaviour
{
    [Header("Sizing")]
    [SerializeField] private Vector2 minSize = new Vector2(350, 210);
    [SerializeField] private Vector2 padding = new Vector2(20, 20);
    [SerializeField] private float maxWidth = 550;
    [SerializeField] private float verticalSpacing = 10;

    [SerializeField] private TextMeshProUGUI cardNameText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private RectTransform root;

    [SerializeField] private GameObject tagsRoot;
    [SerializeField] private GameObject commonRarityText;
    [SerializeField] private GameObject rareRarityText;
    [SerializeField] private GameObject legendaryRarityText;
    [SerializeField] private GameObject beastTag;
    
    const float LineFillRatio = 0.8f;

    public void Initialize(string title, string description, RarityTier rarity, bool isBeast)
    {
        cardNameText.text = title;
        descriptionText.text = GetTextWithBold(description);
        commonRarityText.SetActive(rarity == RarityTier.Common);
        rareRarityText.SetActive(rarity == RarityTier.Rare);
        legendaryRarityText.SetActive(rarity == RarityTier.Legendary);
        beastTag.SetActive(isBeast);
        // The whole tag row hides only for a card with rarity None that is not a beast.
        tagsRoot.SetActive(rarity != RarityTier.None || isBeast);
        
        // Rebuilds layout so that preferredWidth in Resize reflects the text just assigned, not
        // the previous card's.
        Canvas.ForceUpdateCanvases();
        Resize();
        Appear();
    }
    
    void Resize()
    {
        var textWidth = maxWidth - padding.x * 2;
        
        var titleTargetWidth = Mathf.Min(cardNameText.preferredWidth, textWidth);
        
        var descIdealWidth = descriptionText.preferredWidth;
        // Description lines aim for 80% of the usable width. The Max with 1 prevents a division by
        // zero when maxWidth is no more than twice padding.x. With the defaults, textWidth = 550 -
        // 40 = 510 and the line width is 408.
        var maxDescLineWidth = Mathf.Max(1f, textWidth * LineFillRatio);
        // A description with ideal width 900 needs ceil(900 / 408) = 3 lines. Its target width is
        // then min(510, 300 + 20) = 320, which narrows the box to balance the lines.
        var numLinesDesc = Mathf.Max(1, Mathf.CeilToInt(descIdealWidth / maxDescLineWidth));
        var descTargetWidth = numLinesDesc <= 1
            ? Mathf.Min(descIdealWidth, textWidth)
            : Mathf.Min(textWidth, descIdealWidth / numLinesDesc + padding.x);
            
        // The panel takes the wider of the two targets, and both heights are measured by wrapping
        // at that shared width.
        var finalTextWidth = Mathf.Max(titleTargetWidth, descTargetWidth);

        var titleHeight = cardNameText.GetPreferredValues(cardNameText.text, finalTextWidth, 0).y;
        var descHeight = descriptionText.GetPreferredValues(descriptionText.text, finalTextWidth, 0).y;

        var finalHeight = titleHeight + descHeight + verticalSpacing + (padding.y * 2);
        var finalWidth = finalTextWidth + (padding.x * 2);
        // Clamping to minSize comes last, so short text still gets at least a 350 x 210 panel.
        finalWidth = Mathf.Max(finalWidth, minSize.x);
        finalHeight = Mathf.Max(finalHeight, minSize.y);

        root.sizeDelta = new Vector2(finalWidth, finalHeight);
    }
    
    string GetTextWithBold(string text)
    {
        // Replace is case-sensitive and bolds every occurrence, so only these exact phrasings get
        // bold.
        text = Bold("When Played:", text);
        text = Bold("Start of Fight:", text);
        text = Bold("End of Fight:", text);
        text = Bold("After this survives damage:", text);
        text = Bold("On Death:", text);
        
        return text;
    }
    
    string Bold(string pattern, string source)
    {
        return source.Replace(pattern, $"<b>{pattern}</b>");
    }

    void Appear()
    {
        // LineFillRatio doubles as the start scale here, so the panel grows from 0.8 to 1 over 0.2
        // s with an overshoot.
        root.DOScale(1, 0.2f).From(LineFillRatio).SetEase(Ease.OutBack);
    }
}

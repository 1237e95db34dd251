/// <summary>
/// Opening animation styles, numbered in sequence from zero and not meant to be combined like
/// flags.
/// </summary>
public enum OpeningType
{
    Fade,
    ExpandY,
    SideSlide,
    BottomSlide, 
    ExpandX,
    Pop,
    PopBack,
    Scale
}

/// <summary>
/// What an element does when it is destroyed. Simple, the default value 0, is a plain piece; None
/// is a separate value that also does nothing, and the code tests both.
/// </summary>
public enum SelfDestroyEffects
{
    None = -1,
    Simple = 0,
    Bonus,
    Destination,
    HorizontalLine,
    VerticalLine,
    Multicolor,
    Around,
    Around5,
    CrisCros,
    CrisCros3,
    MinWidthSquare,
    Radius,
    WidthMinSquareAndRadius,
    Square
}

/// <summary>
/// The combination shape a special piece is made from. 0, the default, is a piece not made from a
/// shape, so that a plain piece never matches a lookup by shape.
/// </summary>
public enum ElementSpecials
{
    Five = 1,
    FourHorizontal,
    FourVertical,
    Angle
}

/// <summary>
/// The queued field effects that MatchLevel starts one at a time on a settled field.
/// </summary>
public enum FieldEffectTypes
{
    ExplodeHorizontalEffect,
    ExplodeVerticalEffect,
    ExplodeAroundEffect,
    ExplodeMulticolorEffect,
    ExplodeTwoPassTwoPass,
    ExplodePause
}

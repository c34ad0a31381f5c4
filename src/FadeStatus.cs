/// <summary>
/// Where the shared dimming overlay (AutoFade) is heading: shown behind a popup, or clearing.
/// </summary>
public enum FadeStatus
{
    FadeOut,
    FadeIn
}

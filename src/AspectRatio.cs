/// <summary>
/// The screen shapes the layout tells apart (height to width, portrait).
/// </summary>
public enum AspectRatio
{
    AS_16_9,
    AS_3_2,
    AS_4_3
}

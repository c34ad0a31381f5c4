/// <summary>
/// Text forms shared by the screens.
/// </summary>
public static class StringHelper
{
    /// <summary>
    /// Seconds as "m:ss", or "h:mm:ss" from an hour up; parts of a second are dropped and a
    /// negative time shows as 0:00. For example, 95.7 gives "1:35" and 3725 gives "1:02:05".
    /// </summary>
    public static string TimeToString(float seconds)
    {
        int total = seconds > 0f ? (int)seconds : 0;
        int hours = total / 3600;
        int minutes = total / 60 % 60;
        int secs = total % 60;

        if (hours > 0)
            return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
        return string.Format("{0}:{1:00}", minutes, secs);
    }
}

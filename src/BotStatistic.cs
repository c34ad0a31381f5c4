/// <summary>
/// The bot's state kept by GameGlobals: Mode turns bot play on and off (key B), and the moves used
/// on a won level are noted once.
/// </summary>
public class BotStatistic
{
    public bool Mode;
    public bool LevelMoveLeftSet;
    public int LevelMoveLeft;
}

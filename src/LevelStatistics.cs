/// <summary>
/// What the player has reached on one level: its map state, the best stars and score, and whether
/// the gift was won. A new entry starts globally locked.
/// </summary>
public class LevelStatistics
{
    public LevelPoint.LevelPointStates State = LevelPoint.LevelPointStates.LockedGlobal;

    public int Stars;

    public bool Gift;

    public int Score;

    public bool IsLocked()
    {
        return State == LevelPoint.LevelPointStates.LockedGlobal || State == LevelPoint.LevelPointStates.LockedLocal;
    }

    public bool IsPassed()
    {
        return State == LevelPoint.LevelPointStates.Used || State == LevelPoint.LevelPointStates.WallPassed;
    }
}

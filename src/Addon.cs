using Match3;

/// <summary>
/// Base of the level add-ons (Monsters, Portals, Elevators, BotAI). The AddonManager of a level
/// creates them and hands each the level and itself in Initialize.
/// </summary>
public class Addon : UnityEngine.Object
{
    protected MatchLevel Level { get; private set; }

    protected AddonManager Manager { get; private set; }

    public virtual void Initialize(AddonManager manager, MatchLevel level)
    {
        Manager = manager;
        Level = level;
    }

    /// <summary>
    /// Called once when the level ends, won or lost.
    /// </summary>
    public virtual void LevelFinish()
    {
    }

    public virtual void OnGUI()
    {
    }

    /// <summary>
    /// Called when a destroyed element leaves its cell empty.
    /// </summary>
    public virtual void CellAfterDestroy(MatchCell cell)
    {
    }
}

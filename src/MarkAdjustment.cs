/// <summary>
/// How the player is doing against the damage per move the level needs: behind (Lose), ahead
/// (Win) or within the band (Normal). It selects the element generation state.
/// </summary>
public enum MarkAdjustment
{
    Lose,
    Win,
    Normal
}

/// <summary>
/// When a level's story message plays: at the start, on a win or on a loss.
/// </summary>
public enum TypeElmemex
{
    Start,
    Win,
    Lose
}

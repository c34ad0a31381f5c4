namespace Match3
{
    /// <summary>
    /// How the last level ended. None, the default, is a level in play or no result to show.
    /// </summary>
    public enum FinishType
    {
        None,
        Win,
        Lose
    }
}

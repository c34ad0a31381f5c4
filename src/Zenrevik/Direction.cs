namespace Zenrevik
{
    /// <summary>
    /// Two MatchCell.Neighbors slots under other names: Bottom is the row below (Directions.Down).
    /// </summary>
    public enum Direction
    {
        Right = Directions.Right,
        Bottom = Directions.Down
    }
}

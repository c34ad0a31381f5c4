namespace Zenrevik
{
    /// <summary>
    /// The slots of MatchCell.Neighbors, clockwise from Up: an even slot is a side, an odd one a
    /// corner. Up is the row above (index y - 1), where LinkField puts UpMiddle, so UpMiddle and Up
    /// are one slot, as are DownMiddle and Down. A Directions value is a slot index and converts to
    /// and from int.
    /// </summary>
    public struct Directions
    {
        public const int Up = 0;
        public const int UpRight = 1;
        public const int Right = 2;
        public const int DownRight = 3;
        public const int Down = 4;
        public const int DownLeft = 5;
        public const int Left = 6;
        public const int UpLeft = 7;

        public const int UpMiddle = Up;
        public const int DownMiddle = Down;

        /// <summary>
        /// The four sides, each equal to its slot, so (int)DirectionTypes.Left indexes Neighbors and
        /// the even numbers 0, 2, 4 and 6 cast to DirectionTypes give the four sides.
        /// </summary>
        public enum DirectionTypes
        {
            Up = Directions.Up,
            Down = Directions.Down,
            Left = Directions.Left,
            Right = Directions.Right
        }

        private readonly int _slot;

        private Directions(int slot)
        {
            _slot = slot;
        }

        public static implicit operator int(Directions direction)
        {
            return direction._slot;
        }

        public static implicit operator Directions(int slot)
        {
            return new Directions(slot);
        }
    }
}

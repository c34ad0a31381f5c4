/// <summary>
/// The ids of the game's sounds; a sound id is also its clip's name under Sounds/ in Resources.
/// </summary>
public static class SoundsPool
{
    /// <summary>
    /// The sounds the board and the level screens play by name.
    /// </summary>
    public static class StandartSounds
    {
        public const string SoundInfoSnowTale = "uiInfoSnowTale";
        public const string SoundGetStar = "matchGetStar";
        public const string SoundElementFall = "matchElementFall";
        public const string SoundCombinationDestroy = "matchCombinationDestroy";
        public const string SoundShuffle = "matchShuffle";
        public const string SoundWrongMath = "matchWrongMatch";
        public const string SoundComplements = "matchComplements";
        public const string SoundBingo = "matchBingo";
        public const string SoundM1M2 = "matchM1M2";
        public const string SoundM3 = "matchM3";
        public const string SoundBoosterIceBreaker = "matchBoosterIceBreaker";
    }
}

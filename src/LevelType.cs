/// <summary>
/// The kind of a story level; the first level of each kind introduces it.
/// </summary>
public enum LevelType
{
    Normal,
    Boss,
    Panda,
    Fish,
    Pancake
}

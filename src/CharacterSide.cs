/// <summary>
/// The side of the message line on which a story character is shown.
/// </summary>
public enum CharacterSide
{
    Left,
    Right
}

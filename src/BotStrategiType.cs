/// <summary>
/// What the bot plays for, read from the active monsters by BotAI.SelectStrategi.
/// </summary>
public enum BotStrategiType
{
    None,
    Bos,
    Destination,
    Panda,
    Puncake,
    Monsters
}

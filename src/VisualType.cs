/// <summary>
/// What the fairy screen is showing, so it knows which flow to resume after its messages.
/// </summary>
public enum VisualType
{
    Tutorial,
    Fairy,
    Skill
}

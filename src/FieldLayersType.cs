/// <summary>
/// The layer an element takes in its cell. A cell holds one element per layer, and the value is
/// the element's sorting order, so later layers draw on top.
/// </summary>
public enum FieldLayersType
{
    UnderGround,
    UnbreakGhost,
    Gameplay,
    LockedVirus,
    Special
}

/// <summary>
/// Which loading screen the next scene load shows.
/// </summary>
public enum LoadingScreenType
{
    Universal,
    Winner,
    Starting
}

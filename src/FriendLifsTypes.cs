/// <summary>
/// How the friends' lives window opens: as a message box.
/// </summary>
public enum PanelStait
{
    messagebox
}

/// <summary>
/// Which friends the friends' lives window lists.
/// </summary>
public enum FriendLifsState
{
    AllFriens
}

using UnityEngine;

/// <summary>
/// Local notifications for the player while the game is away. This build schedules none: the
/// engine stand-in never pauses the game, so a new session has nothing to cancel.
/// </summary>
public class NotificationDispatcher : MonoBehaviour
{
    public void Initialize()
    {
    }
}

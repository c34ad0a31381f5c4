using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Local notifications for the player while the game is away: when it is paused with lives
/// missing, one is scheduled for the moment all lives are back; coming back cancels them.
/// </summary>
public class NotificationDispatcher : MonoBehaviour
{
    /// <summary>
    /// When each scheduled notification fires, and its text.
    /// </summary>
    public readonly List<KeyValuePair<DateTime, string>> Scheduled = new List<KeyValuePair<DateTime, string>>();

    public void Initialize()
    {
        // A new session: whatever the last one scheduled is no longer wanted.
        Scheduled.Clear();
    }

    private void OnApplicationPause(bool paused)
    {
        Scheduled.Clear();
        if (!paused)
            return;

        GameGlobals globals = GameGlobals.Instance;
        if (globals.LifeCount >= GameGlobals.MaxLifes || globals.UndyendTime > globals.GlobalIngameTime)
            return;

        // The next life comes at TimeToAwardLife, each further one a wait later.
        DateTime full = globals.TimeToAwardLife + TimeSpan.FromTicks(globals._defaultLifeWaitTime.Ticks * (GameGlobals.MaxLifes - globals.LifeCount - 1));
        Scheduled.Add(new KeyValuePair<DateTime, string>(full, Localization.GetLocalizedString("key_notification_lifes_full")));
    }
}

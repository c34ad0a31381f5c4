// Stand-in for the sign-in service (Facebook) behind Integration.Instance.Facebook, written for this
// project; it is not the service's SDK. Sign-in is always refused: the player is never logged in, so
// no friend ever sends lives or passes and Player stays null.
using System;
using UnityEngine;

public class IntegrationFacebook
{
    /// <summary>
    /// The signed-in player.
    /// </summary>
    public class FacebookPlayer
    {
        public string Id;

        /// <summary>
        /// Answers with the player's picture; here a blank texture named after the player.
        /// </summary>
        public void LoadIcon(Action<Texture> done)
        {
            done(new Texture2D(1, 1) { name = Id });
        }
    }

    /// <summary>
    /// A friend (by id) sent a life, sent a pass, asked for a life or asked for a pass.
    /// </summary>
    public event Action<string> OnLife;
    public event Action<string> OnPass;
    public event Action<string> OnAskLife;
    public event Action<string> OnAskPass;

    public event Action OnFBUnlogined;

    public event Action OnUpdateSocial;

    public bool IsLoggedIn { get; private set; }

    public FacebookPlayer Player { get; private set; }

    public bool isConnected()
    {
        return IsLoggedIn;
    }

    /// <summary>
    /// Polls the service for friends' mail while signed in; signed out there is nothing to fetch.
    /// </summary>
    public void Update(float deltaTime)
    {
        if (!IsLoggedIn)
            return;
        if (OnUpdateSocial != null)
            OnUpdateSocial();
    }

    /// <summary>
    /// Asks to sign in. The service refuses, so onConnected is never called.
    /// </summary>
    public void Connect(Action onConnected)
    {
        Debug.Log("Facebook: sign-in refused");
    }

    public void LogOut(Action done = null)
    {
        IsLoggedIn = false;
        Player = null;
        if (OnFBUnlogined != null)
            OnFBUnlogined();
        if (done != null)
            done();
    }
}

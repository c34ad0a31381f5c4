// Stand-in for the sign-in service (Facebook) behind Integration.Instance.Facebook, written for this
// project; it is not the service's SDK. Connect signs in a stand-in player (id "player"), kept signed in
// at the next start while the profile says so ("FBLogined"); LogOut signs out. Friends' mail comes only
// from the file named by FACEBOOK_MAIL_PATH (by default FacebookMail.txt in the working folder), one
// "type,friend" a line (LIFE, PASS, ASK_LIFE, ASK_PASS): Update, while signed in, delivers each line
// through its event and removes the file, so each is delivered once. No file, no mail.
using System;
using System.IO;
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
            Debug.Log("Facebook: picture of " + Id);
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

    public IntegrationFacebook()
    {
        if (PlayerPrefs.GetInt("FBLogined", 0) != 0)
            Connect(null);
    }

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
        string path = Environment.GetEnvironmentVariable("FACEBOOK_MAIL_PATH") ?? "FacebookMail.txt";
        if (File.Exists(path))
        {
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            foreach (string line in lines)
            {
                string[] mail = line.Split(',');
                Action<string> received = mail[0] == "LIFE" ? OnLife : mail[0] == "PASS" ? OnPass : mail[0] == "ASK_LIFE" ? OnAskLife : OnAskPass;
                if (received != null)
                    received(mail[1]);
            }
        }
        if (OnUpdateSocial != null)
            OnUpdateSocial();
    }

    /// <summary>
    /// Signs in the stand-in player, then calls onConnected.
    /// </summary>
    public void Connect(Action onConnected)
    {
        IsLoggedIn = true;
        Player = new FacebookPlayer { Id = "player" };
        if (onConnected != null)
            onConnected();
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

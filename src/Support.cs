using System;
using UnityEngine;

/// <summary>
/// The player's ways to reach support: a mail to the support address with the game's version and
/// the player's id in its subject, or the FAQ page. The address and page come from the
/// localization table, so each language can have its own.
/// </summary>
public class Support
{
    public void EmailUs()
    {
        string subject = "Support " + Application.version + " " + Integration.Instance.Client.ClientGUID;
        Application.OpenURL("mailto:" + Localization.GetLocalizedString("key_support_email") + "?subject=" + Uri.EscapeDataString(subject));
    }

    public void openFAQ()
    {
        Application.OpenURL(Localization.GetLocalizedString("key_faq_url"));
    }
}

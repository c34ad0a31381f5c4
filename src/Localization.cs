using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by key, read once from the "Localization" data asset. A key with no text
/// gives the key itself.
/// </summary>
public class Localization : ScriptableObject
{
    [Serializable]
    public class Entry
    {
        public string Key;

        public string Text;
    }

    public List<Entry> Entries = new List<Entry>();

    private static Dictionary<string, string> _texts;

    public static string GetLocalizedString(string key)
    {
        if (_texts == null)
        {
            _texts = new Dictionary<string, string>();
            var table = Resources.Load<Localization>("Localization");
            if (table != null)
            {
                foreach (var entry in table.Entries)
                    _texts[entry.Key] = entry.Text;
            }
        }

        string text;
        return _texts.TryGetValue(key, out text) ? text : key;
    }

    /// <summary>
    /// The text with arg put in its {0}.
    /// </summary>
    public static string GetLocalizedString(string key, object arg)
    {
        return string.Format(GetLocalizedString(key), arg);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The player's mail from friends, fed by the social service's events: lives and passes sent, and
/// requests for them. The entries are kept in the profile under "Inbox", one per line as
/// "type,friend".
/// </summary>
public class Inbox
{
    public enum Type
    {
        ASK_LIFE,
        LIFE,
        ASK_PASS,
        PASS
    }

    public class Entry
    {
        public Type Type;

        public string FriendId;
    }

    private readonly List<Entry> _entries = new List<Entry>();

    public void Initialize()
    {
        _entries.Clear();
        foreach (string line in GameGlobals.Instance.Profiles.GetString("Inbox", string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int comma = line.IndexOf(',');
            _entries.Add(new Entry { Type = (Type)Enum.Parse(typeof(Type), line.Substring(0, comma)), FriendId = line.Substring(comma + 1) });
        }
    }

    public void Flush()
    {
        GameGlobals.Instance.Profiles.SetString("Inbox", string.Join("\n", _entries.Select(entry => entry.Type + "," + entry.FriendId).ToArray()));
    }

    public IEnumerable<Entry> GetEntries(HashSet<Type> types)
    {
        return _entries.Where(entry => types.Contains(entry.Type));
    }

    public void OnLife(string friendId)
    {
        Add(Type.LIFE, friendId);
    }

    public void OnPass(string friendId)
    {
        Add(Type.PASS, friendId);
    }

    public void OnAskLife(string friendId)
    {
        Add(Type.ASK_LIFE, friendId);
    }

    public void OnAskPass(string friendId)
    {
        Add(Type.ASK_PASS, friendId);
    }

    private void Add(Type type, string friendId)
    {
        _entries.Add(new Entry { Type = type, FriendId = friendId });
        GameGlobals.Instance.isDataDirty = true;
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Store purchases whose receipt the game server has not yet confirmed, kept in PlayerPrefs so
/// that none is lost when the game stops: "ProductStash" lists the entry numbers, and each entry
/// keeps "ProductStash.N.id" and "ProductStash.N.receipt".
/// </summary>
public static class ProductStash
{
    private const string ListKey = "ProductStash";

    private static readonly List<int> _entries = new List<int>();

    public static void Initialize()
    {
        _entries.Clear();
        foreach (string number in PlayerPrefs.GetString(ListKey, string.Empty).Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            _entries.Add(int.Parse(number));
    }

    /// <summary>
    /// Keeps a purchase and returns its entry number.
    /// </summary>
    public static int Add(string id, string receipt)
    {
        int index = _entries.Count == 0 ? 0 : _entries.Max() + 1;
        PlayerPrefs.SetString(ListKey + "." + index + ".id", id);
        PlayerPrefs.SetString(ListKey + "." + index + ".receipt", receipt);
        _entries.Add(index);
        Save();
        return index;
    }

    /// <summary>
    /// The latest purchase kept, and its entry number; -1 when none is kept.
    /// </summary>
    public static int GetLast(out string id, out string receipt)
    {
        if (_entries.Count == 0)
        {
            id = string.Empty;
            receipt = string.Empty;
            return -1;
        }

        int index = _entries[_entries.Count - 1];
        id = PlayerPrefs.GetString(ListKey + "." + index + ".id", string.Empty);
        receipt = PlayerPrefs.GetString(ListKey + "." + index + ".receipt", string.Empty);
        return index;
    }

    public static void Remove(int index)
    {
        _entries.Remove(index);
        PlayerPrefs.DeleteKey(ListKey + "." + index + ".id");
        PlayerPrefs.DeleteKey(ListKey + "." + index + ".receipt");
        Save();
    }

    private static void Save()
    {
        PlayerPrefs.SetString(ListKey, string.Join(",", _entries.Select(n => n.ToString()).ToArray()));
        PlayerPrefs.Save();
    }
}

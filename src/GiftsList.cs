using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The level gifts, read from the "GiftsList" data asset. Gifts are dealt like cards: Refresh
/// shuffles them all into a deck, and each gift obtained is the next one in the deck that fits the
/// chapter; a deck with none left that fits is shuffled anew. Excluded levels give no gift.
/// </summary>
public class GiftsList : ScriptableObject
{
    public List<GiftDesc> Gifts = new List<GiftDesc>();

    public List<string> ExcludedLevels = new List<string>();

    private readonly List<GiftDesc> _deck = new List<GiftDesc>();

    public static GiftsList Initialize()
    {
        return Resources.Load<GiftsList>("GiftsList");
    }

    public void Refresh()
    {
        _deck.Clear();
        _deck.AddRange(Gifts.OrderBy(gift => Random.value));
    }

    public bool IsExcluded(string levelName)
    {
        return ExcludedLevels.Contains(levelName);
    }

    /// <summary>
    /// Takes the next gift for a level of the chapter, or null for an excluded level or when no
    /// gift fits the chapter.
    /// </summary>
    public GiftDesc ObtainGift(string chapter, string levelName)
    {
        if (IsExcluded(levelName))
            return null;

        GiftDesc gift = _deck.FirstOrDefault(g => Fits(g, chapter));
        if (gift == null)
        {
            Refresh();
            gift = _deck.FirstOrDefault(g => Fits(g, chapter));
        }
        _deck.Remove(gift);
        return gift;
    }

    private static bool Fits(GiftDesc gift, string chapter)
    {
        return string.IsNullOrEmpty(gift.Chapter) || gift.Chapter == chapter;
    }
}

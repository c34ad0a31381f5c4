/*
 * Holds matched cell groups and generation group data. CombinationInfo wraps a list of match cells
 * with effect, weight and primary or secondary cell metadata, and reorders that list by change
 * time or by a predicate. GenerateGroup is a serializable record of an id, a flag and element
 * integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;

public class CombinationInfo
{
    private readonly List<MatchCell> _cells;

    public CombinationInfo(List<MatchCell> cells, bool quad)
    {
        Quad = quad;
        // The caller's list is kept by reference, so Sort and SortFirst reorder that same list.
        _cells = cells;
    }

    public CombinationInfo(MatchCell cell, bool quad)
    {
        Quad = quad;
        _cells = new List<MatchCell> {cell};
    }

    public bool Quad { get; private set; }
    public FieldEffectTypes EffectTypes { get; set; }
    public float Weight { get; set; }
    public MatchCell Primary { get; set; }
    public MatchCell Secondary { get; set; }

    public bool Special { get; set; }

    public List<MatchCell> Cells
    {
        get { return _cells; }
    }

    public int Count
    {
        get
        {
            // A null cell list counts as zero.
            return Cells != null
                ? Cells.Count
                : 0;
        }
    }


    public void Sort()
    {
        if (Count == 0)
            return;

        _cells.Sort(PrimarySort);
    }

    public void SortFirst(Func<MatchCell, bool> predicate)
    {
        // If no cell matches, the default value is removed if present and then inserted at index
        // 0.
        var first = Cells.FirstOrDefault(predicate);
        Cells.Remove(first);
        Cells.Insert(0,first);
    }

    /// <summary>
    /// Sorts by descending LastChangeTime, so with times 2 and 5 the cell with time 5 comes first.
    /// </summary>
    private static int PrimarySort(MatchCell c1, MatchCell c2)
    {
        if (c1.LastChangeTime < c2.LastChangeTime)
            return 1;

        if (c1.LastChangeTime > c2.LastChangeTime)
            return -1;

        return 0;
    }
}

[Serializable]
public class GenerateGroup
{
    [SerializeField] public int Id;
    [SerializeField] public bool Randomly;
    [SerializeField] public List<int> Elements = new List<int>();

    public GenerateGroup(int key)
    {
        Id = key;
    }
}

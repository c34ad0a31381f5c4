/*
 * Watches a block of cells With wide and Height tall, starting at its own Cell and running right
 * and down. It removes itself once no enabled cell in the block holds an element whose InternalId
 * is in CleanElements. Update runs this check every 21st frame rather than every frame. On success
 * it asks the level addons to produce GeneratedElement on every cell of the block or only on its
 * own cell, then destroys itself at once, and GetAllCells walks the same block and returns its
 * cells.
 */
using System.Collections.Generic;
using Zenrevik;
using Match3;
using UnityEngine;

public class MatchElementCleaned : MatchElement
{
    [SerializeField]
    public List<int> CleanElements = new List<int>();

    [SerializeField]
    public int With;
    [SerializeField]
    public int Height;
    [SerializeField]
    public int GeneratedElement;

    [SerializeField]
    public bool MultiDamage;

    [System.NonSerialized]
    private int _checkCounter;
    /// <summary>
    /// The scan runs when the counter passes this value, so with 20 it runs on every 21st frame.
    /// </summary>
    private static readonly int CheckCount = 20;
    protected override void Update()
    {
        base.Update();
        _checkCounter++;
        if (_checkCounter > CheckCount)
        {
            _checkCounter = 0;
            var row = Cell;
            var current = row;
            var found = true;
            var h = Height;

            // Both loops are do-while, so a With or Height of 0 still checks one column and one
            // row. A row stops at a null neighbour, the scan stops at the first listed element,
            // and disabled cells are skipped.
            do
            {
                var w = With;
                do
                {
                    if (current == null)
                        break;
                    if (current.IsEnabled)
                    {
                        foreach (var e in current.Elements)
                        {
                            if (CleanElements.Contains(e.InternalId))
                                found = false;
                        }
                    }
                    current = current.Neighbors[Directions.Right];
                    w--;
                }
                while (w > 0 && found != false);
                row = row.Neighbors[Directions.Down];
                current = row;
                h--;
            }
            while (h > 0 && found && row != null);

            if (found)
            {
                // MultiDamage produces the element on every block cell, for example six cells when
                // With is 2 and Height is 3, before the piece removes itself.
                if (MultiDamage)
                {
                    row = Cell;
                    current = row;
                    h = Height;
                    do
                    {
                        var w = With;
                        do
                        {
                            if (current == null)
                                break;
                            GameGlobals.Instance.CurrentLevel.Addons.OnDestroyElement(GeneratedElement, current, true, false);

                            current = current.Neighbors[Directions.Right];
                            w--;
                        }
                        while (w > 0);
                        row = row.Neighbors[Directions.Down];
                        current = row;
                        h--;
                    }
                    while (h > 0 && found && row != null);

                    Cell.ElementDestroyImmediate(this);
                }
                else
                {
                    GameGlobals.Instance.CurrentLevel.Addons.OnDestroyElement(GeneratedElement, Cell, true, false);
                    Cell.ElementDestroyImmediate(this);
                }

            }
        }
    }

    /// <summary>
    /// Returns null when there is no Cell; otherwise lists the block's cells row by row, fewer than
    /// With times Height where a null neighbour cuts a row or column short.
    /// </summary>
    public List<MatchCell> GetAllCells()
    {
        if (Cell == null)
            return null;
        var retVal = new List<MatchCell>();
        var row = Cell;
        var current = Cell;

        var h = Height;
        do
        {
            var w = With;
            do
            {
                if (current == null)
                    break;
                retVal.Add(current);
                current = current.Neighbors[Directions.Right];
                w--;
            }
            while (w > 0);
            row = row.Neighbors[Directions.Down];
            current = row;
            h--;
        }
        while (h > 0 && row != null);
        return retVal;
    }
}

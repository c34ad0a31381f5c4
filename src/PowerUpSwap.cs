/*
 * Implements a two-tap swap power-up. The first tap stores the cell in _execCell, builds a
 * rectangle around it with GetRect sized by Level and hands the rectangle to the skill manager's
 * SwapBoost. The second tap swaps the stored cell with the tapped one, marks the field dirty and
 * spends a charge. Tapping a blocked cell, or the same cell twice, cancels with the error effect.
 * Each outcome locks input for 0.2 seconds, and Diactivate resets the selection after a cancel or
 * a swap.
 */
using System.Collections.Generic;
using DG.Tweening;
using Zenrevik;
using Match3;
using UnityEngine;
using Random = UnityEngine.Random;

public class PowerUpSwap : Skill
{
    #region Inspector

    #endregion

    private List<MatchCell> _quad = new List<MatchCell>();
    private MatchCell _execCell;

    public PowerUpSwap()
    {
    }

    #region Public methods

    public override bool CellPress(MatchCell cell)
    {
        // CheckApplyBlockers also reports null and empty cells as blocked, so tapping those
        // cancels too.
        if (CheckApplyBlockers(cell) || _execCell == cell)
        {
            SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;
            SingletonBehaviour<GameGlobals>.Instance.BlockInput = true;
            TimeBomb.Create(null, 0.2f, "powerBoostPause").OnComplete += delegate
            {
                SingletonBehaviour<GameGlobals>.Instance.BlockInput = false;
            };

            SingletonBehaviour<GameGlobals>.Instance.Skills.EffectError(Id, cell);
            Diactivate();

            SingletonBehaviour<GameGlobals>.Instance.Skills.SwapBoostComplete(Id);

            return true;
        }

        if (_execCell == null)
        {
            _execCell = cell;
            _quad = GetRect(cell, Level);
            SingletonBehaviour<GameGlobals>.Instance.BlockInput = true;
            SingletonBehaviour<GameGlobals>.Instance.Skills.SwapBoost(Id, _quad);
            TimeBomb.Create(null, 0.2f, "powerBoostPause").OnComplete += delegate
            {
                SingletonBehaviour<GameGlobals>.Instance.BlockInput = false;
            };

            return true;
        }
        // Reached only on the second tap, when _execCell is already set.
        SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.SwapElements(_execCell, cell);
        SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.IsFieldDirty = true;

        SingletonBehaviour<GameGlobals>.Instance.Skills.DecreaceCount(Id, 1);
        SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;

        SingletonBehaviour<GameGlobals>.Instance.BlockInput = true;
        TimeBomb.Create(null, 0.2f, "swapBoost").OnComplete += delegate
        {
            SingletonBehaviour<GameGlobals>.Instance.BlockInput = false;
        };
        SingletonBehaviour<GameGlobals>.Instance.Skills.SwapBoostComplete(Id);
        Diactivate();
        return true;
    }

    /// <summary>
    /// While a rectangle is shown, the button cancels the selection and returns false without
    /// running the base toggle.
    /// </summary>
    public override bool ButtonPress()
    {
        if (_quad != null && _quad.Count > 0)
        {
            SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;
            Diactivate();
            return false; //return false, не запускаем бустер;
        }

        Diactivate();
        return base.ButtonPress();
    }
    #endregion
    public void Diactivate()
    {
        _quad.Clear();
        _execCell = null;
    }
    /// <summary>
    /// Walks up to level steps toward the top-left, preferring the diagonal and falling back to
    /// Left and then Up at an edge. It stops early when all three neighbours are missing. The
    /// do-while makes one attempt before checking level, so level 0 still moves one step where a
    /// neighbour exists.
    /// </summary>
    private MatchCell GetLeftUp(MatchCell cell, int level)
    {
        MatchCell tmpCell = cell, nextCell = cell;
        do
        {
            if (tmpCell != null)
            {
                nextCell = tmpCell.Neighbors[Directions.UpLeft];
            }
            if (nextCell == null && tmpCell != null)
            {
                nextCell = tmpCell.Neighbors[Directions.Left];
            }
            if (nextCell == null && tmpCell != null)
            {
                nextCell = tmpCell.Neighbors[Directions.Up];
            }
            if (nextCell == null)
            {
                break;
            }
            tmpCell = nextCell;
            level--;

        } while (level > 0);

        return tmpCell;
    }
    /// <summary>
    /// Mirror of GetLeftUp toward the bottom-right, falling back to Right and then Down.
    /// </summary>
    private MatchCell GetRightDown(MatchCell cell, int level)
    {
        MatchCell tmpCell = cell, nextCell = cell;
        do
        {
            if (tmpCell != null)
            {
                nextCell = tmpCell.Neighbors[Directions.DownRight];
            }
            if (nextCell == null && tmpCell != null)
            {
                nextCell = tmpCell.Neighbors[Directions.Right];
            }
            if (nextCell == null && tmpCell != null)
            {
                nextCell = tmpCell.Neighbors[Directions.Down];
            }
            if (nextCell == null)
            {
                break;
            }
            tmpCell = nextCell;
            level--;

        } while (level > 0);

        return tmpCell;
    }
    private List<MatchCell> GetRect(MatchCell center, int level)
    {
        MatchCell start, end;
        List<MatchCell> result = new List<MatchCell>();

        // Level 5 widens the reach to 10 steps each way, giving up to a 21 by 21 area clipped by
        // the board edges.
        if (level == 5)
        {
            level = 10;
        }

        start = GetLeftUp(center, level);
        end = GetRightDown(center, level);

        // Rows run from start down to end.IndY, and each row walks Right until IndX passes
        // end.IndX or a Right neighbour is missing. The loop update reloads t from start, which
        // moves down at the end of each row. Example: Level 1 at an interior cell gives a 3 by 3
        // block of 9 cells.
        for (var t = start; t != null && t.IndY <= end.IndY; t = start)
        {
            while (t != null && t.IndX <= end.IndX)
            {
                result.Add(t);
                t = t.Neighbors[Directions.Right];
            }
            start = start.Neighbors[Directions.Down];
        }

        return result;
    }

    public override void Reset()
    {
        base.Reset();
        Diactivate();
        _execCell = null;
    }
}

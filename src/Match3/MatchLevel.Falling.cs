/*
 * Counts rows and columns in a combination, collects cells that crack when a neighbour is cleared,
 * picks random eligible cells, refills the board by gravity, and releases queued field effects on
 * a timer. FallElementsLines clears cell weights and column timings, then visits every cell row by
 * row. Each enabled empty cell asks FindSourcePath for a route up to a tile that can fall into it.
 * If a route exists, Move animates that tile down. If the climb reaches the top, GenerateAndMove
 * spawns a new tile instead. RegisterBeside and ActiveBesides share the static Beside and
 * BesideSrc collections, and the effect methods share _fieldEffects and _fieldEffectTimer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrevik;
using UnityEngine;

namespace Match3
{
    public partial class MatchLevel : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Returns one plus the number of cells whose IndY was already seen, which is cell count
        /// minus distinct rows plus one; for rows 2, 2, 3 it returns 2.
        /// </summary>
        public static int CountY(CombinationInfo info)
        {
            var hash = new HashSet<int>();
            return 1 + info.Cells.Count(cell => !hash.Add(cell.IndY));
        }

        /// <summary>
        /// Returns the number of cells whose column repeats an earlier one, which is cell count
        /// minus distinct columns; for columns 1, 1, 1, 4 it returns 2.
        /// </summary>
        private static int CountXQ(CombinationInfo info)
        {
            var hash = new HashSet<int>();
            return info.Cells.Count(cell => !hash.Add(cell.IndX));
        }

        /// <summary>
        /// Same as CountXQ but over IndY; an empty combination gives 0.
        /// </summary>
        private static int CountYQ(CombinationInfo info)
        {
            var hash = new HashSet<int>();
            return info.Cells.Count(cell => !hash.Add(cell.IndY));
        }

        /// <summary>
        /// Tallies cells per column and returns the largest tally, with x set to that column. A tie
        /// keeps the column that reached the count first. For columns 1, 2, 2 it returns 2 with x =
        /// 2. Empty input returns 0 and x = 0.
        /// </summary>
        private static int CountXM(CombinationInfo info, out int x)
        {
            var cellsInColumn = new Dictionary<int, int>();
            x = 0;
            var retval = 0;

            foreach (var cell in info.Cells)
            {
                var currentXCount = 0;
                cellsInColumn.TryGetValue(cell.IndX, out currentXCount);
                cellsInColumn[cell.IndX] = currentXCount + 1;
                if (retval < cellsInColumn[cell.IndX])
                {
                    x = cell.IndX;
                    retval = cellsInColumn[cell.IndX];
                }
            }
            return retval;
        }

        /// <summary>
        /// Row version of CountXM: for rows 5, 5, 3, 3 it returns 2 with y = 5, because 3 only ties
        /// and never exceeds.
        /// </summary>
        private static int CountYM(CombinationInfo info, out int y)
        {
            var cellsInRow = new Dictionary<int, int>();
            y = 0;
            var retval = 0;

            foreach (var cell in info.Cells)
            {
                var currentYCount = 0;
                cellsInRow.TryGetValue(cell.IndY, out currentYCount);
                cellsInRow[cell.IndY] = currentYCount + 1;
                if (retval < cellsInRow[cell.IndY])
                {
                    y = cell.IndY;
                    retval = cellsInRow[cell.IndY];
                }
            }
            return retval;
        }

        /// <summary>
        /// The cell goes into BesideSrc before any check, so ActiveBesides can strip it from Beside
        /// even when it registers nothing here. Cells holding a CrashBeside element themselves, or
        /// a LockedVirus element that blocks moves, add no neighbours. Each cross neighbour with a
        /// live, non-AutoDestroy CrashBeside element is mapped to this cell. The first source to
        /// claim a neighbour keeps it.
        /// </summary>
        public static void RegisterBeside(MatchCell cell)
        {
            BesideSrc.Add(cell);
            if (cell == null || cell.Elements.Any(elm => elm.CrashBeside))
                return;

            var virus = cell.Elements.FirstOrDefault(elm => elm.Layer == FieldLayersType.LockedVirus);
            if (virus != null && virus.BlockMove)
                return;

            var cells = cell.NeighborsCross.Where(cls => cls != null && cls.Elements.Any(elm => elm.CrashBeside && !elm.AutoDestroy && !elm.IsDestroyed)).ToList();

            foreach (var matchCell in cells)
            {
                if (!Beside.ContainsKey(matchCell))
                {
                    Beside.Add(matchCell, cell);
                }
            }

        }

        /// <summary>
        /// Removing the sources first stops a cell that was itself cleared in this round from also
        /// being crashed as a neighbour.
        /// </summary>
        private static void ActiveBesides()
        {
            BesideSrc.ForEach(elm => Beside.Remove(elm));
            BesideSrc.Clear();

            if (Beside.Count <= 0)
                return;

            foreach (var next in Beside)
            {
                // A CloneBeside gameplay element is set to always respawn as the gameplay element
                // of the cell that triggered it, at a chance of 100.
                var currentElement = next.Key.Element(FieldLayersType.Gameplay);
                if (currentElement != null && currentElement.CloneBeside)
                {
                    currentElement.AfterDestroySpawn = next.Value.Element(FieldLayersType.Gameplay).InternalId;
                    currentElement.AfterDestroySpawnChance = 100;
                }
                foreach (var elm in next.Key.Elements)
                {
                    elm.OnCrachBeside();
                }
            }

            // Every affected cell is submitted as one combination with the flag false, and Beside
            // is then emptied for the next round.
            GameGlobals.Instance.CurrentLevel.RegisterCombination(new CombinationInfo(Beside.Keys.ToList(), false));
            Beside.Clear();
        }

        /// <summary>
        /// Candidates are valid cells outside the exclusion list that hold an element with this id.
        /// With none it returns null, and with one it returns that one. Cells under a
        /// NeedDestination element in their column are avoided unless every candidate is such a
        /// cell.
        /// </summary>
        public MatchElement FindRandomCellForQuad(List<MatchCell> exclueCells, int elementid)
        {
            var cells = GameGlobals.Instance.CurrentLevel.SelectCells(ValidateCell).ToList();

            cells.RemoveAll(exclueCells.Contains);
            cells.RemoveAll((cls) => !cls.Elements.Exists((elm) => elm.InternalId == elementid));

            if (cells.Count == 0)
            {
                return null;
            }

            if (cells.Count == 1)
            {
                return cells[0].Element(elementid);
            }

            if (cells.All(DestinationOnLine))
            {
                var sel = RandomHelper.Any(cells);
                return sel.Element(elementid);
            }

            cells.RemoveAll(DestinationOnLine);

            var selx = RandomHelper.Any(cells);
            return selx.Element(elementid);
        }

        /// <summary>
        /// Checks the cell itself and then every cell above it via Up, until there is no neighbour.
        /// </summary>
        private bool DestinationOnLine(MatchCell cell)
        {
            var pCell = cell;
            while (pCell != null)
            {
                if (pCell.Elements.Any(elm => elm.NeedDestination))
                    return true;
                pCell = pCell.Neighbors[Directions.Up];
            }
            return false;
        }

        /// <summary>
        /// Keeps only cells whose elements all carry this id. A cell holding any other id is
        /// dropped.
        /// </summary>
        public MatchCell GetRandomValidateCellWithoutTheseWithId(List<MatchCell> excludeCells, int elementid)
        {
            var cells = GameGlobals.Instance.CurrentLevel.SelectCells(ValidateCell).ToList();
            cells.RemoveAll(excludeCells.Contains);
            cells.RemoveAll((cls) => cls.Elements.Any(elm => elm.InternalId != elementid));
            
            return RandomHelper.Any(cells);
        }

        public MatchCell GetRandomValidateCellWithoutThese(List<MatchCell> excludeCells)
        {
            var cells = GameGlobals.Instance.CurrentLevel.SelectCells(ValidateCell).ToList();
            cells.RemoveAll(excludeCells.Contains);
            return RandomHelper.Any(cells);
        }

        /// <summary>
        /// A cell qualifies only if it is enabled, unblocked, not attacked, not empty, and none of
        /// its elements match any of the listed exclusions.
        /// </summary>
        public static bool ValidateCell(MatchCell cell)
        {
            if (cell == null || !cell.IsEnabled || cell.IsBlocked || cell.Atacked || cell.IsEmpty)
                return false;
            // Because && binds tighter than ||, the last clause means an element with a
            // self-destroy effect other than the default value, None or Destination.
            if (cell.Elements.Any(
                    elm =>
                        (elm.Layer == FieldLayersType.Special) || (elm.Layer == FieldLayersType.LockedVirus) || elm.Unbreak || elm.Virus ||
                        elm.NeedDestination ||
                        elm.Antivirus || elm.IsMoved || elm.AutoDestroy ||
                        (elm.DestroyEffect != default(SelfDestroyEffects)) && (elm.DestroyEffect != SelfDestroyEffects.None) && (elm.DestroyEffect != SelfDestroyEffects.Destination))) 
                return false;
            return true;
        }

        #endregion

        #region FallingLines

        // precalculated column downside Y offset in world space
        private float[] _columnOffsets { get; set; }
        // current column downside Y offset in world space
        private float[] _currentOffsets { get; set; }
        // current column downside Y addition deceleration
        private float[] _columnInertia { get; set; }

        /// <summary>
        /// Climbs from the empty cursor and collects intermediate receivers, marking each used
        /// cell's Weight so later diagonal choices prefer the less-used side. A returned list runs
        /// from just above the cursor up to the source, and Move reverses it. A null return means
        /// no move, or a generated tile counted through moveCount.
        /// </summary>
        public List<MatchCell> FindSourcePath(MatchCell cursor, ref int moveCount)
        {
            Debug.Log("FindSourcePath " + cursor);

            var result = new List<MatchCell>();
            var risingCur = cursor;
            while (risingCur != null)
            {
                // Addons.GetNeighbor is used here rather than Neighbors, so any neighbour override
                // it applies decides where the column ends.
                var beyondCell = Addons.GetNeighbor(risingCur, Directions.Up);
                // early exit from path search - there is no path
                if (beyondCell == null)
                {
                    break;
                }

                //No source, but wrong cell
                var rightBlocked = RightBlocked(risingCur);
                var leftBlocked = LeftBlocked(risingCur);
                if (rightBlocked)
                {
                    if (leftBlocked && ValidReceiverDiagonal(risingCur))
                    {
                        var src = DiagonalSource(risingCur);
                        if (src != null)
                        {
                            result.Add(src);
                            src.Weight += 1;
                            return result;
                        }
                    }
                }

                //No source, but wrong cell
                if (rightBlocked && ValidReceiverDiagonal(risingCur))
                {
                    var src = DiagonalSourceR(risingCur);
                    if (src != null)
                    {
                        result.Add(src);
                        src.Weight += 1;
                        return result;
                    }
                }

                if (leftBlocked && ValidReceiverDiagonal(risingCur))
                {
                    var src = DiagonalSourceL(risingCur);
                    if (src != null)
                    {
                        result.Add(src);
                        src.Weight += 1;
                        return result;
                    }
                }


                // valid source cell for rising next or diagonal

                if (ValidSource(beyondCell))
                {
                    result.Add(beyondCell);
                    beyondCell.Weight += 1;
                    return result;
                }

                // continue search in up direction
                if (ValidReceiver(beyondCell))
                {
                    result.Add(beyondCell);
                    beyondCell.Weight += 1;
                    risingCur = beyondCell;
                    continue;
                }

                // When the cell above is blocked or holds a solid non-falling element, the tile
                // comes from a diagonal above. Failing that, the climb continues through an empty
                // diagonal cell.
                if (ValidReceiverDiagonal(risingCur))
                {
                    if (beyondCell.IsBlocked || beyondCell.Elements.Any(
                        elm =>
                        (elm.Unbreak && !elm.Ghost) || (!elm.FallDown && !elm.Ghost) || elm.BlockMove))
                    {
                        var diagonalSrc = DiagonalSource(risingCur);
                        if (diagonalSrc != null)
                        {
                            result.Add(diagonalSrc);
                            diagonalSrc.Weight += 1;
                            return result;
                        }

                        var diagonalReceiver = DiagonalReseiver(risingCur);
                        if (diagonalReceiver != null)
                        {
                            result.Add(diagonalReceiver);
                            diagonalReceiver.Weight += 1;
                            risingCur = diagonalReceiver;
                            continue;
                        }

                    }
                }

                // Dead end: the list is rebuilt so the cursor is last. Trailing cells are dropped
                // one by one until some cell has a diagonal source. Cells with lower IndY than
                // that cell and the cursor are then removed, and the diagonal source is appended.
                // If no cell has one, the list empties and the method returns null.
                if (result.Count > 0)
                {
                    result.Insert(0, cursor);
                    result.Reverse();

                    var pLast = result.Last();
                    while (pLast != null)
                    {
                        var diagonalBreaker = DiagonalSource(pLast);
                        if (diagonalBreaker == null)
                        {
                            result.RemoveAt(result.Count - 1);
                            if (result.Count > 0)
                            {
                                pLast = result.Last();
                            }
                            else
                            {
                                pLast = null;
                            }
                        }
                        else
                        {
                            result.RemoveAll(cls => cls.IndY < pLast.IndY);
                            result.Remove(cursor);
                            result.Add(diagonalBreaker);
                            diagonalBreaker.Weight += 1;
                            return result;
                        }
                    }
                    
                }
                return null;
            }
            // The walk reached the top of the column, so a new tile is generated instead. The
            // method still returns null, so the caller does not call Move and counts this only
            // through moveCount.
            if (result.Count > 0 || (ValidReceiver(cursor) && cursor.IsEnabled))
            {
                result.Insert(0, cursor);
                GenerateAndMove(result);
                moveCount = moveCount + 1;
            }
            return null;
        }

        /// <summary>
        /// When both upper diagonals can give a tile, the one with lower Weight wins and a tie is
        /// decided at random. This spreads pulls evenly across a pass.
        /// </summary>
        private MatchCell DiagonalSource(MatchCell cell)
        {
            var upLeft = cell.Neighbors[Directions.UpLeft];
            var upRight = cell.Neighbors[Directions.UpRight];
            if (ValidSource(upLeft) && ValidSource(upRight))
            {
                if (upLeft.Weight < upRight.Weight)
                {
                    return upLeft;
                }
                if (upLeft.Weight > upRight.Weight)
                {
                    return upRight;
                }
                return RandomHelper.Bool ? upLeft : upRight;
            }

            if (ValidSource(upLeft))
                return upLeft;

            return ValidSource(upRight) ? upRight : null;
        }
        /// <summary>
        /// One-sided diagonal source, used when the opposite side of the receiver is blocked.
        /// </summary>
        private MatchCell DiagonalSourceL(MatchCell cell)
        {
            var upLeft = cell.Neighbors[Directions.UpLeft];

            return ValidSource(upLeft) ? upLeft : null;
        }

        private MatchCell DiagonalSourceR(MatchCell cell)
        {
            var upRight = cell.Neighbors[Directions.UpRight];

            return ValidSource(upRight) ? upRight : null;
        }

        /// <summary>
        /// Chooses a diagonal cell to climb through, with the same Weight rule and random tie-break
        /// as DiagonalSource.
        /// </summary>
        private MatchCell DiagonalReseiver(MatchCell cell)
        {
            var upLeft = cell.Neighbors[Directions.UpLeft];
            var upRight = cell.Neighbors[Directions.UpRight];

            if (ValidReceiverDiagonal(upLeft) && ValidReceiverDiagonal(upRight))
            {
                if (upLeft.Weight < upRight.Weight)
                {
                    return upLeft;
                }
                if (upLeft.Weight > upRight.Weight)
                {
                    return upRight;
                }
                return RandomHelper.Bool ? upLeft : upRight;
            }

            if (ValidReceiverDiagonal(upLeft))
                return upLeft;

            return ValidReceiverDiagonal(upRight) ? upRight : null;
        }

        /// <summary>
        /// Same Weight and random tie-break rule as DiagonalSource, applied to the left and right
        /// neighbours.
        /// </summary>
        private MatchCell SideSource(MatchCell cell)
        {
            var left = cell.Neighbors[Directions.Left];
            var right = cell.Neighbors[Directions.Right];
            if (ValidSource(left) && ValidSource(right))
            {
                if (left.Weight < right.Weight)
                {
                    return left;
                }
                if (left.Weight > right.Weight)
                {
                    return right;
                }
                return RandomHelper.Bool ? left : right;
            }

            if (ValidSource(left))
                return left;

            return ValidSource(right) ? right : null;
        }

        /// <summary>
        /// A missing neighbour counts as not blocked, so board edges do not trigger the diagonal
        /// pulls in FindSourcePath.
        /// </summary>
        private bool LeftBlocked(MatchCell cell)
        {
            var left = cell.Neighbors[Directions.Left];
            return (left != null) && left.IsBlocked;
        }
        private bool RightBlocked(MatchCell cell)
        {
            var right = cell.Neighbors[Directions.Right];
            return (right != null) && right.IsBlocked;
        }


        /// <summary>
        /// Runs one refill pass and always returns false. It needs the arrays allocated by
        /// CalculateColumnOffsets. Weights and inertia are reset so balancing and animation delays
        /// apply per pass. The precomputed offsets are copied so generated-tile offsets grow from
        /// scratch without changing the originals.
        /// </summary>
        public bool FallElementsLines()
        {
            ForEachCells(cls => cls.Weight = 0);

            for (var idx = 0; idx < LevelWidth; idx++)
            {
                _columnInertia[idx] = 0f;
            }
            _currentOffsets = _columnOffsets.ToArray();

            var repeat = 0;
            // find and move lines
            var col = CellAt(0, LevelHeight - 1);
            while (col != null)
            {
                var cur = col;
                while (cur != null)
                {
                    if (ValidReceiver(cur) && cur.IsEnabled)
                    {
                        // repeat is passed by ref so tiles generated inside FindSourcePath are
                        // counted too. Moves along a found path are counted here.
                        var path = FindSourcePath(cur, ref repeat);
                        if (path != null && path.Count > 0 && Move(path, cur))
                        {
                            repeat++;
                        }
                    }
                    cur = cur.Neighbors[Directions.Right];
                }
                col = col.Neighbors[Directions.Up];
            }
            // Any move or generation marks the field dirty and bumps FallingNumber.
            if (repeat > 0)
            {
                IsFieldDirty = true;
                FallingNumber++;
            }

            return false;
        }

        public bool CheckSource(MatchCell cell)
        {
            if (cell == null)
                return false;
            return true;
        }

        public bool EnabledSource(MatchCell cell)
        {
            if (cell == null)
                return false;
            if (!cell.IsEnabled || cell.IsBlocked)
                return false;
            return true;
        }


        /// <summary>
        /// A source must be enabled, unblocked and hold a non-ghost element. No element may be
        /// solid, non-falling, moving, destroyed or auto-destroying; ghost elements are exempt from
        /// the solid and non-falling checks.
        /// </summary>
        public bool ValidSource(MatchCell cell)
        {
            if (cell == null)
                return false;
            if (!cell.IsEnabled || cell.IsBlocked)
                return false;
            if (cell.IsEmptyOrGhost)
                return false;

            if (cell.Elements.Any(elm => (elm.Unbreak && !elm.Ghost) || (!elm.FallDown && !elm.Ghost) || elm.IsMoved || elm.IsDestroyed || elm.AutoDestroy))
                return false;
            return true;
        }

        public bool ValidReceiver(MatchCell cell)
        {
            if (cell == null)
                return false;
            if (cell.IsBlocked)
                return false;
            // Any non-ghost element disqualifies the cell, so the next check only catches ghost
            // elements that are moving.
            if (cell.Elements.Any(elm => !elm.Ghost))
                return false;
            if (cell.Elements.Any(elm => (elm.Unbreak && !elm.Ghost) || (elm.IsMoved)))
                return false;
            // A disabled cell still passes as a receiver when some enabled empty-or-ghost cell
            // lies further down its column. This lets tiles drop through disabled gaps.
            if (!cell.IsEnabled)
            {
                if (cell.Neighbors[Directions.Down] == null)
                {
                    return false;
                }
                var anyfound = false;
                var c2 = cell;
                while (true)
                {
                    c2 = c2.Neighbors[Directions.Down];
                    if (c2 == null)
                    {
                        break;
                    }

                    if ((c2.IsEnabled) && c2.IsEmptyOrGhost)
                    {
                        anyfound = true;
                        break;
                    }
                }
                if (!anyfound)
                {
                    return false;
                }
            }

            return cell.IsEmptyOrGhost;
        }

	    /// <summary>
	    /// Unlike ValidReceiver, a diagonal receiver must itself be enabled. It must also hold no
	    /// non-ghost element that cannot fall.
	    /// </summary>
	    public bool ValidReceiverDiagonal(MatchCell cell)
        {
            if (cell == null)
                return false;
            if (!cell.IsEnabled || cell.IsBlocked)
                return false;
            if (cell.Elements.Any(elm => (!elm.FallDown && !elm.Ghost)))
                return false;
            if (cell.Elements.Any(elm => (elm.Unbreak && !elm.Ghost) || (elm.IsMoved)))
                return false;

            return cell.IsEmptyOrGhost;
        }


        /// <summary>
        /// Mutates the caller's list so it runs source first, then each intermediate cell, then the
        /// receiver. For example, path [A, S] with receiver R becomes [S, A, R].
        /// </summary>
        private bool Move(List<MatchCell> path, MatchCell receiver)
        {
            if (path.Count > 1)
            {
                path.Reverse();
            }

            path.Add(receiver);
            var source = path[0];
            // If Addons.TryModifyPath takes the path, no standard animation is started here.
            if (Addons.TryModifyPath(path, receiver, null))
            {
                
            }
            else
            {
                // The column's inertia is the start delay. It grows by CellExplodePause after each
                // move, so tiles leaving the same column are staggered.
                source.Move(path.Select(cls => cls.BrickPosition).ToArray(), receiver, _columnInertia[source.IndX]);
                _columnInertia[source.IndX] += CellExplodePause;
            }
            return true;
        }

        /// <summary>
        /// Expects the cursor-first list from FindSourcePath. After reversal the first cell is the
        /// topmost and the last is the receiver that gets the new element. row actually holds the
        /// column index of the topmost cell.
        /// </summary>
        private void GenerateAndMove(List<MatchCell> path)
        {
            if (path.Count > 1)
            {
                path.Reverse();
            }

            var row = path[0].IndX;
            var top = path.Last();

            var element = GameGlobals.Instance.CurrentLevel.GenerateElement(top);
            // If nothing is generated the method just returns, though FindSourcePath still counts
            // the attempt in moveCount.
            if (element == null)
            {
                return;
            }
            RegisterElement(element);

            if (Addons.TryModifyPath(path, top, element))
            {
            }
            else
            {
                // Each new tile in a column starts 0.5 further along its start offset than the
                // previous one, so tiles spawned in one pass queue up instead of overlapping.
                MatchCell.Move(path.Select(cls => cls.BrickPosition).ToArray(), top, element, _currentOffsets[row]);
                _currentOffsets[row] += 0.5f;
            }
        }

        /// <summary>
        /// For each column, walks Down from row 0. The first enabled cell's BrickPosition.y is
        /// stored as the column offset, and a null or blocked cell met first stores -1. A column
        /// that runs out with only disabled cells keeps 0. Also allocates the inertia array.
        /// </summary>
        private void CalculateColumnOffsets()
        {
            _columnInertia = new float[LevelWidth];
            _columnOffsets = new float[LevelWidth];
            for (var idx = 0; idx < LevelWidth; idx++)
            {
                var cell = CellAt(idx, 0);
                do
                {
                    if ((cell == null) || cell.IsBlocked)
                    {
                        _columnOffsets[idx] = -1.0f;
                        break;
                    }
                    if (cell.IsEnabled)
                    {
                        _columnOffsets[idx] = cell.BrickPosition.y;
                        break;
                    }
                    cell = cell.Neighbors[Directions.Down];
                }
                while (cell != null);
            }
        }

        #endregion

        #region Field Effects

        /// <summary>
        /// Called each frame, and only the head of the queue counts down. A head marked Removed is
        /// dropped and null is returned, so at most one stale entry is discarded per call.
        /// </summary>
        public FieldEffectInfo GetNextEffect()
        {
            if (_fieldEffects.Count == 0)  
                return null;
            var effinfo = _fieldEffects.Peek();

            if (effinfo.Removed)
            {
                _fieldEffects.Dequeue();
                return null;
            }

            effinfo.WaitTime -= Time.deltaTime;
            if (effinfo.WaitTime > 0)
                return null;

            return _fieldEffects.Dequeue();
        }

        /// <summary>
        /// Skips the element if it is already waiting to explode while anything is queued, or if it
        /// is already queued. A second null-element entry is skipped while one is queued. WaitTime
        /// takes the running timer, so three registrations in one frame with no addTime wait 0.02,
        /// 0.04 and 0.06.
        /// </summary>
        public void RegisterEffectInfo(FieldEffectInfo info, float addTime = 0f)
        {
            if ((info.Element != null) && (info.Element.WaitForExplode && _fieldEffects.Count > 0))
                return;

            if ((_fieldEffects.Count > 0) && _fieldEffects.Any(fei => fei.Element == info.Element))
                return;

            if (info.Element != null)
            {
                info.Element.WaitForExplode = true;
            }

            _fieldEffectTimer += 0.02f + addTime;
            info.WaitTime = _fieldEffectTimer;
            _fieldEffects.Enqueue(info);
        }

        /// <summary>
        /// Marks only the first matching entry Removed. A queue cannot drop from the middle, so
        /// GetNextEffect discards it when it reaches the head.
        /// </summary>
        public void RemoveEffectInfoIfCellExist(MatchElement element)
        {
            foreach (var fieldEffect in _fieldEffects)
            {
                if (fieldEffect.Element == element)
                {
                    fieldEffect.Removed = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Decays the shared spacing timer by frame time and resets it to 0 once it is no longer
        /// positive. After a quiet spell, new registrations start again from 0.02.
        /// </summary>
        public void UpdateEffectsTimer()
        {
            if (_fieldEffectTimer > 0f)
            {
                _fieldEffectTimer -= Time.deltaTime;
            }
            else
            {
                _fieldEffectTimer = 0f;
            }
        }

        #endregion
    }
}

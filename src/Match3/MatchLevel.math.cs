/*
 * Runs the board's special effects and finds match combinations for MatchLevel. Most effects use
 * the same pattern: a fireball particle tweens from a source cell to each target cell, and when it
 * lands a second particle spawns. That particle's auto-destruct completion then calls
 * ExplodeCellForEffect and ActiveBesides, so targets are destroyed some time after the call
 * returns. Combination search walks the grid from RootCell through Neighbors links and tries a 2x2
 * quad before straight runs. The results are sorted and de-overlapped, and those that survive are
 * enqueued in _combinationsQueue; follow-up effects are scheduled through RegisterEffectInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Zenrevik;
using UnityEngine;

namespace Match3
{
    public partial class MatchLevel : MonoBehaviour
    {
        /// <summary>
        /// Sends a fireball from the element's cell to every cell holding multiColorId or an
        /// element whose ClassicRelation contains it. Each target explodes only after its particles
        /// finish, while the source cell explodes at once at the end of this method. A negative
        /// multiColorId is replaced by the result of FindMaxCountElementsId.
        /// </summary>
        public void ExplodeMulticolorEffect(
            MatchElement element,
            int multiColorId,
            bool waitSpecials = true)
        {
            // eCell is used below as the particle origin and as the subject of the monster rule,
            // so both element and its cell are required.
            if (element == null || element.Cell == null)
                return;

            // Find all of multicolor relation
            if (multiColorId < 0)
            {
                multiColorId = FindMaxCountElementsId();
            }

            var eCell = element.Cell;

            // Rulez logic for explode multicolor
            Addons.Monsters.ActivateRulez(
                eCell,
                element.InternalId,
                MonsterRule.RuleType.OnCombination,
                CombinationTypes.MultiMatch);

            // The predicate matches a cell when any of its elements has the id directly or lists
            // it in ClassicRelation, so related variants are hit too.
            var cells = SelectCells(cls => cls.Elements.Any(elm => elm.InternalId == multiColorId || elm.ClassicRelation.Contains(multiColorId))).ToList();
            // A cell is dropped when it holds an element that is Unbreak and not Ghost; such cells
            // get no fireball and no explosion.
            cells.RemoveAll(cls => cls.Elements.Any(elm => elm.Unbreak && !elm.Ghost));
            SingletonBehaviour<SoundManager>.Instance.PlaySoundByID("match4Sound");
            foreach (var cell in cells)
            {
                var targetCell = cell;
                // Targets are exploded only from inside the tween callback, so with no
                // ParticleFireBall prefab no target cell is destroyed; only the source cell below
                // explodes.
                if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleFireBall != null)
                {
                    var target = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleFireBall, eCell.BrickPosition);
                    if (target != null)
                    {
                        // The callbacks run at least 0.8 s later (tween) plus the ParticleM4Init
                        // lifetime, so the board can change in between; targetCell is what they
                        // capture.
                        target.transform.DOMove(cell.BrickPosition, 0.8f).SetEase(Ease.OutExpo).Play().OnComplete(() =>
                        {
                            targetCell.ElementTremor();
                            var ef = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleM4Init, targetCell.transform.position);
                            ef.GetComponent<ParticlesAutoDestruct>().OnComplete += a =>
                            {
                                // element is captured by reference, so InternalId is read when the
                                // callback fires, after eCell.Explode() below has already run.
                                ExplodeCellForEffect(targetCell, false, element.InternalId, 0f, waitSpecials, 50);
                                ActiveBesides();
                            };
                        });
                    }
                }
            }
            // The source element's destroy effect is set to Simple before its own cell is
            // exploded, which changes the effect Explode sees for it.
            element.DestroyEffect = SelfDestroyEffects.Simple;
            eCell.ResetAutoExplode();
            eCell.Explode();
            CameraShake();
        }

        /// <summary>
        /// Targets every cell holding an element whose DestroyEffect is not Simple, None or
        /// Destination, or any Generated element. &amp;&amp; binds tighter than ||, so Generated
        /// alone is enough. cell1 and cell2 are then appended; if either already matched, it
        /// appears twice and receives two fireballs and two explode calls.
        /// </summary>
        public void CrazzyEffect(MatchCell cell1, MatchCell cell2)
        {
            var cells = SelectCells(cls => cls.Elements.Any(elm => elm.DestroyEffect != SelfDestroyEffects.Simple && elm.DestroyEffect != SelfDestroyEffects.None && elm.DestroyEffect != SelfDestroyEffects.Destination || elm.Generated)).ToList();
            cells.Add(cell1);
            cells.Add(cell2);
            foreach (var cell in cells)
            {
                var targetCell = cell;
                // All fireballs start from cell1, whichever cell holds the special.
                var target = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleFireBall, cell1.BrickPosition);
                target.transform.DOMove(targetCell.BrickPosition, 0.8f).SetEase(Ease.OutExpo).Play().OnComplete(() =>
                {
                    targetCell.ElementTremor();
                    var ef = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleM4Init, targetCell.transform.position);
                    ef.GetComponent<ParticlesAutoDestruct>().OnComplete += a =>
                    {
                        ExplodeCellForEffect(targetCell, false, -1, 0f, true, 10);
                        ActiveBesides();
                    };
                });
            }
        }

        /// <summary>
        /// Converts every cell holding brickId, except elm1's cell and cells with an element that
        /// NeedDestination. The new element is alternately id1 or id2, and each new element
        /// auto-explodes with a growing delay. The two source elements tremor and auto-explode
        /// after 0.8.
        /// </summary>
        public void MagicChangeEffect(MatchElement elm1, MatchElement elm2, int brickId, int id1, int id2)
        {
            var cells = SelectCells(cls => cls.Elements.Any(elm => elm.InternalId == brickId)).Where(cls => cls.Elements.All(elm => !elm.NeedDestination));
            // SelectCells is combined with Where, so the NeedDestination filter is applied as the
            // enumerator advances.
            var e = cells.GetEnumerator();
            SingletonBehaviour<SoundManager>.Instance.PlaySoundByID("match4Sound");
            float time = 0.4f;
            while (e.MoveNext())
            {
                var targetCell = e.Current;
                if (targetCell == elm1.Cell)
                    continue;

                var target = Utils.SpawnParticle(
                    SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleFireBall,
                    elm1.Cell.BrickPosition);

                // time is declared outside the loop and keeps growing; copying it per iteration
                // fixes each target's delay. For example, the first converted target gets 0.4, the
                // second 0.8 and the third 1.2, where capturing time directly would give all of
                // them the final value.
                var time2 = time;

                target.transform.DOMove(targetCell.BrickPosition, 0.8f).SetEase(Ease.OutExpo).Play().OnComplete(() =>
                {
                    targetCell.ElementDestroy();
                    // When _magicId is false the cell becomes id2, otherwise id1. The field flips
                    // on each landing, so conversions alternate in the order the tweens complete,
                    // and the starting value carries over from previous calls.
                    var newElement = targetCell.CreateElementImmediately(!_magicId ? id2 : id1);
                    // The activation animation is played only when no element in the cell blocks
                    // movement.
                    if (newElement.Cell.Elements.All(elm=> !elm.BlockMove))
                        newElement.PlayActivate();
                    _magicId = !_magicId;
                    var ef = Utils.SpawnParticle(
                        SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleM4Init,
                        targetCell.transform.position);
                    var time1 = time2;
                    ef.GetComponent<ParticlesAutoDestruct>().OnComplete += a =>
                    {
                        newElement.AutoExplode(time1,true,30);
                    };
                });
                time += 0.4f;
            }
            elm1.Tremor();
            elm2.Tremor();
            elm1.AutoExplode(0.8f, true);
            elm2.AutoExplode(0.8f, true);
        }

        /// <summary>
        /// Hits every cell with destroyId or a classic relation to it, plus both swapped cells, and
        /// schedules an ExplodeTwoPassTwoPass follow-up carrying destroyId through
        /// RegisterEffectInfo with time 2f.
        /// </summary>
        public void EffectTwoPass(MatchCell cell1, MatchCell cell2, int destroyId)
        {
            var cells = SelectCellsWithIdAndClassicRelation(destroyId).ToList();
            cells.Add(cell1);
            cells.Add(cell2);
            var e = cells.GetEnumerator();
            while (e.MoveNext())
            {
                var targetCell = e.Current;
                // SelectCellsWithIdAndClassicRelation results and the two appended cells are
                // checked here; a null entry is skipped rather than given a fireball.
                if (targetCell == null)
                    continue;

                var target = Utils.SpawnParticle(
                    SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleFireBall,
                    cell1.BrickPosition);
                target.transform.DOMove(targetCell.BrickPosition, 0.8f).SetEase(Ease.OutExpo).Play().OnComplete(() =>
                {
                    targetCell.ElementTremor();
                    var ef = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleM4Init, targetCell.transform.position);
                    var efParticle = ef.GetComponent<ParticlesAutoDestruct>();
                    efParticle.OnComplete += a =>
                    {
                        ExplodeCellForEffect(targetCell, false, destroyId, 0f, false, 10);
                    };
                    // Unlike the other effects, ActiveBesides runs when the fireball lands, before
                    // the cell is exploded in the particle callback.
                    ActiveBesides();
                });
            }
            var effect = new FieldEffectInfo
            {
                Type = FieldEffectTypes.ExplodeTwoPassTwoPass,
                MultiColorId = destroyId
            };
            RegisterEffectInfo(effect, 2f);
        }

        /// <summary>
        /// Chooses its targets by the currently most common element id (maxId) but passes destroyId
        /// to ExplodeCellForEffect, so the two ids can differ. No fireball is used: particles spawn
        /// directly on each target.
        /// </summary>
        public void EffectTwoPassTwoPass(int destroyId)
        {
            var maxId = FindMaxCountElementsId();
            var e = SelectCells(cls => cls.Elements.Any(elm => elm.InternalId == maxId)).GetEnumerator();
            while (e.MoveNext())
            {
                var targetCell = e.Current;
                targetCell.ElementTremor();
                var ef = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleM4Init, targetCell.transform.position);
                ef.GetComponent<ParticlesAutoDestruct>().OnComplete += a =>
                {
                    ExplodeCellForEffect(targetCell, false, destroyId, 0f, true, 10);
                    ActiveBesides();
                };
            }
        }

        /// <summary>
        /// Shakes the camera found by the "MainCamera" tag with a 1 s linear DOPath through
        /// decaying random offsets, and does nothing if no such camera exists.
        /// </summary>
        public void CameraShake(bool low = false)
        {
            var cameraObject = GameObject.FindGameObjectWithTag("MainCamera");
            var cameraMain = cameraObject != null ? cameraObject.GetComponent<Camera>() : null;
            if (cameraMain == null)
                return;

            List<Vector3> path = new List<Vector3>();

            float step = 0.02f;
            if (low)
            {
                step = 0.008f;
            }
            
            // i runs 100, 98, …, 2, which gives 50 waypoints with amplitude step*i*0.04. For
            // normal shakes that is 0.08 down to 0.0016; with low it is 0.032 down to 0.00064.
            // Each x and y is drawn within ±amplitude.
            for (var i = 100; i > 0; i -= 2)
            {
                float change = step * (i * 0.04f);
                path.Add(new Vector3(RandomHelper.Float(-change, change), RandomHelper.Float(-change, change), -10));
            }
            // z stays at -10, and the path always ends at (0,0,-10), so the camera finishes there
            // whatever position it started from.
            path.Add(new Vector3(0, 0, -10));

            var camTween = cameraMain.transform.DOPath(path.ToArray(), 1f, PathType.Linear, PathMode.Full3D, 10);
            camTween.Play();
        }

        /// <summary>
        /// Registers an ExplodePause effect for the given time, so other effect handling can wait
        /// on it through the registered effect list.
        /// </summary>
        public void EffectsPause(float time)
        {
            var effect = new FieldEffectInfo
            {
                Type = FieldEffectTypes.ExplodePause
            };
            RegisterEffectInfo(effect, time);
        }

        /// <summary>
        /// Explodes every cell holding a Multicolor element with a 1f delay, then calls
        /// ActiveBesides once; it returns whether any such cell existed.
        /// </summary>
        private bool ExplodeMulticolors_LE1()
        {
            var cells = SelectCells(cell => cell.Elements.Any(elm => elm.DestroyEffect == SelfDestroyEffects.Multicolor)).GetEnumerator();
            var existsMultiColor = false;
            var count = 0;
            while (cells.MoveNext())
            {
                existsMultiColor = true;
                ExplodeCellForEffect(cells.Current, false, -1, 1f, true, 50);
                count++;
            }
            ActiveBesides();
            return existsMultiColor;
        }

        /// <summary>
        /// Same as the multicolor pass but for Around elements with a 0.4f delay; it returns
        /// whether any were found.
        /// </summary>
        private bool ExplodeAround_LE2()
        {
            var cells = SelectCells(cell => cell.Elements.Any(elm => elm.DestroyEffect == SelfDestroyEffects.Around)).GetEnumerator();
            var existsAround = false;
            while (cells.MoveNext())
            {
                existsAround = true;
                ExplodeCellForEffect(cells.Current, false, -1, 0.4f, true, 20);
            }
            ActiveBesides();
            return existsAround;
        }

        /// <summary>
        /// Handles only the first horizontal or vertical line cell per call. It returns false when
        /// none is left, so a caller can repeat it until the board has no line specials.
        /// </summary>
        private bool ExplodeHorizontalAndVertical_LE3()
        {
            var lineCell = SelectCellsFirst(cell => cell.Elements.Any(elm => elm.DestroyEffect == SelfDestroyEffects.HorizontalLine || elm.DestroyEffect == SelfDestroyEffects.VerticalLine));
            if (lineCell == null)
                return false;
            ExplodeCellForEffect(lineCell, false, -1, 0.4f, true, 30);
            ActiveBesides();
            return true;
        }

        /// <summary>
        /// Turns up to count plain elements into related special elements, with fireballs flying
        /// from the MoveTimePanel. Each landing grants time or a move.
        /// </summary>
        public void ExplodeMutation_LE4(int count)
        {
            var cp = SingletonBehaviour<GameGlobals>.Instance.LevelMain.MoveTimePanel.transform.position;
            // Candidate cells are enabled cells where every element is outside the Special and
            // LockedVirus layers and has a Simple or None destroy effect.
            var cells = SelectCells(cls => cls.IsEnabled && cls.Elements.All(elm => elm.Layer != FieldLayersType.Special && elm.Layer != FieldLayersType.LockedVirus && (elm.DestroyEffect == SelfDestroyEffects.Simple || elm.DestroyEffect == SelfDestroyEffects.None))).ToList();
            var timeStep = 0f;
            int countAround = 0;
            // Sets the time granted per conversion. Counts below 11 give 1 each. Larger counts are
            // clamped to 20 and give count/20: 15 gives 0.75, while 25 is clamped to 20 and gives
            // 1.
            if (count < 11)
            {
                timeStep = 1f;
            }
            else
            {
                if(count>20)
                    count = 20;
                timeStep = count / 20f;
            }
            if (UseTimeLimit)
            {
                // With a time limit, the clamped count is also added to LevelTime immediately, on
                // top of the per-landing timeStep.
                SingletonBehaviour<GameGlobals>.Instance.LevelTime += count;
            }
            var time = 0.1f;
            // Each pick removes the cell from the candidates. Skipped cells (no element,
            // NeedDestination, no matching pool element) do not decrease count, so fewer than
            // count conversions happen when candidates run out.
            while (count > 0 && cells.Count > 0)
            {
                MatchElement newElm;
                var cell = RandomHelper.Any(cells);
                cells.Remove(cell);
                var oldElm = cell.Element();
                if (oldElm == null)
                    continue;
                if (oldElm.NeedDestination)
                    continue;

                newElm = null;
                // At most one Around special is created per call. After the first one, Around
                // elements are excluded from the pool query.
                if (countAround < 1)
                {
                    newElm = RandomHelper.Any(SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.Where(elm => oldElm.ClassicRelation.Contains(elm.InternalId) && elm.DestroyEffect != SelfDestroyEffects.Simple));
                    if (newElm != null && newElm.DestroyEffect == SelfDestroyEffects.Around)
                    {
                        countAround++;
                    }
                }
                else
                {
                    newElm = RandomHelper.Any(SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.Where(elm => oldElm.ClassicRelation.Contains(elm.InternalId) && elm.DestroyEffect != SelfDestroyEffects.Simple && elm.DestroyEffect != SelfDestroyEffects.Around));
                }

                if (newElm == null)
                    continue;

                var particle = Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleFireBall, cp);
                // Delays grow by 0.1 per actual conversion (0.1, 0.2, …), so fireballs leave one
                // after another.
                var target = particle.transform.DOMove(oldElm.transform.position, 0.5f).SetDelay(time).Play().OnComplete(()=> { 
                    if(UseTimeLimit)
                        SingletonBehaviour<GameGlobals>.Instance.LevelTime += timeStep;
                    else if(UseMoveLimit)
                        SingletonBehaviour<GameGlobals>.Instance.LevelMoves += 1;
                    cell.ElementDestroy();
                    var newMEle = cell.CreateElementImmediately(newElm.InternalId);
                    if (newMEle != null)
                        newMEle.PlayActivate();
                    SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundBoosterIceBreaker);
                } );

                time += 0.1f;
                count--;
            }
        }

        public void RotateFiled()
        {
        }

        /// <summary>
        /// Adds the combination to _combinationsQueue; this method does not process the queue.
        /// </summary>
        public void RegisterCombination(CombinationInfo combination)
        {
            _combinationsQueue.Enqueue(combination);
        }

        /// <summary>
        /// Each cell reports its own combination, so one line is found once per member cell. For
        /// example, a row of three yields three copies: after sorting, the first keeps all three
        /// cells and the later copies lose every cell to it.
        /// </summary>
        private void FindAndRegisterCombinations()
        {
            var combinations = new List<KeyValuePair<int, CombinationInfo>>();
            var firstCell = RootCell;
            // Walks the grid one column at a time, going Down from each cell and then Right to the
            // next column, starting from RootCell.
            while (firstCell != null)
            {
                var childCell = firstCell;
                while (childCell != null)
                {
                    var comb = CombinationNow(childCell);
                    if (comb != null && comb.Count > 0)
                        combinations.Add(new KeyValuePair<int, CombinationInfo>(comb.Count, comb));
                    childCell = childCell.Neighbors[(int) Directions.DirectionTypes.Down];
                }
                firstCell = firstCell.Neighbors[(int) Directions.DirectionTypes.Right];
            }

            // Order comes from CompareCombination; any cell is kept only by the earliest
            // combination containing it. Removal uses each earlier combination's current Cells,
            // which may already have been reduced by combinations before it.
            combinations.Sort(CompareCombination);
            for (var i = 0; i < combinations.Count; i++)
            {
                var combination = combinations[i];
                var cells = combination.Value.Cells;
                for (var j = i + 1; j < combinations.Count; j++)
                {
                    var cellsEnumerator = cells.GetEnumerator();
                    while (cellsEnumerator.MoveNext())
                    {
                        var testCell = cellsEnumerator.Current;
                        combinations[j].Value.Cells.Remove(testCell);
                    }
                }
            }

            // Combinations with a Count below three after de-overlapping are discarded before
            // being queued.
            combinations.RemoveAll(p => p.Value.Count < 3);
            foreach (var kv in combinations)
            {
                var combination = kv.Value;
                RegisterCombination(combination);
            }
        }


        #region ## Find combinations

        /// <summary>
        /// Returns null for a disabled cell, for a cell with any destroyed, moving or
        /// auto-destroying element, or for an empty cell. Otherwise it returns the first match
        /// found in the order quad first, then straight runs. Either result must also pass
        /// Addons.CombinationIsPossible; the flag marks a quad.
        /// </summary>
        public CombinationInfo CombinationNow(MatchCell cell)
        {
            if (cell == null || !cell.IsEnabled)
                return null;

            if (cell.Elements.Any(elm => elm.IsDestroyed || elm.IsMoved || elm.AutoDestroy))
                return null;

            var comparer = cell.Element();
            if (comparer == null)
                return null;

            var result = _FindQuad(cell, comparer);
            if (result != null && result.Count > 3 && Addons.CombinationIsPossible(result))
                return new CombinationInfo(result, true);

            result = _FindStandart(cell, comparer);
            if (result != null && result.Count > 2 && Addons.CombinationIsPossible(result))
                return new CombinationInfo(result, false);
            return null;
        }

        /// <summary>
        /// Collects matching runs in all four directions, excluding the cell itself. It merges
        /// up+down into a column and left+right into a row, and joins both when each has at least
        /// two cells, which forms L, T or cross shapes. For example, two up plus one left and one
        /// right gives 2+2+cell = 5. With only one column neighbour and two row neighbours it
        /// returns the row plus the cell, 3 cells.
        /// </summary>
        private static List<MatchCell> _FindStandart(MatchCell cell, MatchElement checkedElement)
        {
            var colUps = CheckCombinationNeighbors(cell, checkedElement, Directions.DirectionTypes.Up);
            var colDowns = CheckCombinationNeighbors(cell, checkedElement, Directions.DirectionTypes.Down);
            var rowLefts = CheckCombinationNeighbors(cell, checkedElement, Directions.DirectionTypes.Left);
            var rowRights = CheckCombinationNeighbors(cell, checkedElement, Directions.DirectionTypes.Right);
            List<MatchCell> colsComb;
            if (colUps != null && colUps.Any())
            {
                if (colDowns != null && colDowns.Any())
                    colUps.AddRange(colDowns);
                colsComb = colUps;
            }
            else
                colsComb = colDowns;
            List<MatchCell> rowsComb;
            if (rowLefts != null && rowLefts.Any())
            {
                if (rowRights != null && rowRights.Any())
                    rowLefts.AddRange(rowRights);
                rowsComb = rowLefts;
            }
            else
                rowsComb = rowRights;
            List<MatchCell> comb;
            // If the column has fewer than two cells, the row is returned whatever its length; the
            // caller's Count > 2 check rejects short results.
            if (colsComb != null && colsComb.Count > 1)
            {
                if (rowsComb != null && rowsComb.Count > 1)
                {
                    rowsComb.AddRange(colsComb);
                    comb = rowsComb;
                }
                else
                    comb = colsComb;
            }
            else
                comb = rowsComb;
            // comb is null when no neighbour in any direction matched; otherwise the origin cell
            // is appended last.
            comb?.Add(cell);
            return comb;
        }

        /// <summary>
        /// Requires the cell and its right, right-bottom and bottom neighbours (GetRelativity
        /// offsets (1,0), (1,1), (0,1)) to pass ValidateForQuad. It then extends the square using
        /// _findQuadMatrix.
        /// </summary>
        private List<MatchCell> _FindQuad(MatchCell cell, MatchElement comparer)
        {
            if (!CheckCombinationCell(cell, comparer))
                return null;

            var result = new List<MatchCell>();
            var neighborRight = GetRelativity(cell, 1, 0);
            var neighborRightBottom = GetRelativity(cell, 1, 1);
            var neighborBottom = GetRelativity(cell, 0, 1);
            if (!ValidateForQuad(neighborRight, comparer) || !ValidateForQuad(neighborRightBottom, comparer) ||
                !ValidateForQuad(neighborBottom, comparer))
                return null;

            result.Add(cell);
            result.Add(neighborRight);
            result.Add(neighborRightBottom);
            result.Add(neighborBottom);
            // Each entry is read as [index into result, dx, dy]. It adds up to two more cells
            // stepping that way from the indexed cell, and because result grows inside the loop,
            // later entries can index cells added by earlier ones.
            foreach (var point in _findQuadMatrix)
            {
                var handle = GetRelativity(result[point[0]], point[1], point[2]);
                if (ValidateForQuad(handle, comparer))
                {
                    result.Add(handle);
                    var next = GetRelativity(handle, point[1], point[2]);
                    if (ValidateForQuad(next, comparer))
                    {
                        result.Add(next);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matching goes through ClassicRelation: a cell matches when any of its elements lists the
        /// comparer's InternalId. A null, disabled, blocking, destroyed, moving or auto-destroying
        /// cell never matches.
        /// </summary>
        private static bool CheckCombinationCell(MatchCell cell, MatchElement comparer)
        {
            return cell != null &&
                   cell.IsEnabled &&
                   !cell.Elements.Any(elm => elm.BlockCombination || elm.IsDestroyed || elm.IsMoved || elm.AutoDestroy) &&
                   cell.Elements.Any(elm => elm.ClassicRelation.Contains(comparer.InternalId));
        }

        /// <summary>
        /// Adds cells in one direction until the first non-matching or null neighbour, so recursion
        /// depth equals the run length.
        /// </summary>
        private static void CheckCombinationNeighborsInternal(
            MatchCell cell,
            MatchElement comparer,
            Directions.DirectionTypes dir,
            ref List<MatchCell> result)
        {
            if (!CheckCombinationCell(cell, comparer))
                return;

            result.Add(cell);
            CheckCombinationNeighborsInternal(cell.Neighbors[(int) dir], comparer, dir, ref result);
        }

        /// <summary>
        /// Returns null, not an empty list, when the origin is unusable or the first neighbour does
        /// not match, so any non-null result holds at least one cell. The origin itself is never
        /// included.
        /// </summary>
        private static List<MatchCell> CheckCombinationNeighbors(
            MatchCell cell,
            MatchElement comparer,
            Directions.DirectionTypes dir)
        {
            if (cell == null || !cell.IsEnabled || cell.Elements.Any(elm => elm.BlockCombination || elm.IsDestroyed || elm.IsMoved || elm.AutoDestroy))
                return null;

            var next = cell.Neighbors[(int) dir];
            if (!CheckCombinationCell(next, comparer))
                return null;

            var result = new List<MatchCell>();
            CheckCombinationNeighborsInternal(next, comparer, dir, ref result);
            return result;
        }

        #endregion
    }
}

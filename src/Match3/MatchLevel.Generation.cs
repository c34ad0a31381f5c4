/*
 * Decides which element each board cell receives: the first full fill of the board, per-cell
 * generation during play, the choice of spawn point and the check for whether any move is still
 * possible. Board walks start at RootCell, step across by the Right neighbor and go down each
 * column by the Bottom neighbor. GenerateElement draws on level state that other code also changes
 * (element counts on the scene, time and turn conditions, bonus counters, lazy queues), and it
 * consumes some of that state. The order of calls therefore affects later results. BlockTemporary
 * and BlockDestination set short-lived flags that GenerateElement reads on its next calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenrevik;

namespace Match3
{
    public partial class MatchLevel: MonoBehaviour
    {
        #region temporary blockers

        /// <summary>
        /// GenerateElement removes the element with this id from its random pool while the value is
        /// zero or above. The timer started in BlockTemporary sets it back to -1.
        /// </summary>
        int TemporaryBlockId { get; set; }
        /// <summary>
        /// Stores the id and starts a TimeBomb on this game object that lasts time (default 5).
        /// When the timer completes, its handler resets TemporaryBlockId to -1.
        /// </summary>
        public void BlockTemporary(int elementId, float time = 5)
        {
            TemporaryBlockId = elementId;
            Zenrevik.TimeBomb tempblocker = Zenrevik.TimeBomb.Create(gameObject, time, "block_temp");
            tempblocker.OnComplete += temp => { TemporaryBlockId = -1; };
        }

        #endregion temporary blockers

        #region spawn

        /// <summary>
        /// Блокирует спавн бриков для назначения в ячейке спавна
        /// Количество генераций до разблокировки задается DestinationWaitMoveCount
        /// </summary>
        public void BlockDestination()
        {
            // While DestinationWaitMove is nonzero, spawn cells skip the time and turn conditions
            // for destination bricks. Each GenerateElement call on a spawn cell that reaches the
            // pool branch lowers it by one.
            DestinationWaitMove = DestinationWaitMoveCount;
        }

        /// <summary>
        /// Remaining spawn-cell generations before destination bricks may come out of a spawn point
        /// again. BlockDestination sets it, and GenerateElement counts it down.
        /// </summary>
        public int DestinationWaitMove { get; set; }

        /// <summary>
        /// SpawnPoints maps each spawn cell to the number of times it was handed out. The method
        /// picks at random among the least-used cells and counts the use. For example, {A:2, B:1,
        /// C:1} gives min 1, then B or C is returned and its count becomes 2. Returns null when
        /// there are no spawn points.
        /// </summary>
        public MatchCell GetMinimumUsedSpawnPoint()
        {
            if (SpawnPoints.Count == 0)
                return null;

            int min = SpawnPoints.Min(y => y.Value);  //Наименьшее использование точек спавна
            List<MatchCell> fodderCell = SpawnPoints.Where(x => x.Value == min).Select(x => x.Key).ToList();

            if (!fodderCell.Any())
                return null;

            MatchCell spawnPoint = RandomHelper.Any(fodderCell);

            var countSpawn = SpawnPoints[spawnPoint];
            SpawnPoints[spawnPoint] = countSpawn + 1;

            return spawnPoint;
        }

        #endregion spawn

        #region create

        public void FillFirstly()
        {
            // Holds (group id, element id) pairs. A Randomly group adds every element, so each of
            // its cells picks separately. Any other group picks one element here, so all its cells
            // share it. For example, a non-random group 3 with elements {5,7} might pick 5, and
            // then every cell with GroupId 3 gets 5.
            List<Pair<int, int>> defaultFillGroups = new List<Pair<int, int>>();
            if (GenerateGroups.Count > 0)
            {
                foreach (GenerateGroup temp in GenerateGroups)
                    if (temp.Randomly)
                    {
                        foreach (int elem in temp.Elements)
                            defaultFillGroups.Add(new IntPair(temp.Id, elem));
                    }
                    else
                    {
                        int elem = RandomHelper.Any(temp.Elements);
                        defaultFillGroups.Add(new IntPair(temp.Id, elem));
                    }
            }

            // clear

            ForEachCells(cls => cls.Elements.Clear());
            // The outer loop moves one column to the right each time. The inner loop walks down
            // that column.
            MatchCell row = RootCell;

            while (row != null)
            {
                MatchCell cell = row;
                while (cell != null)
                {
                    // Default elements are created before the skip checks, so disabled, blocked
                    // and not-fill-on-start cells still receive them.
                    if (cell.DefaultElements.Count > 0)
                        cell.CreateDefaultElements();

                    if (!cell.IsEnabled || cell.IsBlocked || cell.NotFillOnStart)
                    {
                        cell = cell.Neighbors[(int)Zenrevik.Direction.Bottom];
                        continue;
                    }

                    // Skips cells that already hold a gameplay element, for example one just made
                    // by CreateDefaultElements, or that hold an element which blocks spawning.
                    if (cell.Elements.Any(elm => elm.BlockSpawn) || cell.Element(FieldLayersType.Gameplay) != null)
                    {
                        cell = cell.Neighbors[(int)Zenrevik.Direction.Bottom];
                        continue;
                    }

                    int baseId = -1;

                    // A priority list takes precedence over a group id. Cells with neither draw
                    // from the global pool in the else branch.
                    if (cell.PriorityList.Count > 0 || cell.GroupId >= 0)
                    {
                        if (cell.PriorityList.Count > 0)
                        {
                            if (cell.PriorityList.Count == 1)
                            {
                                baseId = cell.PriorityList[0];
                            }
                            else
                            {
                                // Tries up to Hardness times to find an id that IsUnique accepts
                                // for this cell. If every try fails, the last pick is kept. The
                                // do-while always draws at least once, even when Hardness is zero
                                // or less.
                                int generateProtectionCounter = Hardness;
                                do
                                {
                                    baseId = RandomHelper.Any(cell.PriorityList);
                                    generateProtectionCounter--;
                                } while (!cell.IsUnique(baseId) && generateProtectionCounter > 0);
                            }
                        }
                        else
                        {
                            var elems = defaultFillGroups.Where(grp => grp.Value1 == cell.GroupId);
                            // If no pair for this group comes back, baseId stays -1 and the cell
                            // is left empty.
                            Pair<int, int> groupElement = RandomHelper.Any(elems);
                            if (groupElement != null)
                                baseId = groupElement.Value2;
                        }
                    }
                    else
                    {
                        // Starting candidates are the generated elements that give neither a time
                        // bonus nor a turns bonus.
                        var candidateIds = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.Where(e => e.Generated && e.TimeBonus == 0 && e.TurnsBonus == 0).Select(e => e.InternalId).ToList();

                        if (cell.BlockedList.Count > 0)
                            candidateIds.RemoveAll(elms => cell.BlockedList.Contains(elms));

                        // Each neighbor condition is a pair. When any neighbor contains Value1,
                        // element Value2 is removed from the candidates.
                        if (cell.NeighborsConditions.Count > 0)
                        {
                            foreach (var controll in cell.NeighborsConditions)
                            {
                                foreach (var ncell in cell.Neighbors)
                                    if (ncell != null && ncell.Contains(controll.Value1))
                                        candidateIds.RemoveAll(elms => elms == controll.Value2);
                            }
                        }

                        // Each pair is (element id, maximum on scene). An id is dropped once its
                        // scene count reaches the maximum. An id not on the scene is dropped only
                        // when the maximum is 0. For example, (4,3) with ElementsOnScene[4]=3
                        // removes 4, while a count of 2 keeps it.
                        if (ElementsSimultaneouslyLimit.Count > 0)
                        {
                            foreach (var pair in ElementsSimultaneouslyLimit)
                            {
                                if (ElementsOnScene.ContainsKey(pair.Value1))
                                {
                                    if (ElementsOnScene[pair.Value1] < pair.Value2)
                                        continue;
                                    else
                                        candidateIds.RemoveAll(elms => elms == pair.Value1);
                                }
                                else if (pair.Value2 == 0)
                                {
                                    candidateIds.RemoveAll(elms => elms == pair.Value1);
                                }
                            }
                        }

                        // During the first fill, the level limit is checked only against scene
                        // counts, with the same rule as above. GenerateElement also counts
                        // destroyed bricks.
                        if (ElementsOnLevelLimit.Count > 0)
                        {
                            foreach (var pair in ElementsOnLevelLimit)
                            {
                                if (ElementsOnScene.ContainsKey(pair.Value1))
                                {
                                    if (ElementsOnScene[pair.Value1] < pair.Value2)
                                        continue;
                                    else
                                        candidateIds.RemoveAll(elms => elms == pair.Value1);
                                }
                                else if (pair.Value2 == 0)
                                {
                                    candidateIds.RemoveAll(elms => elms == pair.Value1);
                                }
                            }
                        }

                        if (baseId < 0 && candidateIds.Count > 0)
                        {
                            // Up to 5 draws are made, looking for an id that is unique for the
                            // cell and matches no enabled cross neighbor's generated element. If
                            // none passes, the last draw is used.
                            int generateProtectionCounter = 5;
                            do
                            {
                                baseId = RandomHelper.Any(candidateIds);
                                generateProtectionCounter--;
                                if (cell.IsUnique(baseId) && IsUniqueAsAssign(cell, baseId))
                                    break;
                            } while (generateProtectionCounter > 0);
                        }
                    }

                    // A brick is allocated for the chosen id, placed in the cell and moved
                    // straight to the cell's brick position. When baseId is still -1, the cell
                    // stays empty.
                    if (baseId >= 0)
                    {
                        MatchElement brick = SingletonBehaviour<GameGlobals>.Instance.Elements.AllockBrick(baseId);
                        cell.ElementSet(brick);
                        brick.transform.position = cell.BrickPosition;
                    }
                    cell = cell.Neighbors[(int)Zenrevik.Direction.Bottom];
                }

                row = row.Neighbors[(int)Zenrevik.Direction.Right];
            }
        }

        #endregion create

        #region generate

        /// <summary>
        /// The assigned list is non-empty only when the pool contains elementId. The method returns
        /// false when any enabled cross neighbor has a Generated element with that id. If elementId
        /// is not in the pool, the result is always true.
        /// </summary>
        public bool IsUniqueAsAssign(MatchCell cell, int elementId)
        {
            List<int> assigned = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.Where(elm => elm.InternalId == elementId).Select(x => x.InternalId).ToList();
            List<MatchCell> cells = cell.NeighborsCross.Where(matchCell => matchCell != null && matchCell.IsEnabled).ToList();
            return !cells.Any(matchCell => matchCell.Generated && assigned.Contains(matchCell.Generated.InternalId));
        }

        /// <summary>
        /// Picks an id from the first source that applies, in this order: addons, a one-shot
        /// per-cell entry, the cell's priority list, the lazy queue, and finally the filtered
        /// global pool. It returns null for blocked cells and for cells that already hold a
        /// gameplay element or an element that blocks spawning.
        /// </summary>
        public MatchElement GenerateElement(MatchCell cell)
        {
            if (cell.IsBlocked || cell.Elements.Any(elm => elm.BlockSpawn || elm.Layer == FieldLayersType.Gameplay))
                return null;

            int resultItem;

            // When an addon handles the cell, its id is used as is, and a negative id means
            // nothing spawns.
            if (Addons.OnGenerateElement(cell, out resultItem))
            {
                if (resultItem < 0)
                    return null;
            }
            else if (LazyGaneratedCells.Count > 0 && LazyGaneratedCells.ContainsKey(cell))
            {
                // A per-cell entry is used once and then removed.
                resultItem = LazyGaneratedCells[cell];
                LazyGaneratedCells.Remove(cell);
            }
            else if (cell.PriorityList.Count > 0)
            {
                if (cell.PriorityList.Count == 1)
                {
                    resultItem = cell.PriorityList[0];
                }
                else
                {
                    int generateProtectionCounter = Hardness;
                    do
                    {
                        resultItem = RandomHelper.Any(cell.PriorityList);
                        generateProtectionCounter--;
                    } while (!cell.IsUnique(resultItem) && generateProtectionCounter > 0);
                }
            }
            else if (LazyGaneratedElements.Count > 0 && cell.IndY > 0 && RandomHelper.Bool)
            {
                // The queue is read only for cells with IndY above 0, and only on a random coin
                // flip, so the rest of the time the pool branch runs instead.
                resultItem = LazyGaneratedElements.Dequeue();
            }
            else
            {
                // generate list (globally)

                List<MatchElement> globalGeneratePool = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.ToList();

                // limit generation

                if (ElementsOnLevelLimit.Count > 0)
                {
                    // Each pair is (element id, limit). A limit of 0 bans the id outright.
                    // Otherwise the id is removed once its destroyed count or its scene count
                    // reaches the limit. For example, (2,10) with 10 destroyed removes 2.
                    foreach (var pair in ElementsOnLevelLimit)
                    {
                        if (pair.Value2 == 0)
                        {
                            globalGeneratePool.RemoveAll(elm => elm.InternalId == pair.Value1);
                        }
                        else
                        {
                            if (DestroyedBricksTypes.ContainsKey(pair.Value1) && DestroyedBricksTypes[pair.Value1] >= pair.Value2)
                                globalGeneratePool.RemoveAll(elm => elm.InternalId == pair.Value1);

                            if (ElementsOnScene.ContainsKey(pair.Value1) && ElementsOnScene[pair.Value1] >= pair.Value2)
                                globalGeneratePool.RemoveAll(elm => elm.InternalId == pair.Value1);
                        }
                    }
                }

                if (TemporaryBlockId >= 0)
                    globalGeneratePool.RemoveAll(elm => elm.InternalId == TemporaryBlockId);

                if (cell.BlockedList.Count > 0)
                    globalGeneratePool.RemoveAll(ids => cell.BlockedList.Contains(ids.InternalId));

                if (ElementsSimultaneouslyLimit.Count > 0)
                {
                    foreach (var pair in ElementsSimultaneouslyLimit)
                    {
                        if (ElementsOnScene.ContainsKey(pair.Value1))
                        {
                            if (ElementsOnScene[pair.Value1] < pair.Value2)
                                continue;
                            else
                                globalGeneratePool.RemoveAll(elm => elm.InternalId == pair.Value1);
                        }
                        else if (pair.Value2 == 0)
                        {
                            globalGeneratePool.RemoveAll(elm => elm.InternalId == pair.Value1);
                        }
                    }
                }

                // Spawn cells may release destination bricks here before those bricks are stripped
                // from the pool below. Every other cell can never produce them.
                if (cell.SpawnPoint)
                {
                    // ячейка спавна

                    if (DestinationWaitMove == 0)
                    {
                        // условия по времени для ячейки спавна

                        for (int i = 0; i < TimeConditions.Count; i++)
                        {
                            var tCondition = TimeConditions[i];
                            // A time condition is (element id, level time). It becomes due once
                            // LevelTime reaches Value2, and it fires only if that element is still
                            // in the pool and needs a destination.
                            if (tCondition.Value2 > SingletonBehaviour<GameGlobals>.Instance.LevelTime)
                                continue;

                            var gameplayBrick = globalGeneratePool.FirstOrDefault(elm => elm.InternalId == tCondition.Value1);
                            if (gameplayBrick == null || !gameplayBrick.NeedDestination)
                                continue;

                            resultItem = gameplayBrick.InternalId;
                            // The entry is removed and the method returns at once, so the shifted
                            // indexes are never visited and all later filters are bypassed.
                            TimeConditions.RemoveAt(i);
                            return SingletonBehaviour<GameGlobals>.Instance.Elements.AllockBrick(resultItem);
                        }

                        // условия по ходам для ячейки спавна

                        for (int i = 0; i < TurnConditions.Count; i++)
                        {
                            var tCondition = TurnConditions[i];
                            var gameplayBrick = globalGeneratePool.FirstOrDefault(elm => elm.InternalId == tCondition.Value1);
                            if (gameplayBrick == null || !gameplayBrick.NeedDestination)
                                continue;

                            // Value2 holds move thresholds. The first one at or below LevelMoves
                            // is used up, and the condition is dropped when its list empties. For
                            // example, {5,12} at 7 moves uses 5 and leaves {12}.
                            var index = tCondition.Value2.FindIndex(val => val <= SingletonBehaviour<GameGlobals>.Instance.LevelMoves);
                            if (index >= 0)
                            {
                                resultItem = gameplayBrick.InternalId;
                                tCondition.Value2.RemoveAt(index);
                                if (tCondition.Value2.Count == 0)
                                    TurnConditions.RemoveAt(i);
                                return SingletonBehaviour<GameGlobals>.Instance.Elements.AllockBrick(resultItem);
                            }
                        }
                    }
                    else
                    {
                        DestinationWaitMove--;
                    }
                }

                // убираем бриков для назначения
                globalGeneratePool.RemoveAll(elm => elm.NeedDestination);

                // условия по времени для всех ячеек

                if (TimeConditions.Count > 0)
                {
                    // For other cells, only the first due time condition is tried. If its element
                    // is no longer in the pool, for instance because it needs a destination, the
                    // condition stays for a later call.
                    var tcindex = TimeConditions.FindIndex(p => p.Value2 <= SingletonBehaviour<GameGlobals>.Instance.LevelTime);
                    if (tcindex >= 0)
                    {
                        var tcPair = TimeConditions[tcindex];
                        if (globalGeneratePool.Any(elm => elm.InternalId == tcPair.Value1))
                        {
                            resultItem = tcPair.Value1;
                            TimeConditions.RemoveAt(tcindex);
                            return SingletonBehaviour<GameGlobals>.Instance.Elements.AllockBrick(resultItem);
                        }
                    }
                }

                // условия по ходам для всех ячеек

                if (TurnConditions.Count > 0)
                {
                    // Removing index i is safe here because the method returns immediately after
                    // it.
                    for (int i = 0; i < TurnConditions.Count; i++)
                    {
                        var tCondition = TurnConditions[i];
                        {
                            var index = tCondition.Value2.FindIndex(val => val <= SingletonBehaviour<GameGlobals>.Instance.LevelMoves);
                            if (index >= 0 && globalGeneratePool.Any(elm => elm.InternalId == tCondition.Value1))
                            {
                                resultItem = tCondition.Value1;
                                tCondition.Value2.RemoveAt(index);
                                if (tCondition.Value2.Count == 0)
                                    TurnConditions.RemoveAt(i);
                                return SingletonBehaviour<GameGlobals>.Instance.Elements.AllockBrick(resultItem);
                            }
                        }
                    }
                }

                // убираем элементы, которые не генерируются
                globalGeneratePool.RemoveAll(elm => !elm.Generated);
                // Neighbor conditions run after non-generated elements are removed, so a banned id
                // that was already filtered out changes nothing.
                if (cell.NeighborsConditions.Count > 0)
                {
                    foreach (var controll in cell.NeighborsConditions)
                    {
                        foreach (var ncell in cell.Neighbors)
                            if (ncell != null && ncell.Contains(controll.Value1))
                                globalGeneratePool.RemoveAll(elm => elm.InternalId == controll.Value2);
                    }
                }

                // With no time limit, or no time bonuses left, time-bonus elements are removed
                // from the pool. Otherwise, when TimeBonusChance beats RandomHelper.Int(100), one
                // bonus is spent and a random time-bonus element is returned. If the roll fails,
                // or the spent bonus finds no time-bonus element in the pool, those elements stay
                // in the pool for the final pick.
                if (TimeLimit == 0)
                {
                    foreach (var gameplayBrick in SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.Where(ch => ch.TimeBonus > 0))
                        globalGeneratePool.RemoveAll(elm => elm.InternalId == gameplayBrick.InternalId);
                }
                else if (TimeBonusCount < 1)
                {
                    foreach (var gameplayBrick in SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.Where(cl => cl.TimeBonus > 0))
                        globalGeneratePool.RemoveAll(elm => elm.InternalId == gameplayBrick.InternalId);
                }
                else if (TimeBonusChance > RandomHelper.Int(100))
                {
                    TimeBonusCount--;
                    var timeBonusList = globalGeneratePool.Where(elm => elm.TimeBonus > 0).ToList();
                    if (timeBonusList.Count > 0)
                    {
                        resultItem = RandomHelper.Any(timeBonusList).InternalId;
                        return SingletonBehaviour<GameGlobals>.Instance.Elements.AllockBrick(resultItem);
                    }
                }

                // Turns bonuses follow the same rules, using MovesCount, MovesBonusCount and
                // MovesBonusChance.
                if (MovesCount == 0)
                {
                    foreach (var gameplayBrick in SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.Where(de => de.TurnsBonus > 0))
                        globalGeneratePool.RemoveAll(elm => elm.InternalId == gameplayBrick.InternalId);
                }
                else if (MovesBonusCount < 1)
                {
                    foreach (var gameplayBrick in SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.Where(dl => dl.TurnsBonus > 0))
                        globalGeneratePool.RemoveAll(elm => elm.InternalId == gameplayBrick.InternalId);
                }
                else if (MovesBonusChance > RandomHelper.Int(100))
                {
                    MovesBonusCount--;
                    var moveBonusList = globalGeneratePool.Where(elm => elm.TurnsBonus > 0).ToList();
                    if (moveBonusList.Count > 0)
                    {
                        resultItem = RandomHelper.Any(moveBonusList).InternalId;
                        return SingletonBehaviour<GameGlobals>.Instance.Elements.AllockBrick(resultItem);
                    }
                }
                // The total monster health is summed only while it is 0. If every monster has 0
                // health, the sum is taken again on each call.
                if (SetBalanceAdjustment && total_Health_Monsters == 0)
                {
                    foreach (var monster in SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.Addons.Monsters.GetAll())
                        total_Health_Monsters += monster.Health;
                }

                SetStateGenerateElements();

                // The final choice from the filtered pool is made by SetGeneratedCell, which
                // receives the cell, this level and the pool.
                resultItem = SetGeneratedCell.GetIdGenerarateElemenet(cell, this, globalGeneratePool);
            }

            return SingletonBehaviour<GameGlobals>.Instance.Elements.AllockBrick(resultItem);
        }

        /// <summary>
        /// Maps the values 0 to 3 to layers. Any other value, negative ones included, gives
        /// Special.
        /// </summary>
        public static FieldLayersType GetLayer(int value)
        {
            switch (value)
            {
                case 0:
                    return FieldLayersType.UnbreakGhost;
                case 1:
                    return FieldLayersType.Gameplay;
                case 2:
                    return FieldLayersType.LockedVirus;
                case 3:
                    return FieldLayersType.Special;
                default:
                    return FieldLayersType.Special;
            }
        }

        /// <summary>
        /// Walks the board column by column and returns true at the first enabled cell where
        /// CombinationIsPosible or IsSpecialNow returns a non-empty list. It returns false when no
        /// cell qualifies.
        /// </summary>
        public bool EnablePosibleCombinations()
        {
            MatchCell row = RootCell;
            while (row != null)
            {
                MatchCell cell = row;
                while (cell != null)
                {
                    if (cell.IsEnabled)
                    {
                        var result1 = CombinationIsPosible(cell);
                        if (result1 != null && result1.Count > 0)
                            return true;

                        var result2 = IsSpecialNow(cell);
                        if (result2 != null && result2.Count > 0)
                            return true;
                    }

                    cell = cell.Neighbors[(int)Zenrevik.Direction.Bottom];
                }

                row = row.Neighbors[(int)Zenrevik.Direction.Right];
            }

            return false;
        }

        #endregion generate

        /// <summary>
        /// True only when the cell exists and is enabled, none of its elements blocks combinations
        /// or is destroyed, moving or auto-destroying, and some element lists the comparer's id in
        /// its ClassicRelation.
        /// </summary>
        static bool CheckCombinatinCell(MatchCell cell, MatchElement comparer)
        {
            return (cell != null && cell.IsEnabled && !cell.Elements.Any(elm=>elm.BlockCombination|| elm.IsDestroyed|| elm.IsMoved || elm.AutoDestroy))
                && cell.Elements.Any(elm => elm.ClassicRelation.Contains(comparer.InternalId));
        }

        /// <summary>
        /// Sorts combinations by key from highest to lowest. Equal keys compare as 0.
        /// </summary>
        static int CompareCombination(KeyValuePair<int, CombinationInfo> p1, KeyValuePair<int, CombinationInfo> p2)
        {
            if (p1.Key > p2.Key) return -1;
            if (p1.Key < p2.Key) return 1;
            return 0;
        }

        /// <summary>
        /// Returns the id of the plain gameplay element with the most copies on the scene. Elements
        /// on another layer, or that are immovable, virus, unbreakable, ghost, auto-destroying or
        /// at a nonzero blocker level, are excluded, and so are ids not found in the pool.
        /// </summary>
        public int FindMaxCountElementsId()
        {
            int max = 0;
            int id = -1;
            foreach (var onScene in ElementsOnScene)
            {
                MatchElement match = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == onScene.Key);
                if (match == null)
                    continue;

                if (match.Layer != FieldLayersType.Gameplay
                    || match.BlockMove
                    || match.Virus
                    || match.Unbreak
                    || match.Ghost
                    || match.AutoDestroy
                    || match.BlockerLevel != 0)
                    continue;

                // The comparison is strict, so ties keep the first id in enumeration order, and
                // counts of 0 never win. The method returns -1 when nothing qualifies.
                if (onScene.Value > max)
                {
                    id = onScene.Key;
                    max = onScene.Value;
                }
            }

            return id;
        }

        /// <summary>
        /// Draws random elements up to Hardness times until IsUnique accepts one for the cell. If
        /// no draw is accepted, the last drawn id is returned. At least one draw is always made.
        /// </summary>
        private int GenerateUniqueId(MatchCell cell, List<MatchElement> geneElements)
        {
            int result = -1;
            int generateProtectionCounter = Hardness;
            do
            {
                result = RandomHelper.Any(geneElements).InternalId;
                generateProtectionCounter--;
            } while (!cell.IsUnique(result) && generateProtectionCounter > 0);

            return result;
        }
    }
}

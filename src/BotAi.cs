/*
 * Plays moves automatically in a match-3 level while bot mode is on; the B key toggles it. After
 * the field has been quiet for a second, it chooses a strategy from the damage elements of the
 * active monsters. It then scores every cell into MatchCell.BotWeight using Settings values that
 * change with the level's move phase. Next it lists every possible combination, picks a swap
 * partner for each, and adds bonuses for long lines and for specials the swap would set off,
 * following chain reactions. The combination with the highest summed weight is swapped and booked
 * as a player move. The strategy, the destination lists, the cell weights and the visited set are
 * shared instance state, so each step depends on the one before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Farfalla;
using Match3;
using UnityEngine;
using Random = UnityEngine.Random;

public class BotAI : Addon
{
    /// <summary>
    /// Starts as None and is rewritten on each bot tick by SelectStrategi; GetUpDownValue,
    /// GetUnderFishValue, IsLevelDestinationCells and GetLevelDestinationCells branch on it.
    /// </summary>
    public BotStrategiType StrategiType;

    public BotStatistic Statistic;
    /// <summary>
    /// Supplies every tuning number used here. Each TimeTable is read at indexes 0 to 3, so it
    /// needs at least four entries; Top and Bottom are read at indexes 0 to 2, so they need at
    /// least three.
    /// </summary>
    public BotSettings Settings;

    /// <summary>
    /// Seconds of quiet field accumulated in bot mode; FieldCalmDown acts when this reaches one
    /// second.
    /// </summary>
    private float _autoPlayCounter;
    /// <summary>
    /// Element prototypes that the active monsters take damage from; cleared and refilled by
    /// SelectStrategi on each tick.
    /// </summary>
    private readonly List<MatchElement> _levelDestinationElements;
    /// <summary>
    /// Extra target cells collected only under the Panda strategy: cells of cleaned elements that
    /// also hold an UnbreakGhost or LockedVirus layer.
    /// </summary>
    private readonly List<MatchCell> _levelDestinationCells;
    private int _needDestinationElement;
    /// <summary>
    /// Selects the branch in GetUnderFishValue: above zero it scores distance to a destination
    /// element, otherwise nearness to a spawn point.
    /// </summary>
    private int _fishCount;

    private bool StatOnce;

    /// <summary>
    /// Visited set for chain-reaction analysis. It is cleared before each starting cell in
    /// AnalizeSpecials and filled by AnalizeSpecialsCell, so a special is expanded at most once per
    /// start.
    /// </summary>
    private readonly List<MatchCell> checketCells;

    private string RestoreScene = "machscene";

    /// <summary>
    /// The lists are created once here and reused; SelectStrategi and AnalizeSpecials clear them
    /// rather than replace them.
    /// </summary>
    public BotAI()
    {
        checketCells = new List<MatchCell>();
        StrategiType = BotStrategiType.None;
        _levelDestinationElements = new List<MatchElement>();
        _levelDestinationCells = new List<MatchCell>();
        StatOnce = true;
    }

    public override void Initialize(AddonManager manager, MatchLevel level)
    {
        base.Initialize(manager, level);
    }

    /// <summary>
    /// Called on every quiet frame. In bot mode (key B) the bot makes a move once the field has
    /// been quiet for a second, when the player could move too.
    /// </summary>
    public bool FieldCalmDown()
    {
        // While bot mode is off or monster feedback is running, the counter is neither advanced
        // nor reset, so it resumes from its old value later.
        if (!SingletonBehaviour<GameGlobals>.Instance.BotStatistic.Mode || Manager.Monsters.AnyFeedback)
            return false;
        _autoPlayCounter += Time.deltaTime;
        // Example: at 60 frames per second, about 60 quiet frames pass before a move. The counter
        // is then set to zero, not reduced by one second, so any overshoot is dropped.
        if (_autoPlayCounter < 1f)
            return false;
        _autoPlayCounter = 0f;
        // Order matters: cell weights read the strategy and destination lists built here, and
        // DoMove reads the weights written by EvaluationCell.
        SelectStrategi();
        Level.ForEachCells(EvaluationCell);
        // Returns true only when a swap was started; false when no combination got both a Primary
        // and a Secondary.
        return DoMove();
    }
    #region bot 2020

    /// <summary>
    /// Scores every possible combination and performs the best one. Cell BotWeight values are
    /// shared between combinations, so bonuses added by the analyzers for one combination also
    /// raise the score of any other combination that uses the same cells.
    /// </summary>
    private Boolean DoMove()
    {
        var combinationsList = FindAllPosibleCombination();

        // Secondary must be chosen first: both analyzers return early when it is missing, and
        // AnalizeSpecials uses Primary and Secondary to work out where a special lands after the
        // swap.
        combinationsList.ForEach(SelectSecondary);
        combinationsList.ForEach(AnalizePineaple);
        combinationsList.ForEach(AnalizeSpecials);

        CombinationInfo selectedCombination = null;
        var maxWeight = float.MinValue;
        foreach (var combo in combinationsList)
        {
            // Combinations for which no swap partner was found are never chosen.
            if (combo.Primary == null || combo.Secondary == null) continue;

            // The Secondary is excluded from the cell sum so it is not counted twice when it is
            // also a member of Cells. Example: Secondary weight 2, three other cells of 1 each and
            // a combo Weight of 0.5 give 5.5.
            var weigth = combo.Secondary.BotWeight +
                         combo.Cells.Where(cls => cls != combo.Secondary).Sum(matchCell => matchCell.BotWeight) +
                         combo.Weight;
            // A strict comparison, so on equal weights the combination found first in the cell
            // scan wins.
            if (weigth > maxWeight)
            {
                maxWeight = weigth;
                selectedCombination = combo;
            }
        }

        if (selectedCombination == null)
            return false;

        MakeCombination(selectedCombination.Primary, selectedCombination.Secondary, selectedCombination.Special);
        return true;
    }

    /// <summary>
    /// Tries three ways to find a swap partner, in priority order. Each later step returns at once
    /// when an earlier one has already set Secondary.
    /// </summary>
    private void SelectSecondary(CombinationInfo info)
    {
        GetSpecialsSecondary(info);
        GetQuadSecondary(info);
        GetStandartSecondary(info);
    }

    /// <summary>
    /// A two-cell combination is taken as a pair of specials to swap with each other. Otherwise the
    /// first usable cross neighbour that Level.CheckMoveSpecials accepts becomes the partner.
    /// Either way Special is set, so MakeCombination registers the pair after the swap.
    /// </summary>
    private void GetSpecialsSecondary(CombinationInfo info)
    {
        // Если есть два специала -- тогда активируем их
        if (info.Cells.Count == 2)
        {
            info.Secondary = info.Cells.FirstOrDefault(cls => cls != info.Primary);
            info.Special = true;
            return;
        }

        // Если выбран только один - Ищемм для него возможный активатор комбинации
        foreach (var cell in info.Primary.NeighborsCross)
        {
            // Null, disabled and attacked neighbours are never offered as partners.
            if (cell == null || !cell.IsEnabled || cell.Atacked) continue;
            if ((Level.CheckMoveSpecials(info.Primary, cell)))
            {
                info.Secondary = cell;
                info.Special = true;
                return;
            }
        }
    }

    /// <summary>
    /// Takes the first usable cross neighbour for which MatchLevel.CheckMoveQuad returns a result.
    /// Special stays false.
    /// </summary>
    private void GetQuadSecondary(CombinationInfo info)
    {
        if (info == null || info.Secondary != null) return;

        foreach (var cell in info.Primary.NeighborsCross)
        {
            if (cell == null || !cell.IsEnabled || cell.Atacked) continue;
            var quad = MatchLevel.CheckMoveQuad(info.Primary, cell);
            if (!(quad is null))
            {
                info.Secondary = cell;
                return;
            }
        }
    }

    /// <summary>
    /// Finds the partner for an ordinary line from the geometry of the other cells. The code pairs
    /// smaller IndY with Up and larger IndY with Down. If no case matches, Secondary stays null and
    /// DoMove skips the combination.
    /// </summary>
    private void GetStandartSecondary(CombinationInfo info)
    {
        if (info == null || info.Secondary != null) return;

        var cellList = info.Cells.Where(cls => cls != info.Primary).ToList();
        // cellList[0] needs at least one cell besides Primary; FindAllPosibleCombination keeps
        // only combinations of two or more cells.
        var x = cellList[0].IndX;
        var y = cellList[0].IndY;

        // ситуация горизонтальный три
        if (cellList.All(cls => cls.IndX == x))
        {
            // Один слева от трех?
            if (x < info.Primary.IndX)
            {
                // First pass: Primary is beside the line. Example: other cells at (2,3) and (2,5)
                // with Primary at (3,4); column 2 is left of Primary, so Primary swaps with its
                // left neighbour into the gap at (2,4).
                info.Secondary = info.Primary.Neighbors[Directions.Left];
            }
            // Один справа от трех?
            else if (x > info.Primary.IndX)
            {
                info.Secondary = info.Primary.Neighbors[Directions.Right];
            }
        }
        // ситуация вертикальный три
        else if (cellList.All(cls => cls.IndY == y))
        {
            // The same rule for a line that shares one row: the partner is the neighbour above or
            // below, toward that row.
            if (y < info.Primary.IndY)
            {
                info.Secondary = info.Primary.Neighbors[Directions.Up];
            }
            else if (y > info.Primary.IndY)
            {
                info.Secondary = info.Primary.Neighbors[Directions.Down];
            }
        }

        // Second pass: Primary lies in the same line, at its end. Example: Primary at (2,2) and
        // others at (2,4) and (2,5); all others have larger IndY, so Primary swaps with its Down
        // neighbour into (2,3).
        if (info.Secondary == null)
        {
            // Проверяем вертикаль
            if (cellList.All(cls => cls.IndX == x))
            {
                // меняем все над низом
                if (cellList.All(cls => cls.IndY > info.Primary.IndY))
                {
                    info.Secondary = info.Primary.Neighbors[Directions.Down];
                }
                // меняем все под верхом
                else if (cellList.All(cls => cls.IndY < info.Primary.IndY))
                {
                    info.Secondary = info.Primary.Neighbors[Directions.Up];
                }
            }
            // Проверяем горизонталь
            else if (cellList.All(cls => cls.IndY == y))
            {
                // меняем все правее лева
                if (cellList.All(cls => cls.IndX > info.Primary.IndX))
                {
                    info.Secondary = info.Primary.Neighbors[Directions.Right];
                }
                // меняем все левее права
                else if (cellList.All(cls => cls.IndX < info.Primary.IndX))
                {
                    info.Secondary = info.Primary.Neighbors[Directions.Left];
                }
            }
        }
    }

    /// <summary>
    /// Starts the swap tween. All bookkeeping waits for the DOTween OnKill callback, so it runs
    /// once the tween has ended and the elements are in their new cells.
    /// </summary>
    private void MakeCombination(MatchCell PrimaryCell, MatchCell Secondary, bool special)
    {
        Level.SwapElements(PrimaryCell, Secondary).OnKill(() =>
        {
            if (special)
            {
                // For special swaps, the two cells are registered as a combination explicitly. A
                // pair of specials need not form an ordinary line that the field would match by
                // itself.
                Level.RegisterCombination(new CombinationInfo(new List<MatchCell>()
                {
                    PrimaryCell,
                    Secondary
                }, false));
            }

            // Marks the field for re-evaluation and runs the same move hooks (virus unfreeze,
            // addon PlayerMove) that follow a player's own move.
            Level.IsFieldDirty = true;
            Level.UnstopAllVirusFamily();
            Level.Addons.PlayerMove();
            // A life is taken only on the first move of a level (LevelMoves still 0), only if
            // lives remain, and only when UndyendTime does not exceed GlobalIngameTime. This test
            // must come before the increment below, or it would never see zero.
            if (SingletonBehaviour<GameGlobals>.Instance.LevelMoves == 0 &&
                SingletonBehaviour<GameGlobals>.Instance.LifeCount > 0 &&
                SingletonBehaviour<GameGlobals>.Instance.UndyendTime <=
                SingletonBehaviour<GameGlobals>.Instance.GlobalIngameTime)
            {
                SingletonBehaviour<GameGlobals>.Instance.LifeCount -= 1;
            }

            SingletonBehaviour<GameGlobals>.Instance.LevelMoves += 1;

            // Fires the monsters' OnMove rules with no cell and index -1, marking a move that is
            // not tied to a particular combination.
            Level.Addons.Monsters.ActivateRulez(null, -1, MonsterRule.RuleType.OnMove, MatchLevel.CombinationTypes.Any);
        });
    }

    /// <summary>
    /// Rebuilds the target lists from the current monsters and picks the strategy. With exactly one
    /// monster the priority is Bos, Destination, Panda, Puncake, then Monsters. With zero monsters
    /// or more than one, the strategy is always Monsters.
    /// </summary>
    private void SelectStrategi()
    {
        _levelDestinationElements.Clear();
        _levelDestinationCells.Clear();

        var monsters = Level.Addons.Monsters.Active;

        foreach (var mnst in monsters)
        {
            foreach (var damageElement in mnst.DamageElements)
            {
                // Damage keys with no matching prototype in the element pool are skipped. Each
                // monster's keys are appended, so the same prototype can appear more than once.
                var element = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == damageElement.Key);
                if (element == null)
                    continue;
                _levelDestinationElements.Add(element);
            }
        }

        if (monsters.Count == 1)
        {
            var mnst = monsters[0];
            // All() is true on an empty list, so a lone boss with no matched damage elements also
            // gets the Bos strategy.
            if (mnst.Range == Monster.MonsterRangeType.Boss &&
                _levelDestinationElements.All(elm => elm.NeedDestination == false))
            {
                StrategiType = BotStrategiType.Bos;
                return;
            }

            if (_levelDestinationElements.Any(elm => elm.NeedDestination))
                StrategiType = BotStrategiType.Destination;
            else if (_levelDestinationElements.Any(elm => elm is MatchElementCleaned))
            {
                StrategiType = BotStrategiType.Panda;
                // отдельно осознать где какие растококом нам окружать
                foreach (var element in _levelDestinationElements)
                {
                    if (element is MatchElementCleaned)
                    {
                        // Only cells whose stack contains an UnbreakGhost or LockedVirus layer are
                        // kept as Panda targets; null cells and a null result are ignored.
                        var cells = (element as MatchElementCleaned).GetAllCells();
                        if (cells != null)
                            foreach (var cell in cells)
                            {
                                if (cell == null)
                                    continue;

                                var freeze =
                                    cell.Elements.Any(
                                        elm => elm.Layer == FieldLayersType.UnbreakGhost || elm.Layer == FieldLayersType.LockedVirus);

                                if (!freeze)
                                    continue;

                                _levelDestinationCells.Add(cell);
                            }
                    }
                }
            }
            else if (_levelDestinationElements.Any(elm => elm.Family == "puncake"))
            {
                StrategiType = BotStrategiType.Puncake;
            }
            else
            {
                // A single monster whose elements need no destination, are not cleaned elements
                // and are not of family "puncake".
                StrategiType = BotStrategiType.Monsters;
            }
        }
        else
            StrategiType = BotStrategiType.Monsters;
    }

    /// <summary>
    /// Writes the cell's BotWeight from the helper scores below. Null, disabled and empty cells
    /// return early, so their BotWeight keeps whatever value it had before.
    /// </summary>
    private void EvaluationCell(MatchCell cell)
    {
        if (cell == null || !cell.IsEnabled || cell.Elements.Count == 0)
            return;

        float t1, t2, t3;
        // t1, t2 and t3 multiply the object, closed and virus terms. The virus term already
        // includes t3 inside GetVirusValue, so it is scaled by t3 twice.
        GetTimeValue(cell, out t1, out t2, out t3);
        float cv = GetClosedValue(cell);
        float dv = GetDistanceValue(cell);
        float uv, bv;
        GetUpDownValue(cell, out uv, out bv);
        float underFish, fishStatupTime;
        // fishStatupTime scales the whole sum, so a value of 1 leaves the weight unchanged and
        // UnderDstSpawn can raise or lower every term at once.
        GetUnderFishValue(cell, out underFish, out fishStatupTime);
        float vf = GetVirusValue(cell, t3);
        float of = GetObjectValue(cell);
        // Example: LevelHeight 9 gives 4.5, so rows IndY 0 to 4 take the Top value and lower rows the
        // Bottom value.
        if (cell.IndY <= Level.LevelHeight * 0.5f)
        {
            cell.BotWeight = ((of * t1) + (cv * t2) + dv + uv + underFish + (vf * t3)) * fishStatupTime;
        }
        else
        {
            cell.BotWeight = ((of * t1) + (cv * t2) + dv + bv + underFish + (vf * t3)) * fishStatupTime;
        }
    }

    /// <summary>
    /// Selects the time table for the current phase (0 to 3 maps to TimeTable1 to TimeTable4). Each
    /// factor defaults to 1: t1 uses entry 0 for target cells, t2 uses entry 1 for cells holding a
    /// virus, and t3 uses entry 2 for cells with a blocker.
    /// </summary>
    private void GetTimeValue(MatchCell cell, out float t1, out float t2, out float t3)
    {
        var current = GetCurrentTime();
        var table = Settings.TimeTable1;
        switch (current)
        {
            case 1:
                table = Settings.TimeTable2;
                break;
            case 2:
                table = Settings.TimeTable3;
                break;
            case 3:
                table = Settings.TimeTable4;
                break;
        }
        t1 = 1f;
        if (_levelDestinationElements != null)
        {
            // A cell counts as a target when one of its elements has the InternalId of a damage
            // element, or when it is in the Panda cell list.
            if (cell.Elements.Any(elm => _levelDestinationElements.Any(de => de.InternalId == elm.InternalId)) ||
                _levelDestinationCells.Contains(cell))
            {
                t1 = table[0];
            }
        }
        t2 = 1f;
        if (cell.Elements.Any(elm => elm.Virus))
            t2 = table[1];
        t3 = 1f;
        if (cell.Elements.Any(elm => elm.BlockerLevel > 0))
            t3 = table[2];
    }

    /// <summary>
    /// Counts the non-null cross neighbours. An empty neighbour adds one to empty. For a non-empty
    /// neighbour, one is added to virus or blocker when the evaluated cell itself holds such an
    /// element, and one is added to dsts for each of the evaluated cell's elements that matches a
    /// damage element.
    /// </summary>
    public float GetClosedValue(MatchCell cell)
    {
        float blocker = 0f;
        float dsts = 0f;
        float virus = 0f;
        float empty = 0f;
        foreach (var neighbor in cell.NeighborsCross)
        {
            if (neighbor == null)
                continue;
            if (neighbor.IsEmpty)
                empty++;
            else
            {
                if (cell.Elements.Any(elm => elm.Virus))
                    virus++;
                if (cell.Elements.Any(elm => elm.BlockerLevel > 0))
                    blocker++;
                cell.Elements.ForEach(elm =>
                {
                    if (_levelDestinationElements.Any(de => de.InternalId == elm.InternalId)) dsts++;
                });
            }
        }
        // Example: 2 empty neighbours with ClosedEmpty 0.5, 2 others with ClosedBlocker 1 on a
        // blocker cell, and ClosedK 2 give (2 + 1) * 2 = 6.
        blocker *= Settings.ClosedBlocker;
        dsts *= Settings.ClosedDst;
        virus *= Settings.ClosedVirus;
        empty *= Settings.ClosedEmpty;

        return (blocker + dsts + virus + empty) * Settings.ClosedK;
    }

    /// <summary>
    /// Scores only cells holding an element with BlockerLevel of 1 or more; all other cells get 0.
    /// </summary>
    public float GetDistanceValue(MatchCell cell)
    {
        if (cell.Elements.All(elm => elm.BlockerLevel < 1))
            return 0f;

        // When this list is empty, the loop never runs and float.MaxValue is returned.
        var destinatino = GetLevelDestinationCells();
        var value = float.MaxValue;
        foreach (var dstCell in destinatino)
        {
            var diffX = Mathf.Abs(dstCell.IndX - cell.IndX);
            var diffY = Mathf.Abs(dstCell.IndY - cell.IndY);
            // Example: DistanceMax 10, DistanceDec 1 and a target 2 columns and 3 rows away give
            // (8 + 7) * 0.5 = 7.5. The lowest score is kept, which belongs to the target with the
            // largest averaged offset.
            var scoresX = Settings.DistanceMax - diffX * Settings.DistanceDec;
            var scoresY = Settings.DistanceMax - diffY * Settings.DistanceDec;

            var scores = (scoresX + scoresY) * 0.5f;

            if (value > scores)
                value = scores;
        }

        return value;
    }

    /// <summary>
    /// Returns the Top and Bottom entries for the strategy: index 0 for Destination, 1 for Panda
    /// and Puncake, and 2 otherwise. EvaluationCell uses top for the upper half of the field and
    /// bottom for the lower half.
    /// </summary>
    public void GetUpDownValue(MatchCell cell, out float top, out float bottom)
    {
        top = Settings.Top[2];
        bottom = Settings.Bottom[2];
        if (StrategiType == BotStrategiType.Destination)
        {
            top = Settings.Top[0];
            bottom = Settings.Bottom[0];
        }
        else if (StrategiType == BotStrategiType.Panda || StrategiType == BotStrategiType.Puncake)
        {
            top = Settings.Top[1];
            bottom = Settings.Bottom[1];
        }
    }

    /// <summary>
    /// U is an additive bonus and S a multiplier, defaulting to 0 and 1; they change only under the
    /// Destination strategy.
    /// </summary>
    public void GetUnderFishValue(MatchCell cell, out float U, out float S)
    {
        S = 1f;
        U = 0f;
        if (StrategiType == BotStrategiType.Destination)
        {
            if (_fishCount > 0)
            {
                // Cells that already hold a destination element get no U bonus.
                if (cell.Elements.All(elm => elm.NeedDestination == false))
                {
                    var hasDestination = false;
                    var cellUp = cell;
                    PortalIn portal = null;
                    // The walk counts the cell itself and each cell above it up to and including
                    // the first destination element found below row 0. Example: a destination
                    // three cells up gives U = UnderDst / 4.
                    while (cellUp != null)
                    {
                        U++;
                        if (cellUp.Elements.Any(elm => elm.NeedDestination) && cellUp.IndY > 0)
                        {
                            hasDestination = true;
                            break;
                        }
                        // portal is overwritten on every step, so after the walk it holds only the
                        // result for the last cell visited.
                        portal = Manager.Portals.GetIn(cellUp);
                        cellUp = cellUp.Neighbors[Directions.Up];
                    }
                    U = hasDestination ? Settings.UnderDst / U : 0;

                    // With no destination in the column, the search continues above the portal's
                    // cell, up to row 0.
                    if (!hasDestination && portal != null)
                    {
                        cellUp = portal.Cell.Neighbors[Directions.Up];
                        var founded = false;
                        while (cellUp != null)
                        {
                            if (cellUp.Elements.Any(elm => elm.NeedDestination))
                            {
                                founded = true;
                                break;
                            }
                            if (cellUp.IndY == 0)
                            {
                                break;
                            }
                            cellUp = cellUp.Neighbors[Directions.Up];
                        }

                        // A destination found through the portal is scored by the full height
                        // counted upward from the cell, not by its distance through the portal.
                        if (founded)
                        {
                            U = 0f;
                            cellUp = cell;
                            while (cellUp != null)
                            {
                                U++;
                                cellUp = cellUp.Neighbors[Directions.Up];
                            }
                            if (U > 0)
                                U = Settings.UnderDst / U;
                        }
                    }
                }
            }
            else
            {
                // S counts steps up from the cell to the first spawn point. Only whether one was
                // found is used: S becomes UnderDstSpawn if so, otherwise 1.
                var spawn = false;
                var cellUp = cell.Neighbors[Directions.Up];
                while (cellUp != null)
                {
                    S++;
                    if (cellUp.SpawnPoint)
                    {
                        spawn = true;
                        break;
                    }
                    cellUp = cellUp.Neighbors[Directions.Up];
                }
                if (spawn)
                    S = Settings.UnderDstSpawn;
                else
                    S = 1f;
            }
        }
    }

    /// <summary>
    /// Scores only target cells without a virus: the closer the target is to each virus, the more
    /// it gains. Viruses higher on the field (lower IndY) give larger vF, so they shrink the bonus.
    /// </summary>
    public float GetVirusValue(MatchCell cell, float t3)
    {
        if (cell.Elements.Any(elm => elm.Virus) || IsLevelDestinationCells(cell) == false)
            return 0f;

        var cellsWithVirus = Level.SelectCells(cls => cls.Elements.Any(elm => elm.Virus));
        float score = 0f;
        // Example: MaxVerticalFactors 10, HorizontalIncriment 1, VerticalDecriment 1,
        // MinHorizontalFactors 0 and width 8 give max 18. A virus at (3,2) seen from column 5
        // gives 8 + 2 = 10, adding 8 * t3.
        float max = Settings.MaxVerticalFactors + Settings.HorizontalIncriment * Level.LevelWidth;
        foreach (var virusCell in cellsWithVirus)
        {
            float vF = Settings.MaxVerticalFactors - virusCell.IndY * Settings.VerticalDecriment;
            float hvF = Settings.MinHorizontalFactors + virusCell.IndX * Settings.HorizontalIncriment;
            float chvF = Settings.MinHorizontalFactors + cell.IndX * Settings.HorizontalIncriment;
            var result = vF + Mathf.Abs(hvF - chvF);
            score += (max - result) * t3 ;
        }
        return score;
    }

    /// <summary>
    /// Null, disabled and blocked cells are never targets. Under Destination, a cell is a target
    /// only if it holds a destination element; otherwise it must hold an element matching a damage
    /// element. The Panda cell list is not consulted here.
    /// </summary>
    public bool IsLevelDestinationCells(MatchCell cell)
    {
        if (cell == null || cell.IsEnabled == false || cell.IsBlocked == true)
            return false;
        if (StrategiType == BotStrategiType.Destination)
        {
            if (cell.Elements.Any(elm => elm.NeedDestination))
                return true;

            return false;
        }
        else if (cell.Elements.Any(elm => _levelDestinationElements.Any(de => de.InternalId == elm.InternalId)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Under Destination, the targets are the cells below each destination element, not the
    /// elements' own cells. Otherwise they are the damage-element cells plus the Panda cells.
    /// Duplicates are not removed.
    /// </summary>
    public List<MatchCell> GetLevelDestinationCells()
    {
        List<MatchCell> destinations = null;
        if (StrategiType == BotStrategiType.Destination)
        {
            var cells = Level.SelectCells(cls => cls.Elements.Any(elm => elm.NeedDestination)).ToList();
            destinations = GetAllDownCells(cells);
        }
        else
        {
            destinations =
                Level.SelectCells(
                    cls => cls.Elements.Any(elm => _levelDestinationElements.Any(de => de.InternalId == elm.InternalId)))
                    .ToList();

            if (_levelDestinationCells.Count > 0)
                destinations.AddRange(_levelDestinationCells);

        }
        return destinations;
    }

    /// <summary>
    /// Collects every cell straight below the given one, excluding the cell itself, down to the
    /// field edge.
    /// </summary>
    private List<MatchCell> GetDstDownCells(MatchCell cell)
    {
        var result = new List<MatchCell>();
        MatchCell cellDown = cell.Neighbors[Directions.Down];
        while (cellDown != null)
        {
            result.Add(cellDown);
            cellDown = cellDown.Neighbors[Directions.Down];
        }
        return result;
    }

    private List<MatchCell> GetAllDownCells(List<MatchCell> cells)
    {
        var result = new List<MatchCell>();
        foreach (var cell in cells)
        {
            result.AddRange(GetDstDownCells(cell));
        }
        return result;
    }

    /// <summary>
    /// Asks the level for the possible combinations at every enabled cell. Each one with two or
    /// more cells becomes a CombinationInfo with that cell as Primary, so the same cells can appear
    /// once per primary.
    /// </summary>
    private List<CombinationInfo> FindAllPosibleCombination()
    {
        List<CombinationInfo> combos = new List<CombinationInfo>();

        Level.ForEachCells(checkedCell =>
        {
            if (checkedCell == null || !checkedCell.IsEnabled)
                return;
            var combinations = Level.CombinationsIsPosible(checkedCell);
            if (combinations == null || combinations.Count == 0)
                return;
            foreach (var combination in combinations)
            {
                if (combination == null || combination.Count < 2)
                    continue;
                CombinationInfo combo = new CombinationInfo(combination, false);
                combo.Primary = checkedCell;
                combos.Add(combo);
            }
        });
        return combos;
    }

    /// <summary>
    /// Adds a flat Settings bonus for each kind of content present. Each check counts once per
    /// cell, however many elements match, and "ice" and "frost" share the Ice value.
    /// </summary>
    public float GetObjectValue(MatchCell cell)
    {
        float weight = 0;

        if (cell.Elements.Any(elm => elm.Layer == FieldLayersType.Gameplay))
            weight += Settings.Element;
        if (cell.Elements.Any(elm => elm.InternalId == _needDestinationElement))
            weight += Settings.DistanceDec;
        if (cell.Elements.Any(elm => elm.BlockerLevel > 0))
            weight += Settings.ElementBlock;

        // Icecream and trash_mushroom bonuses depend on BlockerLevel; levels outside 1 to 4 and 1
        // to 3 add nothing for that family.
        if (cell.Elements.Any(elm => elm.Family == "icecream" && elm.BlockerLevel == 1))
            weight += Settings.IceCreame1;
        if (cell.Elements.Any(elm => elm.Family == "icecream" && elm.BlockerLevel == 2))
            weight += Settings.IceCreame2;
        if (cell.Elements.Any(elm => elm.Family == "icecream" && elm.BlockerLevel == 3))
            weight += Settings.IceCreame3;
        if (cell.Elements.Any(elm => elm.Family == "icecream" && elm.BlockerLevel == 4))
            weight += Settings.IceCreame4;

        if (cell.Elements.Any(elm => elm.Family == "trash_mushroom" && elm.BlockerLevel == 1))
            weight += Settings.Trash1;
        if (cell.Elements.Any(elm => elm.Family == "trash_mushroom" && elm.BlockerLevel == 2))
            weight += Settings.Trash2;
        if (cell.Elements.Any(elm => elm.Family == "trash_mushroom" && elm.BlockerLevel == 3))
            weight += Settings.Trash3;

        if (cell.Elements.Any(elm => elm.Family == "zomby"))
            weight += Settings.Zombi;

        if (cell.Elements.Any(elm => elm.Family == "ice"))
            weight += Settings.Ice;

        if (cell.Elements.Any(elm => elm.Family == "frost"))
            weight += Settings.Ice;

        if (cell.Elements.Any(elm => elm.Virus))
            weight += Settings.Virus;

        return weight;
    }

    /// <summary>
    /// Maps LevelMoves to a phase from 0 to 3. Example: MovesCount 30, Endgame 5 and Middlegame 5
    /// give a startup of 10 and a quart of 10, so moves 0 to 10 are phase 0, 11 to 20 phase 1, 21
    /// to 25 phase 2, and later moves phase 3.
    /// </summary>
    private int GetCurrentTime()
    {
        var res = 0;

        var currentMove = SingletonBehaviour<GameGlobals>.Instance.LevelMoves;
        if (currentMove > GetStatupTime())
        {
            res = 1;
        }
        if (currentMove > GetStatupTime() + GetQuartTime())
        {
            res = 2;
        }
        if (currentMove > GetStatupTime() + GetQuartTime() + Settings.Middlegame)
        {
            res = 3;
        }

        return res;
    }

    /// <summary>
    /// Half of the moves left after the endgame and middlegame, rounded with Mathf.Round.
    /// </summary>
    public float GetStatupTime()
    {
        float moves = Level.MovesCount;
        return Mathf.Round((moves - Settings.Endgame - Settings.Middlegame) * 0.5f);
    }

    /// <summary>
    /// The remainder, so startup, quart, middlegame and endgame together equal MovesCount.
    /// </summary>
    public float GetQuartTime()
    {
        float moves = Level.MovesCount;
        var startDur = GetStatupTime();
        return moves - startDur - Settings.Endgame - Settings.Middlegame;
    }

    /// <summary>
    /// Adds TimeTable entry 3 for the current phase to every cell of a combination of five or more
    /// cells whose horizontal or vertical count reaches five while the two counts differ. Example:
    /// CountX 5 and CountY 1 qualify.
    /// </summary>
    public void AnalizePineaple(CombinationInfo info)
    {
        if (info.Primary == null || info.Secondary == null) return;
        var current = GetCurrentTime();
        var table = Settings.TimeTable1;
        switch (current)
        {
            case 1:
                table = Settings.TimeTable2;
                break;
            case 2:
                table = Settings.TimeTable3;
                break;
            case 3:
                table = Settings.TimeTable4;
                break;
        }

        var hCount = MatchLevel.CountX(info);
        var vCount = MatchLevel.CountY(info);
        float val = 0f;
        if (info.Count >= 5)
            if (hCount >= 5 || vCount >= 5)
                if (hCount != vCount)
                    val = table[3];

        info.Cells.ForEach(cls => cls.BotWeight += val);
    }

    /// <summary>
    /// For each cell of a scored combination, adds the weight its special would destroy, chain
    /// reactions included, to that cell's BotWeight.
    /// </summary>
    public void AnalizeSpecials(CombinationInfo info)
    {
        if (info.Primary == null || info.Secondary == null) return;

        foreach (var cell in info.Cells)
        {
            // The visited set is reset per starting cell, so two members of one combination can
            // each expand the same downstream special.
            checketCells.Clear();
            cell.BotWeight += AnalizeSpecialsCell(cell, info);
        }
    }

    /// <summary>
    /// Returns the summed BotWeight that the cell's special would clear, following any specials it
    /// reaches. Non-special, blocked and already visited cells give 0.
    /// </summary>
    private float AnalizeSpecialsCell(MatchCell cell, CombinationInfo info)
    {
        if (cell == null || !cell.IsEnabled || cell.IsBlocked == true)
            return 0f;

        // The cell is marked before recursing, so loops between specials end. A cell's BotWeight
        // is still added by each line that reaches it; only its expansion is limited.
        if (checketCells.Contains(cell))
            return 0f;

        checketCells.Add(cell);

        var sEffect = GetSpecial(cell);
        if (sEffect == null)
            return 0f;

        float ret = 0f;

        // мультиколор не меняет значения
        var realCell = cell;
        // A line or area special is evaluated from the swap partner's position, where it lands
        // after the swap. Multicolor does this partner lookup itself.
        if (sEffect.DestroyEffect != SelfDestroyEffects.Multicolor)
        {
            if (realCell == info.Primary)
            {
                realCell = info.Secondary;
            }
            else if (realCell == info.Secondary)
            {
                realCell = info.Primary;
            }
        }

        switch (sEffect.DestroyEffect)
        {
            case SelfDestroyEffects.HorizontalLine:
                ret = HorizontalLine(realCell, info);
                break;
            case SelfDestroyEffects.VerticalLine:
                ret = VerticalLine(realCell, info);
                break;
            case SelfDestroyEffects.Multicolor:
                ret = Multicolor(realCell, info);
                break;
            case SelfDestroyEffects.Around:
                ret = Around(realCell, info);
                break;
            case SelfDestroyEffects.CrisCros:
                ret = CrisCros(realCell, info);
                break;
            case SelfDestroyEffects.CrisCros3:
                ret = CrisCros3(realCell, info);
                break;
            case SelfDestroyEffects.Around5:
                ret = Around5(realCell, info);
                break;
        }

        return ret;
    }
    #region specials

    /// <summary>
    /// Sums every enabled cell in the row on both sides, not the centre, walking past disabled
    /// cells to the field edge, and adds the chain value of each.
    /// </summary>
    private float HorizontalLine(MatchCell cell, CombinationInfo info)
    {
        var leftCell = cell.Neighbors[Directions.Left];
        var rightCell = cell.Neighbors[Directions.Right];
        float ret = 0f;

        while (leftCell != null)
        {
            if (leftCell.IsEnabled)
            {
                // фиксируем
                ret += leftCell.BotWeight;
                // проверяем на цепную реакцию
                ret += AnalizeSpecialsCell(leftCell, info);
            }
            leftCell = leftCell.Neighbors[Directions.Left];
        }

        while (rightCell != null)
        {
            if (rightCell.IsEnabled)
            {
                // фиксируем
                ret += rightCell.BotWeight;
                // проверяем на цепную реакцию
                ret += AnalizeSpecialsCell(rightCell, info);
            }
            rightCell = rightCell.Neighbors[Directions.Right];
        }

        return ret;
    }

    /// <summary>
    /// The same as HorizontalLine, along the column.
    /// </summary>
    private float VerticalLine(MatchCell cell, CombinationInfo info)
    {
        var upCell = cell.Neighbors[Directions.Up];
        var downCell = cell.Neighbors[Directions.Down];
        float ret = 0f;

        while (upCell != null)
        {
            if (upCell.IsEnabled)
            {
                // фиксируем
                ret += upCell.BotWeight;
                // проверяем на цепную реакцию
                ret += AnalizeSpecialsCell(upCell, info);
            }
            upCell = upCell.Neighbors[Directions.Up];
        }

        while (downCell != null)
        {
            if (downCell.IsEnabled)
            {
                // фиксируем
                ret += downCell.BotWeight;
                // проверяем на цепную реакцию
                ret += AnalizeSpecialsCell(downCell, info);
            }
            downCell = downCell.Neighbors[Directions.Down];
        }

        return ret;
    }

    /// <summary>
    /// Covers the full column and then the full row through the cell, excluding the centre. Up and
    /// down steps alternate until both walks end, and the same is done for left and right.
    /// </summary>
    private float CrisCros(MatchCell cell, CombinationInfo info)
    {
        float ret = 0f;

        MatchCell upCell = cell.Neighbors[Directions.Up];
        var upDir = Directions.Up;
        MatchCell downCell = cell.Neighbors[Directions.Down];
        var downDir = Directions.Down;

        MatchCell leftCell = cell.Neighbors[Directions.Left];
        var leftDir = Directions.Left;
        MatchCell rightCell = cell.Neighbors[Directions.Right];
        var rightDir = Directions.Right;

        while (upCell != null || downCell != null)
        {
            if (upCell != null)
            {
                if (upCell.IsEnabled)
                {
                    // фиксируем
                    ret += upCell.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(upCell, info);
                }
                upCell = upCell.Neighbors[upDir];
            }

            if (downCell != null)
            {
                if (downCell.IsEnabled)
                {
                    // фиксируем
                    ret += downCell.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(downCell, info);
                }
                downCell = downCell.Neighbors[downDir];
            }
        }

        while (leftCell != null || rightCell != null)
        {
            if (leftCell != null)
            {
                if (leftCell.IsEnabled)
                {
                    // фиксируем
                    ret += leftCell.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(leftCell, info);
                }
                leftCell = leftCell.Neighbors[leftDir];
            }
            if (rightCell != null)
            {
                if (rightCell.IsEnabled)
                {
                    // фиксируем
                    ret += rightCell.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(rightCell, info);
                }
                rightCell = rightCell.Neighbors[rightDir];
            }
        }

        return ret;
    }

    /// <summary>
    /// Covers a band three cells wide along the row and along the column. The horizontal walkers
    /// start on the cell itself and also add the cells above and below each step. The vertical
    /// walkers start one cell out and add the cells to the left and right.
    /// </summary>
    private float CrisCros3(MatchCell cell, CombinationInfo info)
    {
        MatchCell leftUp = null;
        MatchCell rightDown = null;
        MatchCell upLeft = null;
        MatchCell downRight = null;
        int leftDir, rightDir, upDir, downDir;
        float ret = 0f;

        leftUp = cell;
        leftDir = Directions.Left;
        rightDown = cell;
        rightDir = Directions.Right;
        upLeft = cell.Neighbors[Directions.Up];
        upDir = Directions.Up;
        downRight = cell.Neighbors[Directions.Down];
        downDir = Directions.Down;

        while (leftUp != null || rightDown != null)
        {
            if (leftUp != null)
            {
                if (leftUp.IsEnabled)
                {
                    // фиксируем
                    ret += leftUp.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(leftUp, info);
                }

                var leftCell1 = leftUp.Neighbors[Directions.Up];
                if (leftCell1 != null && leftCell1.IsEnabled)
                {
                    // фиксируем
                    ret += leftCell1.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(leftCell1, info);
                }

                var leftCell2 = leftUp.Neighbors[Directions.Down];
                if (leftCell2 != null && leftCell2.IsEnabled)
                {
                    // фиксируем
                    ret += leftCell2.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(leftCell2, info);
                }

                leftUp = leftUp.Neighbors[leftDir];
            }
            if (rightDown != null)
            {
                if (rightDown.IsEnabled)
                {
                    // фиксируем
                    ret += rightDown.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(rightDown, info);
                }

                var rightCell1 = rightDown.Neighbors[Directions.Up];
                if (rightCell1 != null && rightCell1.IsEnabled)
                {
                    // фиксируем
                    ret += rightCell1.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(rightCell1, info);
                }

                var rightCell2 = rightDown.Neighbors[Directions.Down];
                if (rightCell2 != null && rightCell2.IsEnabled)
                {
                    // фиксируем
                    ret += rightCell2.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(rightCell2, info);
                }

                rightDown = rightDown.Neighbors[rightDir];
            }
        }

        while (upLeft != null || downRight != null)
        {
            if (upLeft != null)
            {
                if (upLeft.IsEnabled)
                {
                    // фиксируем
                    ret += upLeft.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(upLeft, info);
                }

                var leftCell1 = upLeft.Neighbors[Directions.Left];
                if (leftCell1 != null && leftCell1.IsEnabled)
                {
                    // фиксируем
                    ret += leftCell1.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(leftCell1, info);
                }

                var leftCell2 = upLeft.Neighbors[Directions.Right];
                if (leftCell2 != null && leftCell2.IsEnabled)
                {
                    // фиксируем
                    ret += leftCell2.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(leftCell2, info);
                }

                upLeft = upLeft.Neighbors[upDir];
            }
            if (downRight != null)
            {
                if (downRight.IsEnabled)
                {
                    // фиксируем
                    ret += downRight.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(downRight, info);
                }

                var rightCell1 = downRight.Neighbors[Directions.Left];
                if (rightCell1 != null && rightCell1.IsEnabled)
                {
                    // фиксируем
                    ret += rightCell1.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(rightCell1, info);
                }

                var rightCell2 = downRight.Neighbors[Directions.Right];
                if (rightCell2 != null && rightCell2.IsEnabled)
                {
                    // фиксируем
                    ret += rightCell2.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(rightCell2, info);
                }

                downRight = downRight.Neighbors[downDir];
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns 0 unless the cell is Primary or Secondary, since its partner supplies the colour. A
    /// Multicolor reached only through a chain therefore adds nothing.
    /// </summary>
    private float Multicolor(MatchCell cell, CombinationInfo info)
    {
        if (cell == null || !cell.IsEnabled || cell.IsBlocked == true)
            return 0f;
        MatchCell realCell = null;
        if (cell == info.Primary)
        {
            realCell = info.Secondary;
        }
        else if (cell == info.Secondary)
        {
            realCell = info.Primary;
        }

        if (realCell == null || !realCell.IsEnabled || realCell.IsBlocked == true || realCell.Elements.Count < 1)
            return 0f;

        // The partner is marked as visited so it is not expanded as a special later in this
        // analysis.
        checketCells.Add(realCell);

        var elm = realCell.Elements.FirstOrDefault(e => e.Layer == FieldLayersType.Gameplay);
        if (elm == null)
            return 0f;

        // Targets every enabled cell other than this one holding the partner's element id or one
        // listed in its ClassicRelation, skipping cells with unbreakable or virus elements.
        var cells = Level.SelectCells(cls => cls.Elements.Any(e => e.InternalId == elm.InternalId || elm.ClassicRelation.Contains(e.InternalId))).Where(cls => cls != cell && cls.IsEnabled &&
                                                                                                                                                                    cls.Elements.All(e =>e.Unbreak == false && e.Virus == false)).ToList();

        float ret = 0f;

        // Target weights go into the combination's Weight, which DoMove adds once per combination.
        // Only chain values are returned and added to the cell.
        cells.ForEach(cls =>
        {
            // фиксируем
            info.Weight += cls.BotWeight;
            // проверяем на цепную реакцию
            ret += AnalizeSpecialsCell(cls, info);
        });

        return ret;
    }

    /// <summary>
    /// Sums every enabled cell in the Neighbors collection, excluding the cell itself, plus their
    /// chain values.
    /// </summary>
    private float Around(MatchCell cell, CombinationInfo info)
    {
        float ret = 0f;
        foreach (var neightbor in cell.Neighbors)
        {
            if (neightbor != null && neightbor.IsEnabled)
            {
                // фиксируем
                ret += neightbor.BotWeight;
                // проверяем на цепную реакцию
                ret += AnalizeSpecialsCell(neightbor, info);
            }
        }
        return ret;
    }

    /// <summary>
    /// Covers the 5 by 5 square centred on the cell, including the centre. Example: a cell at (4,4)
    /// covers columns and rows 2 to 6. Positions where CellAt returns null are skipped.
    /// </summary>
    private float Around5(MatchCell cell, CombinationInfo info)
    {
        var x = cell.IndX - 2;
        var y = cell.IndY - 2;
        float ret = 0f;
        for (int j = y; j < y + 5; j++)
        {
            for (int i = x; i < x + 5; i++)
            {
                var curcell = Level.CellAt(i, j);
                if (curcell != null && curcell.IsEnabled)
                {// фиксируем
                    ret += curcell.BotWeight;
                    // проверяем на цепную реакцию
                    ret += AnalizeSpecialsCell(curcell, info);
                }
            }
        }
        return ret;
    }

    #endregion

    /// <summary>
    /// Returns the cell's gameplay element only when it has a destroy effect other than None or
    /// Simple and no element in the cell has a blocker or virus. Otherwise it returns null.
    /// </summary>
    private MatchElement GetSpecial(MatchCell cell)
    {
        if (cell == null || !cell.IsEnabled || cell.IsBlocked == true)
            return null;

        var elm = cell.Elements.FirstOrDefault(e => e.Layer == FieldLayersType.Gameplay);
        if (elm == null || elm.DestroyEffect == SelfDestroyEffects.None || elm.DestroyEffect == SelfDestroyEffects.Simple)
            return null;

        if (cell.Elements.Any(e => e.BlockerLevel > 0 || e.Virus == true))
            return null;

        return elm;
    }
    #endregion

    public override void LevelFinish()
    {
    }

    public void Update()
    {
        // Toggles bot mode on key release, so holding B flips it only once.
        if (Input.GetKeyUp(KeyCode.B))
        {
            SingletonBehaviour<GameGlobals>.Instance.BotStatistic.Mode =
                !SingletonBehaviour<GameGlobals>.Instance.BotStatistic.Mode;
        }
    }

    public override void OnGUI()
    {
    }
    #region debug

    /// <summary>
    /// Draws a cell's BotWeight on screen. The y coordinate is flipped because WorldToScreenPoint
    /// counts from the bottom of the screen and GUI rectangles from the top.
    /// </summary>
    void ShowCellBotWeitgh(MatchCell cell)
    {
        var pos = Camera.main.WorldToScreenPoint(cell.transform.position);
        GUI.Button(new Rect(pos.x - 32, Screen.height - (pos.y + 32), 60, 60), cell.BotWeight.ToString("0.00"));
    }
    #endregion
}

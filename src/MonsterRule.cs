/*
 * Holds one monster rule's serialized settings and carries out its feedback, which places elements
 * on the match-3 board or picks existing ones. Begind resets the per-activation state: ActivateId,
 * ActivateCell, the picked cells and, for DestroyElement, a freshly rolled ElementsCount. Continue
 * then starts the monster's "spit" animation. When that animation's "dospit" event fires, it calls
 * DoFeedback once per element, gathers each FallbackInfo and hands the list to Skills.MonsterAtak.
 * DoFeedback chooses a target cell according to Feedback and starts Monster.PoolElement on it;
 * when no cell is found, it returns the monster to idle and yields null.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenrevik;
using DG.Tweening;
using Match3;
using Spine;

/// <summary>
/// Serializable so Unity can store the public fields below; Monster and the other properties are
/// not serialized by Unity and must be assigned at runtime.
/// </summary>
[System.Serializable]
public class MonsterRule
{
    /// <summary>
    /// Owning monster; every feedback branch queries cells, pools elements and plays animations
    /// through it, so it must be set before Continue runs.
    /// </summary>
    public Monster Monster { get; set; }

    public enum RuleType
    {
        Damage,
        DestinationPosition,
        OnCombination,
        OnGetSpecials,
        OnMove,
        OnTime,
	    AnyDamage,
        DestructElementsCount,
        DestroyDestination,
	    OnActive
    }

    /// <summary>
    /// Selects the branch taken in DoFeedback; BreakCombination and DestroyElement pass element id
    /// -1 to PoolElement, while the others pass the id being generated.
    /// </summary>
    public enum FeedbackType
    {
        AnyPoint,           // Spawn на любом свободном поле.
        Specified,           // Spawn в определенной точке.
        SamePosition,        // Заспавнить объект в том же поле.

        Nearby,             // Заспавнить объект рядом с полем удара.
        NearbyUp,           // Заспавнить объект сверху от места удара.
        NearbyDown,         // Заспавнить объект снизу от места удара.
        NearbyLeft,         // Заспавнить объект слева от места удара.
        NearbyRight,        // Заспавнить объект справа от места удара.
        BreakCombination,   // Сломать комбинацию.
        DestroyElement,     // Разбить определенные элементы
        SpecifiedHorizontal,// Spawn на определенных позициях по горизонтали
        SpecifiedVertical   // Spawn на определенных позициях по вертикали
    }

    [SerializeField]public RuleType ActionType;
    [SerializeField] public FeedbackType Feedback;
    [SerializeField]public Match3.MatchLevel.CombinationTypes CombinationType;
    [SerializeField] public int ActionElementId;

    

    //generate elements
    [SerializeField]public List<IntPairS> GenerateElements = new List<IntPairS>();
    [SerializeField]public int MonsterDamage;
    [SerializeField] public List<int> Moves = new List<int>();
    [SerializeField] public List<int> Times = new List<int>();
    [SerializeField] public List<IntPairS> DestructElements = new List<IntPairS>();
    /// <summary>
    /// Ids that DestroyElement may target, one drawn at random per pick; when the list is empty,
    /// any cell accepted by Monster.GetRandomValidateCell is a target.
    /// </summary>
    [SerializeField] public List<int> DestroyElements;
    /// <summary>
    /// Bounds given to RandomHelper.Int by Begind to roll ElementsCount when Feedback is
    /// DestroyElement.
    /// </summary>
    [SerializeField] public int DestroyElementsMin;
    [SerializeField] public int DestroyElementsMax = 1;
    /// <summary>
    /// Number of DoFeedback calls per spit for BreakCombination and DestroyElement. Begind
    /// overwrites it for DestroyElement, so the stored value only lasts for BreakCombination.
    /// </summary>
    [SerializeField] public int ElementsCount = 1;
    [SerializeField] public int DestinationHeight;

    /// <summary>
    /// Cells for Specified, columns (X only) for SpecifiedHorizontal and rows (Y only) for
    /// SpecifiedVertical; an empty list makes those branches return null early, before the idle
    /// reset at the end of DoFeedback.
    /// </summary>
    [SerializeField] public List<Point> Locations = new List<Point>();
    /// <summary>
    /// When true the Monster helpers choose among Locations; when false RuleLocationStep walks them
    /// in order.
    /// </summary>
    [SerializeField] public bool RandomLocations;
    [SerializeField] public int NumberOfRepetitions = 100;
    [SerializeField]public int Chance = 100;
    /// <summary>
    /// Index of the next entry of Locations in sequential mode; Begind does not reset it, so the
    /// rotation carries over between activations.
    /// </summary>
    private int RuleLocationStep { get; set; }

    /// <summary>
    /// Begind sets it to -1; Continue passes it as the id for BreakCombination and DestroyElement.
    /// </summary>
    public int ActivateId { get; set; }

    /// <summary>
    /// Cell that SamePosition and the Nearby feedbacks build on; Begind nulls it, so it has to be
    /// assigned after Begind for those feedbacks.
    /// </summary>
    public MatchCell ActivateCell { get; set; }

    /// <summary>
    /// Cells already chosen in the current activation, so AnyPoint and BreakCombination do not
    /// reuse them.
    /// </summary>
    readonly private List<MatchCell> _pickedCells = new List<MatchCell>();

    /// <summary>
    /// Must run before each activation's Continue, since it clears the state that DoFeedback
    /// accumulates.
    /// </summary>
    public void Begind()
    {
        ActivateId = -1;
        ActivateCell = null;
        _pickedCells.Clear();
        // Re-rolls the count on every activation; for example, with min 2 and max 4, each
        // activation destroys a number of elements drawn by RandomHelper.Int(2, 4).
        if(Feedback==FeedbackType.DestroyElement)
        ElementsCount = RandomHelper.Int(DestroyElementsMin, DestroyElementsMax);
    }


    /// <summary>
    /// Puts the monster into its feedback state at once, but the board changes happen only later,
    /// inside the animation event handler.
    /// </summary>
    public void Continue()
    {
        Monster.InFeedback = Monster.FEDBACK_WAIT_TIME;
        // The handler is attached to the track entry returned by SetAnimation, so it only hears
        // events from this one playback of "spit".
        Monster.Animation.state.SetAnimation(0, "spit", false).Event += (state, index, @event) =>
        {
        // Only the "dospit" event triggers the feedback; other events of the animation are
        // ignored.
        if(@event.Data.Name=="dospit")
        {
            var generated = new List<FallbackInfo>();
            // These two feedbacks repeat ElementsCount times and keep _pickedCells from Begind, so
            // successive BreakCombination picks avoid cells taken earlier.
            if (Feedback == FeedbackType.BreakCombination || Feedback == FeedbackType.DestroyElement)
            {
                for (var i = 0; i < ElementsCount; i++)
                {
                    var res = DoFeedback(ActivateId);
                    if (res != null)
                        generated.Add(res);
                }
                // Called even when every attempt failed and the list is empty.
                SingletonBehaviour<GameGlobals>.Instance.Skills.MonsterAtak(generated);
            }
            else
            {

                if (GenerateElements.Count > 0)
                {
                    // One pair is drawn per spit: Key is the element id and Value is how many to
                    // place, e.g. (5, 3) places element 5 three times.
                    var generateItem = RandomHelper.Any(GenerateElements);
                    // Clearing here lets AnyPoint spread only this batch across distinct cells.
                    _pickedCells.Clear();
                    for (var i = 0; i < generateItem.Value; i++)
                    {
                        var res = DoFeedback(generateItem.Key);
                        if (res != null)
                            generated.Add(res);
                    }
                    SingletonBehaviour<GameGlobals>.Instance.Skills.MonsterAtak(generated);
                }
                else
                {
                    // With nothing to generate, the monster leaves feedback immediately without
                    // calling MonsterAtak.
                    Monster.InFeedback = 0;
                    Monster.RestoreIdle();
                }
            }
        }
        };
    }

    /// <summary>
    /// Returns one placement, or null when no suitable cell exists. Each failing branch falls
    /// through to the reset at the end, so a single miss puts the monster back to idle even while
    /// the caller's loop continues.
    /// </summary>
    private FallbackInfo DoFeedback(int generateId)
    {
        MatchCell cell = null;
        int x = -1, y = -1;

        switch (Feedback)
        {
            case FeedbackType.AnyPoint:

                // Up to 15 random draws; a draw is kept only if it is unpicked, not Atacked and
                // not IsEmpty.
                for (int i = 15; i > 0; i--)
                {
                    cell = Monster.GetRandomValidateCellWithOutId(generateId);
                    if (cell != null && !_pickedCells.Contains(cell) && !cell.Atacked && !cell.IsEmpty)
                    {
                        _pickedCells.Add(cell);
                        break;
                    }
                    // Cleared so that, after 15 rejected draws, the check below sees null rather
                    // than the last rejected cell.
                    cell = null;
                }
                if (cell != null)
                {
                    var tweener = Monster.PoolElement(cell, generateId);
                    return new FallbackInfo() { Cell = cell, ElementId = generateId, Tweener = tweener , Monster = Monster};
                }
                break;

            case FeedbackType.Specified:
                if (Locations.Count == 0)
                    return null;
                if (RandomLocations)
                    cell = Monster.GetRandomValidCell(Locations);
                else
                {
                    // Sequential walk: with 3 locations the step goes 0, 1, 2 and wraps to 0; if
                    // the cell at that spot fails validation, this call yields nothing but the
                    // step still advances.
                    x = Locations[RuleLocationStep].X;
                    y = Locations[RuleLocationStep].Y;
                    RuleLocationStep++;
                    if (RuleLocationStep == Locations.Count) RuleLocationStep = 0;
                    cell = Monster.GetValidatedCell(x, y);
                }

                if (cell != null )
                {
                    var tweener = Monster.PoolElement(cell, generateId);
                    return new FallbackInfo() { Cell = cell, ElementId = generateId, Tweener = tweener, Monster = Monster };
                }
                break;

            case FeedbackType.SpecifiedHorizontal:
                x = -1;
                if (Locations.Count == 0)
                        return null;

                if (RandomLocations)
                    cell = Monster.GetRandomValidCellOnHAxis(Locations);
                else
                {
                    // Tries each column at most once per call, stopping at the first valid cell or
                    // when the step wraps back to where it started. For example, with 3 columns
                    // starting at step 1, it tries 1, 2 and 0.
                    var lastStep = RuleLocationStep;
                    do
                    {
                        x = Locations[RuleLocationStep].X;
                        // Only one random row is tried per column, so a column with few valid
                        // cells can be skipped even if it has one.
                        cell = Monster.GetValidatedCell(x,RandomHelper.Int(0, SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.LevelHeight - 1));
                        RuleLocationStep++;
                        if (RuleLocationStep == Locations.Count) RuleLocationStep = 0;
                    }
                    while (cell == null && RuleLocationStep != lastStep);
                }

                if (cell != null )
                {
                    var tweener = Monster.PoolElement(cell, generateId);
                        return new FallbackInfo()
                        {
                            Cell = cell,
                            ElementId = generateId,
                            Tweener = tweener,
                            Monster = Monster
                        };
                }
                break;

            case FeedbackType.SpecifiedVertical:
                y = -1;
                if (Locations.Count == 0)
                    return null;
                if (RandomLocations)
                    cell = Monster.GetRandomValidCellOnVAxis(Locations);
                else
                {
                    // Same rotation as the horizontal case, with Y fixed and a random column drawn
                    // from RandomHelper.Int(0, LevelWidth - 1).
                    var lastStep = RuleLocationStep;
                    do
                    {
                        y = Locations[RuleLocationStep].Y;
                        cell = Monster.GetValidatedCell(
                            RandomHelper.Int(0, SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.LevelWidth - 1), y);
                        RuleLocationStep++;
                        if (RuleLocationStep == Locations.Count) RuleLocationStep = 0;
                    }
                    while (cell == null && RuleLocationStep != lastStep);
                }

                if (cell != null)
                {
                    var tweener = Monster.PoolElement(cell, generateId);
                    return new FallbackInfo() { Cell = cell, ElementId = generateId, Tweener = tweener, Monster = Monster };
                }
                break;

            case FeedbackType.SamePosition:
                    
                // Reuses the activating cell itself only when Monster.ValidateCell accepts it.
                if (Monster.ValidateCell(ActivateCell))
                {
                    var tweener = Monster.PoolElement(ActivateCell, generateId);
                    return new FallbackInfo() { Cell = ActivateCell, ElementId = generateId, Tweener = tweener, Monster = Monster };
                }
                break;

            case FeedbackType.Nearby:
                cell = Monster.GetRandomValidateNeighbour(ActivateCell);
                if (cell != null)
                {
                    var tweener = Monster.PoolElement(cell, generateId);
                    return new FallbackInfo() { Cell = cell, ElementId = generateId, Tweener = tweener, Monster = Monster };
                }
                break;

            case FeedbackType.NearbyUp:
                // Prefers the upper neighbour and falls back to any valid neighbour; ActivateCell
                // is dereferenced here, so it must not be null. The three branches below follow
                // the same pattern.
                cell = !Monster.ValidateCell(ActivateCell.Neighbors[Directions.Up])
                    ? Monster.GetRandomValidateNeighbour(ActivateCell)
                    : ActivateCell.Neighbors[Directions.Up];
                if (cell != null)
                {
                    var tweener = Monster.PoolElement(cell, generateId);
                    return new FallbackInfo() { Cell = cell, ElementId = generateId, Tweener = tweener, Monster = Monster };
                }
                break;

            case FeedbackType.NearbyDown:
                cell = !Monster.ValidateCell(ActivateCell.Neighbors[Directions.Down])
                    ? Monster.GetRandomValidateNeighbour(ActivateCell)
                    : ActivateCell.Neighbors[Directions.Down];
                if (cell != null)
                {
                    var tweener = Monster.PoolElement(cell, generateId);
                    return new FallbackInfo() { Cell = cell, ElementId = generateId, Tweener = tweener, Monster = Monster };
                }
                break;

            case FeedbackType.NearbyLeft:
                cell = !Monster.ValidateCell(ActivateCell.Neighbors[Directions.Left])
                    ? Monster.GetRandomValidateNeighbour(ActivateCell)
                    : ActivateCell.Neighbors[Directions.Left];
                if (cell != null)
                {
                    var tweener = Monster.PoolElement(cell, generateId);
                    return new FallbackInfo() { Cell = cell, ElementId = generateId, Tweener = tweener, Monster = Monster };
                }
                break;

            case FeedbackType.NearbyRight:
                cell = !Monster.ValidateCell(ActivateCell.Neighbors[Directions.Right])
                    ? Monster.GetRandomValidateNeighbour(ActivateCell)
                    : ActivateCell.Neighbors[Directions.Right];
                if (cell != null)
                {
                    var tweener = Monster.PoolElement(cell, generateId);
                    return new FallbackInfo() { Cell = cell, ElementId = generateId, Tweener = tweener, Monster = Monster };
                }
                break;

            case FeedbackType.DestroyElement:
                MatchCell destroyCell = null;
                if (DestroyElements.Count == 0)
                    destroyCell = Monster.GetRandomValidateCell();
                else
                {
                    var destroyId = RandomHelper.Any(DestroyElements);
                    destroyCell = Monster.GetRandomValidateCellWithId(destroyId);
                }
                if (destroyCell != null)
                {
                    // Id -1 marks this placement as targeting an existing element rather than
                    // spawning one.
                    var tweener = Monster.PoolElement(destroyCell,-1);
                    return new FallbackInfo() { Cell = destroyCell, ElementId = -1, Tweener = tweener, Monster = Monster };
                }
                break;

            case FeedbackType.BreakCombination:
                // Scans the whole board for a possible combination of at least 3 cells. A
                // candidate is rejected if any of its cells was taken earlier or fails
                // Monster.ValidateCell. The accepted cells go into _pickedCells, so with
                // ElementsCount above 1 each call breaks a different combination.
                var allCells = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.SelectCells(null);
                List<MatchCell> breakCell = null;
                foreach (var cross in allCells)
                {
                    breakCell = SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.CombinationIsPosible(cross);
                    if (breakCell == null || breakCell.Count < 3) continue;
                    var rejected = false;
                    foreach (var n in breakCell)
                    {
                        if (_pickedCells.Contains(n) || !Monster.ValidateCell(n))
                            rejected = true;
                    }
                    if (rejected)
                    {
                        breakCell = null;
                    }
                        
                    if (breakCell != null)
                    {
                        _pickedCells.AddRange(breakCell);
                        break;
                    }
                }
                if (breakCell != null)
                {
                    // One random cell from the accepted combination is hit, which is enough to
                    // leave that combination unable to complete.
                    cell = RandomHelper.Any(breakCell);
                    if (cell != null)
                    {
                        var tweener = Monster.PoolElement(cell, -1);
                        return new FallbackInfo() { Cell = cell, ElementId = -1, Tweener = tweener, Monster = Monster };
                    }
                }
                
                break;
        }
        // Reached only when no cell was found: clears the monster's feedback timer and the static
        // Monsters.DoFidback flag, then returns it to idle.
        Monster.InFeedback = 0;
        Monsters.DoFidback = false;
        Monster.RestoreIdle();
        return null;
    }
    /// <summary>
    /// Result of one placement, passed on to Skills.MonsterAtak: the target cell, the element id
    /// (-1 for BreakCombination and DestroyElement), the tweener returned by PoolElement and the
    /// acting monster.
    /// </summary>
    public class FallbackInfo
    {
        public MatchCell Cell;
        public int ElementId;
        public Tweener Tweener;
        public Monster Monster;
    }
}

/*
 * Holds the data and state of one match-3 level as a Unity component. It keeps
 * inspector-serialized settings for time, moves, score thresholds, element limits and generation
 * groups, plus runtime collections, counters and flags. Static lookup tables of direction
 * constants and small offsets sit beside these fields for quad and helper searches.
 * CombinationIsPosible is the one method here: it rejects unusable cells, then tries
 * CheckHelperQuad, then CheckHelperStandart for four direction values, then a
 * multicolor-plus-neighbours group, and returns the first candidate that
 * Addons.CombinationIsPossible accepts. The static collections and flags are shared by every
 * MatchLevel instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Zenrevik;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Match3
{
      [Serializable]
      public partial class MatchLevel : MonoBehaviour
      {
            public bool _check_CellIsUnique = false;
            public bool _set_probability_element;

            #region Const

            /// <summary>
            /// As a const, this 0.05 value is compiled into every place that reads it, so callers
            /// must be rebuilt for a change to take effect.
            /// </summary>
            private const float CellExplodePause = 0.05f;

            #endregion

            #region Quad Detection Helper

            /// <summary>
            /// Four rows, each listing five direction constants. Rows 0 and 1 start with Up, rows 2
            /// and 3 with Down, and each row pairs one diagonal with the opposite start direction.
            /// </summary>
            public static readonly int[][] _helpQuadMatrix =
            {
            new [] { Directions.Up, Directions.Left, Directions.Right, Directions.DownRight, Directions.Down},
            new [] { Directions.Up, Directions.Right, Directions.Left, Directions.DownLeft, Directions.Down},
            new [] { Directions.Down, Directions.Right, Directions.Left, Directions.UpLeft, Directions.Up},
            new [] { Directions.Down, Directions.Left, Directions.Right, Directions.UpRight, Directions.Up }
            };

            /// <summary>
            /// Four rows of four offsets, each value being 0, 2 or -2. The signs of the two
            /// non-zero values run through all four combinations: (+,+), (-,+), (-,-), (+,-).
            /// </summary>
            public static readonly int[][] _helpQuadMatrixAdd =
            {
            new [] { 2, 0,   0, 2 },
            new [] { -2, 0,  0, 2 },
            new [] { -2, 0,  0, -2 },
            new [] { 2, 0,   0, -2 }
            };

            #endregion

            #region Hack Protect Species

            /// <summary>
            /// Plain public ints, so Unity serializes them with the level and shows them in the
            /// inspector; each starts at zero.
            /// </summary>
            public int total_Health_Monsters = 0;
            public int Delta_K = 0;
            public int Count_M = 0;
            public int Count_Match3 = 0;
            public int Count_Pineaple = 0;

            [SerializeField] public bool SetBalanceAdjustment = false;
            /// <summary>
            /// Private and without SerializeField, so Unity does not save it; it is null until
            /// other code assigns it.
            /// </summary>
            private ContextSetGeneratedCell SetGeneratedCell;
            [SerializeField] public List<ProbabilityIdElements> ProbabilityElementsLevel = new List<ProbabilityIdElements>();
            [SerializeField] public List<HoldGeneratedIdElements> HoldGeneratedElements = new List<HoldGeneratedIdElements>();

            public int Hold_M_ = 0;
            public int Hold_Match3 = 0,
            Hold_Pineaple = 0;
            public int CurrentCompare_Pineaple = 0;
            public int CurrentCompare_M = 0;
            public int CurrentCompare_Match3 = 0;
            /// <summary>
            /// Static, so one value, starting at 1, is shared by all levels rather than held per
            /// instance.
            /// </summary>
            public static int DestinationWaitMoveCount = 1;

            /// <summary>
            /// Readonly only fixes the reference: the queue and the dictionaries below are created
            /// once per level and their contents are changed in place, never replaced.
            /// </summary>
            public readonly Queue<Int32> LazyGaneratedElements = new Queue<Int32>();
            public readonly Dictionary<MatchCell, Int32> LazyGaneratedCells = new Dictionary<MatchCell, Int32>();
            public readonly Dictionary<MatchCell, Int32> SpawnPoints = new Dictionary<MatchCell, Int32>();
            #endregion

            [SerializeField]
            public MatchCell RootCell;
            [SerializeField]
            public Int32 LevelWidth, LevelHeight;
            [HideInInspector]
            public readonly List<Int32> StopVirusPopulate = new List<Int32>();
            [HideInInspector]
            public readonly Dictionary<Int32, Int32> DestroyedBricksTypes = new Dictionary<Int32, Int32>();
            [HideInInspector] public readonly Dictionary<int, int> ElementsOnScene = new Dictionary<int, int>(); 

            [SerializeField]
            private Int32 _timeLimit = 0;
            [SerializeField]
            private Int32 _timeSilver = 0;
            [SerializeField]
            private Int32 _timeGold = 0;
            [SerializeField]
            private Int32 _timeBonusCount = 0;
            [SerializeField]
            private Int32 _timeBonusChance = 0;
            [SerializeField]
            private Int32 _movesCount = 0;
            [SerializeField]
            private Int32 _movesSilver = 0;
            [SerializeField]
            private Int32 _movesGold = 0;
            [SerializeField]
            private Int32 _movesBonusCount = 0;
            [SerializeField]
            private Int32 _movesBonusChance = 0;
            [SerializeField]
            private Int32 _scoreBronze = 0;
            [SerializeField]
            private Int32 _scoreSilver = 0;
            [SerializeField]
            private Int32 _scoreGold = 0;
            [SerializeField]
            private Int32 _scoreGift = 0;
            /// <summary>
            /// Defaults to 5 when the level asset does not store another value.
            /// </summary>
            [SerializeField]
            private Int32 _hardness = 5;
            [SerializeField]
            private Boolean _generateOnClosedCells = false;
            [SerializeField]
            public List<IntPair> ElementsSimultaneouslyLimit = new List<IntPair>();
            [SerializeField]
            public List<IntPair> ElementsOnLevelLimit = new List<IntPair>();
            [SerializeField]
            public List<IntPair> TimeConditions = new List<IntPair>();
            [SerializeField]
            public List<IntListIntPair> TurnConditions = new List<IntListIntPair>();
            [SerializeField]
            public List<GenerateGroup> GenerateGroups = new List<GenerateGroup>();
            [SerializeField]
            public List<Int32> UsingBoosters = new List<Int32>();
            [SerializeField]
            public GameObject LevelTutorial = null;
            [SerializeField]
            public List<String> BlockedSkills = new List<String>();

            [SerializeField]
            public GameObject Background = null;
            /// <summary>
            /// Created with the component and never replaced; CombinationIsPosible asks it to
            /// approve every candidate group before returning it.
            /// </summary>
            public readonly AddonManager Addons = new AddonManager();

            [SerializeField]
            public List<MatchCell> CellsArray;

            private Boolean _autoDestoryMode = false;
            private Boolean _canObtainGift;
            private readonly List<Int32> _autoDestoryModeElementIds = new List<Int32>();
            private FieldLayersType _showLayer = FieldLayersType.Gameplay;
            private Boolean _visible = true;
            private Boolean _isFieldDirty = false;

            public readonly LuseInformer LuseInform = new LuseInformer();
            
            public readonly List<MatchElement> FallBricks = new List<MatchElement>();
            public readonly List<MatchElement> DestroyBricks = new List<MatchElement>();

            /// <summary>
            /// NonSerialized makes Unity skip these fields, so they start from their defaults on
            /// every load rather than from saved data.
            /// </summary>
            [NonSerialized]
            private Int32 _destroyBrickCount = 0;
            [NonSerialized]
            private Single _tick;

            [NonSerialized]
            private Boolean _autoPlay;
            [NonSerialized]
            private Single _autoPlayCounter;
            [NonSerialized]
            private Boolean _levelCompleteExecute = false;
            [NonSerialized]
            private Single _levelFinishTime = 0f;
            [NonSerialized]
            private Boolean _statSended = false;
            [NonSerialized]
            private Boolean _AnalyticsEventSended = false;
            private Boolean boughtMove;
            private Boolean WinFinish;
            private Boolean WinSaved;

            /// <summary>
            /// Subscribers receive these only through the event; the argument order is fixed by the
            /// delegate type, so raising code and handlers must agree on it.
            /// </summary>
            public event Action<TargetGroup, Vector3, Int32, Int32, Boolean> OnTargetGroupElementCollected;
            public event Action<Vector3, Int32, Int32, Boolean> OnTargetElementCollected;

            private Single _fieldEffectTimer = 0f;
            [HideInInspector]
            private readonly Queue<CombinationInfo> _combinationsQueue = new Queue<CombinationInfo>();
            private readonly Queue<FieldEffectInfo> _fieldEffects = new Queue<FieldEffectInfo>();

            [HideInInspector]
            private Single CombinationHelpTime
            {
                  get;
                  set;
            }

            [HideInInspector]
            private Int32 CombinationHelpIndex
            {
                  get;
                  set;
            }

            [HideInInspector]
            private Boolean FindSpecials
            {
                  get;
                  set;
            }

            #region List Helpers

            /// <summary>
            /// Returns a list of cells that can form a combination with the given cell, or null if
            /// none is found. The order of checks matters, because the first accepted candidate
            /// wins: quad first, then straight lines, then multicolor.
            /// </summary>
            public List<MatchCell> CombinationIsPosible(MatchCell cell)
            {
                  // A null, disabled, empty or ghost cell cannot take part, so it fails before any
                  // element is looked at.
                  if (cell != null && cell.IsEnabled && !cell.IsEmptyOrGhost)
                  {
                        // One blocking, immovable or unbreakable element on the cell is enough to
                        // rule out the whole cell.
                        if (cell.Elements.Any(elm => elm.BlockCombination || elm.BlockMove || elm.Unbreak)) return null;
                  }
                  else return null;

                  // Only the Gameplay-layer element is compared against neighbours; a cell with
                  // elements on other layers but none on Gameplay yields null.
                  var el = cell.Element(FieldLayersType.Gameplay);
                  if (el == null) return null;

                  // A quad candidate is tried first and, if Addons accepts it, beats any line
                  // combination.
                  var result = CheckHelperQuad(cell);
                  if (result != null && Addons.CombinationIsPossible(result))
                  {
                        return result;
                  }

                  // Steps i through 0, 2, 4 and 6, so only four of the direction values are cast
                  // and tried.
                  for (var i = 0; i < 8; i += 2)
                  {
                        result = CheckHelperStandart(cell, el, (Directions.DirectionTypes) i);
                        // Fewer than two matching cells plus this cell cannot make three, so that
                        // direction is skipped.
                        if (result == null || result.Count < 2)
                              continue;

                        // The starting cell is appended to the helper's list, so an accepted
                        // result holds at least three cells.
                        result.Add(cell);
                        if (Addons.CombinationIsPossible(result))
                              return result;
                  }

                  // Only a multicolor element with an empty ClassicRelation qualifies for the
                  // neighbour fallback.
                  if (cell.Elements.Any(elm => elm.DestroyEffect == SelfDestroyEffects.Multicolor && elm.ClassicRelation.Count == 0))
                  {
                        result = new List<MatchCell> { cell };
                        // Keeps each cross neighbour that exists, is enabled and selectable, holds
                        // at least one element, and has none that blocks combination.
                        result.AddRange(cell.NeighborsCross.Where(neighbor => neighbor != null && neighbor.IsEnabled && neighbor.Selectable && !neighbor.Elements.Any(elm => elm.BlockCombination) && neighbor.Elements.Count > 0));
                        // Count above one means at least one neighbour survived the filter; the
                        // cell alone is not a combination.
                        if (result.Count > 1 && Addons.CombinationIsPossible(result))
                              return result;
                  }

                  return null;
            }
            #endregion

            #region Quad Detect

            /// <summary>
            /// Each direction maps to 22 entries in two blocks of 11: three direction constants
            /// followed by eight offsets of 0, ±1 or ±2.
            /// </summary>
            private static readonly Dictionary<Directions.DirectionTypes, Int32[]> _quadCheckMatrix = new Dictionary<Directions.DirectionTypes, Int32[]>
            {
            { Directions.DirectionTypes.Up, new[] {
            Directions.Up, Directions.UpLeft, Directions.Left, -2, 0, 0, -2,
            1, 0, 2, 0,
            Directions.Up, Directions.UpRight, Directions.Right, 0, -2, 2, 0,
            -1, 0, -2, 0
            }},
            { Directions.DirectionTypes.Down, new [] {
            Directions.Down, Directions.DownLeft, Directions.Left, -2,0, 0,2,
            1, 0,  2, 0,
            Directions.Down, Directions.DownRight, Directions.Right, 0, 2, 2, 0,
            -1, 0, -2, 0
    }},
            { Directions.DirectionTypes.Left, new[] {
            Directions.Left, Directions.UpLeft, Directions.Up, -2, 0, 0, -2,
            0, 1, 0, 2,
            Directions.Left, Directions.DownLeft, Directions.Down, -2,
            0, 0, 2,
            0, -1, 0, -2
    }},
            { Directions.DirectionTypes.Right, new[] {
            Directions.Up, Directions.UpRight, Directions.Right, 0, -2,2,0,
            0,1,0,2,
            Directions.Right, Directions.DownRight, Directions.Down, 0, 2, 2, 0,
            0,-1, 0, -2
    }}
            };

            /// <summary>
            /// Readonly, so the list instance is fixed for the level's lifetime and only its
            /// contents change.
            /// </summary>
            [HideInInspector]
            private readonly List<MatchCell> HelpCombination = new List<MatchCell>();
            #endregion

            /// <summary>
            /// Static, so this map and the list below are shared by all MatchLevel instances, and
            /// anything left in them is visible to the next user.
            /// </summary>
            private static readonly Dictionary<MatchCell, MatchCell> Beside = new Dictionary<MatchCell, MatchCell>();
            private static readonly List<MatchCell> BesideSrc = new List<MatchCell>();

            /// <summary>
            /// Eight rows of three ints: the first value runs 0 to 3, each appearing twice, and of
            /// the last two values exactly one is ±1 and the other is 0.
            /// </summary>
            private static readonly Int32[][] _findQuadMatrix =
            {
            new [] { 0, -1, 0 },
            new [] { 0, 0,  -1 },
            new [] { 1, 0,  -1 },
            new [] { 1, 1,  0 },
            new [] { 2, 1,  0 },
            new [] { 2, 0,  1 },
            new [] { 3, 0,  1 },
            new [] { 3, -1, 0 }
            };
            /// <summary>
            /// Static flags, shared across all levels for the life of the process rather than reset
            /// with each level.
            /// </summary>
            private static Boolean _magicId;
            private static Boolean _magicTime;
      }
}

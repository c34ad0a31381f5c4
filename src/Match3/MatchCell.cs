/*
 * MatchCell is one board cell that holds a small stack of MatchElements, at most one per layer,
 * and answers layer queries by scanning layer indices 3 down to 0 through MatchLevel.GetLayer,
 * topmost first. It moves falling elements to a receiver cell with DOTween paths and keeps them in
 * the level's FallBricks list until MoveComplete runs. Explode decides how the top element goes:
 * it may refuse, defer, or hand off to one of the level's area effects. Otherwise ExplodeSimple
 * marks the element, waits on a TimeBomb, and then ExplodeSimpleInternal destroys it, rolls a
 * follow-up spawn and notifies Monsters, Skills and Addons. All shared state lives on
 * GameGlobals.Instance.CurrentLevel: the selection marker, FallBricks, DestroyBricks,
 * IsFieldDirty, scoring and element registration.
 */
using Zenrevik;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// Unity component for one grid cell; the serialized fields hold level data set in the editor,
    /// while the auto-properties below only hold runtime state.
    /// </summary>
    [Serializable]
    public class MatchCell : MonoBehaviour
    {
        /// <summary>
        /// Easing shared by every fall path tween in this class: both Move overloads, MoveFirstPass
        /// and MoveSecondPass.
        /// </summary>
        public static readonly Ease FallFunction = Ease.InSine;
        /// <summary>
        /// Seconds per path point in the fall duration BrickFallTime * (points + extra) + inertia;
        /// e.g. a 3-point path whose y changes, with inertia 0, lasts 0.06 * (3 + 2) = 0.3 s.
        /// </summary>
        public static readonly float BrickFallTime = 0.06f;
        /// <summary>
        /// World size of a cell, the step between neighbours; StencilArea draws its quads at it.
        /// </summary>
        public static readonly float CellScale = 0.64f;

        /// <summary>
        /// One-shot subscribers: Explode invokes this and then sets it to null, so a handler must
        /// resubscribe to hear the next explosion.
        /// </summary>
        public event Action<MatchCell> OnExplode;

        /// <summary>
        /// Eight slots indexed by the Directions constants; slots can be null at board edges, which
        /// IsUnique checks for, and NeighborsCross reads only Up, Left, Down and Right.
        /// </summary>
        public readonly MatchCell[] Neighbors = new MatchCell[8];
        /// <summary>
        /// ElementSet keeps at most one element per layer, so the layer lookups below use
        /// FirstOrDefault and treat the first match as the only one.
        /// </summary>
        public readonly List<MatchElement> Elements = new List<MatchElement>();
        [SerializeField] private bool _isEnabled;
        [SerializeField] private bool _isBlocked;
        [SerializeField] private int _indx;
        [SerializeField] private int _indy;
        [SerializeField] public bool DestinationPoint;
        [SerializeField] public bool SpawnPoint;
        [SerializeField] private bool _notFillOnStart;
        [SerializeField] public List<int> DefaultElements = new List<int>();
        [SerializeField] public int GroupId = -1;
        [SerializeField] public List<IntPair> NeighborsConditions = new List<IntPair>();
        [SerializeField] public List<int> PriorityList = new List<int>();
        [SerializeField] public List<int> BlockedList = new List<int>();

        public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; } }

        public bool IsBlocked { get { return _isBlocked; } set { _isBlocked = value; } }

        public int IndX { get { return _indx; } set { _indx = value; } }

        public int IndY { get { return _indy; } set { _indy = value; } }

        public bool NotFillOnStart { get { return _notFillOnStart; } set { _notFillOnStart = value; } }

        /// <summary>
        /// Stamped with Time.realtimeSinceStartup by MoveComplete on the cell the element landed
        /// in.
        /// </summary>
        public float LastChangeTime { get; set; }

        public int Weight { get; set; }

        public bool Atacked { get; set; }
        /// <summary>
        /// When true, Selectable returns false whatever the cell contains.
        /// </summary>
        public bool Freeze { get; set; }

        public float BotWeight { get; set; }

        /// <summary>
        /// World position where newly created elements are placed; it is the cell's own transform
        /// position.
        /// </summary>
        public Vector3 BrickPosition
        {
            get { return transform.position; }
        }

        /// <summary>
        /// Builds a new four-slot array on each read, so hot loops pay an allocation; entries keep
        /// the nulls of Neighbors.
        /// </summary>
        public MatchCell[] NeighborsCross
        {
            get
            {
                return new[]
                {
                    Neighbors[Directions.Up], Neighbors[Directions.Left], Neighbors[Directions.Down],
                    Neighbors[Directions.Right]
                };
            }
        }

        /// <summary>
        /// True for no elements, for all underground elements, or for all ghost elements; a cell
        /// holding one underground and one ghost element satisfies neither All and returns false.
        /// </summary>
        public bool IsEmptyOrGhost
        {
            get
            {
                return Elements.Count == 0 || Elements.All(elm => elm.Layer == FieldLayersType.UnderGround) ||
                       Elements.All(elm => elm.Ghost);
            }
        }

        /// <summary>
        /// Like IsEmptyOrGhost but ghosts count as content, so an all-ghost cell is not empty here.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Elements.Count == 0 || Elements.All(elm => elm.Layer == FieldLayersType.UnderGround);
            }
        }

        /// <summary>
        /// Walks layers from the top down: the first element found that is unbreakable and not
        /// ghost, or not selectable, blocks selection; other non-gameplay layers are passed over,
        /// and reaching the gameplay element allows it. If there is no gameplay element, the result
        /// is false.
        /// </summary>
        public bool Selectable
        {
            get
            {
                if (!IsEnabled || IsBlocked || Freeze)
                    return false;

                for (int lyaer = 3; lyaer >= 0; lyaer--)
                {
                    var elm = Element(MatchLevel.GetLayer(lyaer));
                    if (elm == null) continue;

                    if (elm.Unbreak && !elm.Ghost) return false;
                    if (!elm.Selectable) return false;
                    if (elm.Layer != FieldLayersType.Gameplay) continue;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Yields the gameplay element a shuffle may move, or null when the cell is disabled, holds
        /// a LockedVirus or Special layer element, has no gameplay element, or that element has
        /// NoShufle set.
        /// </summary>
        public MatchElement GetShuffled()
        {
            if (!IsEnabled) return null;

            if (Elements.FirstOrDefault(elm => elm.Layer == FieldLayersType.LockedVirus || elm.Layer == FieldLayersType.Special) != null)
                return null;

            var brick = Element(FieldLayersType.Gameplay);
            if (brick == null) return null;
            return !brick.NoShufle ? brick : null;
        }

        /// <summary>
        /// Top-down first element matching the predicate; with a null predicate it returns the
        /// topmost element, the same as ElementUp.
        /// </summary>
        public MatchElement GetFirst(Func<MatchElement, bool> func)
        {
            for (int lyaer = 3; lyaer >= 0; lyaer--)
            {
                var elm = Element(MatchLevel.GetLayer(lyaer));
                if (elm == null) continue;
                if (func == null) return elm;
                if (func(elm)) return elm;
            }
            return null;
        }

        /// <summary>
        /// Clears AutoDestroy on the gameplay element only when it is not waiting for a
        /// destination; a destination-bound auto-destroy stays armed.
        /// </summary>
        public void ResetAutoExplode()
        {
            var brick = Elements.FirstOrDefault(elm => elm.Layer == FieldLayersType.Gameplay && !elm.NeedDestination && elm.AutoDestroy);
            if (brick == null) return;
            brick.AutoDestroy = false;
        }

        /// <summary>
        /// Shakes the topmost element, but an unbreakable or ghost cover passes the tremor down to
        /// the gameplay element; either candidate is skipped when it is waiting for a destination
        /// with AutoDestroy set.
        /// </summary>
        public void ElementTremor()
        {
            var brickUp = ElementUp;
            if (brickUp == null || (brickUp.NeedDestination && brickUp.AutoDestroy)) return;
            if (brickUp.Unbreak || brickUp.Ghost) brickUp = Element(FieldLayersType.Gameplay);
            if (brickUp == null || (brickUp.NeedDestination && brickUp.AutoDestroy)) return;
            brickUp.Tremor();
        }

        /// <summary>
        /// True when no enabled orthogonal neighbour contains the id; with no enabled neighbours
        /// the All over an empty sequence also gives true.
        /// </summary>
        public bool IsUnique(int elementId)
        {
            return NeighborsCross.Where(matchCell => matchCell != null && matchCell.IsEnabled).
                All(matchCell => !matchCell.Contains(elementId));
        }

        /// <summary>
        /// Compares by reference through the Neighbors links, not by grid index.
        /// </summary>
        public bool IsNeighbor(MatchCell other)
        {
            return NeighborsCross.Any(matchCell => matchCell == other);
        }

        /// <summary>
        /// Grid adjacency by Manhattan distance 1: cells (2,3) and (2,4) give 0 + 1 = 1 and match,
        /// while diagonal (3,4) gives 1 + 1 = 2 and does not.
        /// </summary>
        public bool IsIndexNeighbor(MatchCell other)
        {
            if (other == null) return false;
            return Math.Abs(IndX - other.IndX) + Math.Abs(IndY - other.IndY) == 1;
        }

        /// <summary>
        /// The level owns a single DashedMarker, so marking this cell moves the marker off any
        /// previously marked cell.
        /// </summary>
        public void PlaySelected()
        {
            GameGlobals.Instance.CurrentLevel.DashedMarker.SetActive(true);
            GameGlobals.Instance.CurrentLevel.DashedMarker.GetComponent<SpriteRenderer>().enabled = true;
            GameGlobals.Instance.CurrentLevel.DashedMarker.transform.position = transform.position;
        }

        /// <summary>
        /// Hides the shared marker no matter which cell showed it; Explode calls this first.
        /// </summary>
        public void StopPlaySelected()
        {
            GameGlobals.Instance.CurrentLevel.DashedMarker.GetComponent<SpriteRenderer>().enabled = false;
            GameGlobals.Instance.CurrentLevel.DashedMarker.SetActive(false);
        }

        /// <summary>
        /// Returns the gameplay element's highlight tweener, or null when the cell has no gameplay
        /// element.
        /// </summary>
        public Tweener HightLight()
        {
            var brick = Element(FieldLayersType.Gameplay);
            return brick == null ? null : brick.HightLight();
        }

        public void StopHightLight()
        {
            var brick = Element(FieldLayersType.Gameplay);
            if (brick == null) return;
            brick.StopHightLight();
        }

        /// <summary>
        /// Unity mouse callback; a press on the cell becomes the level's primary selection.
        /// </summary>
        public void OnMouseDown()
        {
            GameGlobals.Instance.CurrentLevel.UserSelectPrimary(this);
        }

        /// <summary>
        /// Desktop only reports hover while the left button is held, which makes this a drag; on
        /// mobile, multi-touch is ignored. Either way the cell becomes the secondary selection.
        /// </summary>
        public void OnMouseOver()
        {
            if (!Application.isMobilePlatform)
            {
                if (!Input.GetMouseButton(0)) return;
            }
            else if (Input.touchCount > 1)
                return;
            GameGlobals.Instance.CurrentLevel.UserSelectSecondary(this);
        }

        public void OnMouseUp()
        {
            GameGlobals.Instance.CurrentLevel.UserReleased(this);
        }

        /// <summary>
        /// Overloads by layer, by layer and id, by id or by predicate each return the first match
        /// or null and leave the list untouched.
        /// </summary>
        public MatchElement Element(FieldLayersType layer = FieldLayersType.Gameplay)
        {
            return Elements.FirstOrDefault(elm => elm.Layer == layer);
        }

        public MatchElement Element(FieldLayersType layer, int elementId)
        {
            return Elements.FirstOrDefault(elm => elm.Layer == layer && elm.InternalId == elementId);
        }

        public MatchElement Element(int elementId)
        {
            return Elements.FirstOrDefault(elm => elm.InternalId == elementId);
        }

        public bool Contains(int elementId)
        {
            return Elements.Count > 0 && Elements.Any(elm => elm.InternalId == elementId);
        }

        public MatchElement Element(Func<MatchElement, bool> func)
        {
            return Elements.FirstOrDefault(func);
        }

        /// <summary>
        /// The element of this cell marked Generated (a kind the generator spawns), or null.
        /// </summary>
        public MatchElement Generated
        {
            get { return Elements.FirstOrDefault(elm => elm.Generated); }
        }

        /// <summary>
        /// Same top-down scan as GetFirst with no filter: the element on the highest occupied
        /// layer.
        /// </summary>
        public MatchElement ElementUp
        {
            get
            {
                for (int layer = 3; layer >= 0; layer--)
                {
                    var elm = Element(MatchLevel.GetLayer(layer));
                    if (elm != null) return elm;
                }
                return null;
            }
        }

        /// <summary>
        /// Detaches without destroying or unregistering; the caller receives the element and takes
        /// over its GameObject.
        /// </summary>
        public MatchElement ElementRemove(FieldLayersType layer)
        {
            var element = Elements.FirstOrDefault(elm => elm.Layer == layer);
            if (element == null) return null;
            element.Cell = null;
            Elements.Remove(element);
            return element;
        }

        /// <summary>
        /// Detaches the first element with this id and discards the reference; its GameObject stays
        /// alive and registered.
        /// </summary>
        public void ElementRemove(int elementId)
        {
            var element = Elements.FirstOrDefault(elm => elm.InternalId == elementId);
            if (element == null) return;
            element.Cell = null;
            Elements.Remove(element);
        }

        /// <summary>
        /// Removes from the list and clears the back-reference; no destroy and no level
        /// unregistration.
        /// </summary>
        public void RemoveElement(MatchElement element)
        {
            Elements.Remove(element);
            element.Cell = null;
        }

        /// <summary>
        /// Detaches every element at once; the GameObjects stay in the scene.
        /// </summary>
        public void ElementsRemove()
        {
            Elements.ForEach(elm => elm.Cell = null);
            Elements.Clear();
        }

        /// <summary>
        /// A null element is logged and ignored. An element already on the same layer is destroyed
        /// and unregistered first, which keeps one element per layer. The sorting order equals the
        /// layer's enum value, so higher-valued layers draw in front.
        /// </summary>
        public void ElementSet(MatchElement element)
        {
            if (element == null)
            {
                Debug.Log("element null");
                return;
            }

            if (Elements.Any(elm => elm.Layer == element.Layer))
            {
                ElementDestroy(element.Layer);
                Debug.Log("element with same layer is enabled");
            }
            Elements.Add(element);
            element.Cell = this;
            element.GetComponent<SpriteRenderer>().sortingOrder = (int)element.Layer;
        }

        /// <summary>
        /// Returns -1 when the layer is empty.
        /// </summary>
        public int GetElementId(FieldLayersType layer)
        {
            var element = Elements.FirstOrDefault(elm => elm.Layer == layer);
            if (element == null) return -1;
            return element.InternalId;
        }

        public Sprite GetDefaultSprite(FieldLayersType layer)
        {
            var element = Elements.FirstOrDefault(elm => elm.Layer == layer);
            if (element == null) return null;
            return element.DefaultSprite;
        }

        /// <summary>
        /// Returns the id of the destroyed element, or -1 when the layer was empty and nothing
        /// happened.
        /// </summary>
        public int ElementDestroy(FieldLayersType layer = FieldLayersType.Gameplay)
        {
            var element = Elements.FirstOrDefault(elm => elm.Layer == layer);
            if (element == null) return -1;
            int internalId = element.InternalId;
            ElementDestroyImmediate(element);
            return internalId;
        }

        public void ElementDestroy(FieldLayersType layer, int brickId)
        {
            var element = Elements.FirstOrDefault(elm => elm.Layer == layer && elm.InternalId == brickId);
            if (element == null) return;
            ElementDestroyImmediate(element);
        }

        public void ElementDestroy(int brickId)
        {
            var element = Elements.FirstOrDefault(elm => elm.InternalId == brickId);
            if (element == null) return;
            ElementDestroyImmediate(element);
        }

        /// <summary>
        /// Order matters: the level unregisters the element and the cell link is cleared before the
        /// GameObject is destroyed immediately, so no later lookup in this cell finds a dead
        /// object. It removes the element from this cell's list, so it must be called on the cell
        /// that holds it.
        /// </summary>
        public void ElementDestroyImmediate(MatchElement element)
        {
            GameGlobals.Instance.CurrentLevel.UnregisterElement(element, false);
            element.Cell = null;
            Elements.Remove(element);
            UnityEngine.Object.DestroyImmediate(element.gameObject);
        }
          

        /// <summary>
        /// Unregisters with the given flag and destroys each element, then clears the list after
        /// the loop, because removing inside the foreach would invalidate the enumerator.
        /// </summary>
        public void ElementsDestroy(bool backLimith = false)
        {
            foreach (MatchElement element in Elements)
            {
                GameGlobals.Instance.CurrentLevel.UnregisterElement(element, backLimith);
                UnityEngine.Object.DestroyImmediate(element.gameObject);
            }
            Elements.Clear();
        }

        /// <summary>
        /// Scans layer indices 2 down to 0 only, so the element at GetLayer(3) is never tested or
        /// destroyed here.
        /// </summary>
        public void ElementsDestroy(Func<MatchElement, bool> func)
        {
            for (int layer = 2; layer >= 0; layer--)
            {
                var element = Element(MatchLevel.GetLayer(layer));
                if (element == null || !func(element)) continue;

                GameGlobals.Instance.CurrentLevel.UnregisterElement(element, false);
                element.Cell = null;
                Elements.Remove(element);
                UnityEngine.Object.DestroyImmediate(element.gameObject);
            }
        }
             
        /// <summary>
        /// Hands every fall-capable non-ghost element to the receiver before tweening. ElementSet
        /// makes receiver the element's Cell, so MoveComplete later stamps the receiver; it also
        /// destroys any element the receiver already had on that layer. The path tween runs with a
        /// Y stretch to 1.2 over half the time that yoyos back, and FallBricks tracks the element
        /// until MoveComplete.
        /// </summary>
        public void Move(Vector3[] path, MatchCell receiver, float inertia)
        {
            // The extra term is 2 if any point's y differs from the first point's y, else 1; a
            // flat sideways path of 4 points takes 0.06 * 5 = 0.3 s plus inertia, while a falling
            // one takes 0.36 s.
            float yFirst = path[0].y;
            int length = 1;
            foreach (var vector3 in path)
            {
                if (!Mathf.Approximately(yFirst, vector3.y))
                {
                    length = 2;
                    break;
                }
            }
            var time = BrickFallTime * (path.Length + length) + inertia;

            for (int layer = 3; layer >= 0; layer--)
            {
                var element = Element(MatchLevel.GetLayer(layer));
                if (element == null) continue;
                if (!element.FallDown || element.Ghost) continue;
                receiver.ElementSet(element);
                element.MoveSequence = DOTween.Sequence();
                element.MoveSequence.Append(element.transform.DOPath(path, time, PathType.Linear, PathMode.Full3D).SetEase(FallFunction))
                    .Insert(0, element.transform.DOScaleY(1.2f, time * .5f).SetLoops(2, LoopType.Yoyo))
                    .OnComplete(() => MoveComplete(element)).Play();
                if (!GameGlobals.Instance.CurrentLevel.FallBricks.Contains(element))
                    GameGlobals.Instance.CurrentLevel.FallBricks.Add(element);
            }
            // Removes every element that moved from this cell once all the tweens are started.
            Elements.RemoveAll(elm => elm.FallDown && !elm.Ghost);
        }


        /// <summary>
        /// Same handoff and timing as Move but with a bare path tween: no stretch, no FallBricks
        /// entry and no completion callback. It returns the tweener of the topmost moved element so
        /// the caller can chain on it, or null if nothing moved.
        /// </summary>
        public Tweener MoveFirstPass(Vector3[] pathIn, MatchCell receiver, float inertia)
        {
            float yFirst = pathIn[0].y;
            int length = 1;
            foreach (var vector3 in pathIn)
            {
                if (!Mathf.Approximately(yFirst, vector3.y))
                {
                    length = 2;
                    break;
                }
            }
            var time = BrickFallTime * (pathIn.Length + length) + inertia;

            Tweener tw = null;
            for (int layer = 3; layer >= 0; layer--)
            {
                var element = Element(MatchLevel.GetLayer(layer));
                if (element == null) continue;
                if (!element.FallDown || element.Ghost) continue;
                receiver.ElementSet(element);


                var inPath = element.transform.DOPath(pathIn, time, PathType.Linear, PathMode.Full3D).
                    SetEase(FallFunction).Play();
                if (tw == null) tw = inPath;
               
            }
            Elements.RemoveAll(elm => elm.FallDown && !elm.Ghost);
            return tw;
        }

        /// <summary>
        /// Animates the fall-capable non-ghost elements still in this cell along pathOut; it does
        /// not call ElementSet, so the elements keep their current Cell.
        /// </summary>
        public void MoveSecondPass(Vector3[] pathOut, MatchCell receiver, float inertia)
        {
            float yFirst = pathOut[0].y;
            int length = 1;
            foreach (var vector3 in pathOut)
            {
                if (!Mathf.Approximately(yFirst, vector3.y))
                {
                    length = 2;
                    break;
                }
            }
            var time = BrickFallTime * ( pathOut.Length + length) + inertia;

            for (int layer = 3; layer >= 0; layer--)
            {
                var element = Element(MatchLevel.GetLayer(layer));
                if (element == null) continue;
                if (!element.FallDown || element.Ghost) continue;

                // MoveComplete is attached to OnKill rather than OnComplete, so it also runs when
                // the tween is killed before finishing.
                element.transform.DOPath(pathOut, time, PathType.Linear, PathMode.Full3D).
                    SetEase(FallFunction).OnKill(() => MoveComplete(element)).Play();
            }
        }

        /// <summary>
        /// Snaps fall-capable non-ghost elements to a point with no tween and no change of
        /// ownership.
        /// </summary>
        public void MoveTo(Vector3 point)
        {
            for (int layer = 3; layer >= 0; layer--)
            {
                var element = Element(MatchLevel.GetLayer(layer));
                if (element == null) continue;
                if (!element.FallDown || element.Ghost) continue;

                element.transform.position = point;
            }
        }

         

        /// <summary>
        /// Drops a single given element into receiver from above: it starts at the first path point
        /// raised by offset and takes longer the higher it starts. For a 4-point path with offset
        /// 1.28 the time is 0.06 * 5 + 0.256 = 0.556 s.
        /// </summary>
        public static void Move(Vector3[] path, MatchCell receiver, MatchElement element, float offset)
        {
            var time = BrickFallTime * (path.Length + 1) + offset * 0.2f;

            receiver.ElementSet(element);
            var first = path.First();
            element.transform.position = first + new Vector3(0f,offset,0f);
            element.MoveSequence = DOTween.Sequence();
            element.MoveSequence.Append(element.transform.DOPath(path, time, PathType.Linear, PathMode.Full3D).SetEase(FallFunction))
                .Insert(0, element.transform.DOScaleY(1.2f, time * .5f).SetLoops(2, LoopType.Yoyo))
                .OnComplete(() => MoveComplete(element)).Play();
            if (!GameGlobals.Instance.CurrentLevel.FallBricks.Contains(element))
                GameGlobals.Instance.CurrentLevel.FallBricks.Add(element);
        }

        /// <summary>
        /// Finishes a fall: the element leaves FallBricks and its current Cell, set by the earlier
        /// ElementSet, is timestamped. The scale left by the stretch tween is reset before the
        /// destination check. The three bounce targets are all computed from the position at call
        /// time, so the element dips 0.02, rises to 0.03 above, then returns, in 0.15 s total.
        /// </summary>
        public static void MoveComplete(MatchElement element)
        {
            GameGlobals.Instance.CurrentLevel.FallBricks.Remove(element);
            element.Cell.LastChangeTime = Time.realtimeSinceStartup;
            element.transform.localScale = Vector3.one;
            element.CheckAndDestroyDestination();

            SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundElementFall, false, 1f);

            var seq = DOTween.Sequence();
            seq.Append(element.transform.DOMove(element.transform.position + new Vector3(0f, -0.02f, 0f),
                0.05f).SetEase(Ease.OutSine));
            seq.Append(element.transform.DOMove(element.transform.position + new Vector3(0f, 0.03f, 0f),
                0.05f).SetEase(Ease.OutSine));
            seq.Append(element.transform.DOMove(element.transform.position, 0.05f).SetEase(Ease.OutSine));
            seq.Play();
            // Marks the board for re-evaluation after something landed.
            GameGlobals.Instance.CurrentLevel.IsFieldDirty = true;
        }

        public void SetVisible(bool value)
        {
            foreach (MatchElement element in Elements)
            {
                element.IsVisible = value;
            }
        }
        
        /// <summary>
        /// The pool prefab is looked up only to learn the id's layer; an unknown id returns null
        /// before anything is allocated. The old element on that layer is destroyed, the new one is
        /// placed, registered and the field is dirtied. GeneratedWithVirus &gt;= 0 later makes
        /// Explode stop the virus family and award 20 points when no other score applies.
        /// </summary>
        public MatchElement CreateElementImmediately(int elementId, int generatedWithVirus = -1)
        {
            var prefab = GameGlobals.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == elementId);
            if (prefab == null)
                return null;

            var element = GameGlobals.Instance.Elements.AllockBrick(elementId);
            if (element != null)
            {
                ElementDestroy(prefab.Layer);
                ElementSet(element);
                element.transform.position = BrickPosition;
                element.GeneratedWithVirus = generatedWithVirus;
                GameGlobals.Instance.CurrentLevel.RegisterElement(element);
                GameGlobals.Instance.CurrentLevel.IsFieldDirty = true;
            }
            return element;
        }

        /// <summary>
        /// Same as CreateElementImmediately except GeneratedWithVirus is left as AllockBrick
        /// returned it.
        /// </summary>
        public MatchElement CreateElementForMonsters(int elementId)
        {
            var prefab = GameGlobals.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == elementId);
            if (prefab == null)
                return null;

            var element = GameGlobals.Instance.Elements.AllockBrick(elementId);
            if (element != null)
            {
                ElementDestroy(prefab.Layer);
                ElementSet(element);
                element.transform.position = BrickPosition;
                GameGlobals.Instance.CurrentLevel.RegisterElement(element);
                GameGlobals.Instance.CurrentLevel.IsFieldDirty = true;
            }
            return element;
        }

        /// <summary>
        /// state[0] must be a boxed int element id, and the whole array goes to SetPropertiesValues
        /// to restore saved properties. A null state is ignored; ElementSet handles any existing
        /// element on the layer, and the field is not dirtied.
        /// </summary>
        public void CreateElementFormState(object[] state)
        {
            if (state == null) return;
            int elmId = (int)state[0];
            var element = GameGlobals.Instance.Elements.AllockBrick(elmId);
            if (element != null)
            {
                ElementSet(element);
                element.transform.position = BrickPosition;
                element.SetPropertiesValues(state);
                GameGlobals.Instance.CurrentLevel.RegisterElement(element);
            }
        }

        /// <summary>
        /// Each listed id is allocated in order and ElementSet replaces earlier ones on the same
        /// layer, so with two ids of one layer the later wins. These elements are not passed to
        /// RegisterElement here.
        /// </summary>
        public void CreateDefaultElements()
        {
            foreach (int elementId in DefaultElements)
            {
                var element = GameGlobals.Instance.Elements.AllockBrick(elementId);
                ElementSet(element);
                element.transform.position = BrickPosition;
            }
        }

        /// <summary>
        /// Returns true only when the top element starts simple destruction; deferral, effect
        /// hand-off and every refusal return false. The parameters select the score to add, the
        /// delay, the multicolor target, whether feedback is raised, whether an after-destroy spawn
        /// is rolled, and which element to spawn in place.
        /// </summary>
        public bool Explode(bool moreThanThree = false, int multicolorId = -1, float pause = 0f, int score = 0, 
            bool noevents = false, bool rollSpawn = true, int cloneid = -1)
        {
            StopPlaySelected();

            // An element mid-move or already destroying blocks the whole cell, so ExplodeSimple's
            // IsDestroyed flag stops a second explosion.
            if (Elements.Any(elm => elm.IsMoved || elm.IsDestroyed)) return false;

            var element = ElementUp;
            if (element == null) return false;

            // Only non-gameplay top elements clear the highlight here.
            if(!element.IsGameplayBrick) StopHightLight();

            if (element.AutoDestroy) return false; // уже будет уничтожен
            if (element.NeedDestination) return false; // ждет цели
            if (element.DecreaceBreakMatch()) return false; // Все еще крепкий

            // An unbreakable virus halts its family instead of breaking; an unbreakable ghost lets
            // the explosion reach the gameplay element beneath; any other unbreakable element
            // refuses.
            if (element.Unbreak)
            {
                if (element.Virus)
                {
                    GameGlobals.Instance.CurrentLevel.StopVirusFamily(element);
                    return false;
                }
                if (element.Ghost)
                {
                    element = Element(FieldLayersType.Gameplay);
                    if (element == null) return false;
                }
                else
                    return false;
            }

            // A positive pause defers destruction to the element's AutoExplode and records it in
            // DestroyBricks so the level knows it is pending.
            if (pause > 0)
            {
                element.AutoExplode(pause, true, score, multicolorId);
                if (!GameGlobals.Instance.CurrentLevel.DestroyBricks.Contains(element))
                    GameGlobals.Instance.CurrentLevel.DestroyBricks.Add(element);
                return false;
            }
            if (element.Virus || element.GeneratedWithVirus >= 0)
            {
                GameGlobals.Instance.CurrentLevel.StopVirusFamily(element);
            }
            else
            {
                // Before delegating, the effect is reset to Simple, so when the level's effect
                // explodes this element again it takes the simple path instead of looping back
                // into the switch.
                if (!element.CrashBeside && !element.BlockMove &&
                    element.DestroyEffect != SelfDestroyEffects.None && element.DestroyEffect != SelfDestroyEffects.Bonus)
                {
                    switch (element.DestroyEffect)
                    {
                        case SelfDestroyEffects.HorizontalLine:
                            element.DestroyEffect = SelfDestroyEffects.Simple;
                            GameGlobals.Instance.CurrentLevel.ExplodeHorizontalEffect(element, false);
                            return false;
                        case SelfDestroyEffects.VerticalLine:
                            element.DestroyEffect = SelfDestroyEffects.Simple;
                            GameGlobals.Instance.CurrentLevel.ExplodeVerticalEffect(element, false);
                            return false;
                        case SelfDestroyEffects.Around:
                            element.DestroyEffect = SelfDestroyEffects.Simple;
                            GameGlobals.Instance.CurrentLevel.ExplodeAroundEffect(element, false);
                            return false;
                        case SelfDestroyEffects.Multicolor:
                            element.DestroyEffect = SelfDestroyEffects.Simple;
                            GameGlobals.Instance.CurrentLevel.ExplodeMulticolorEffect(element, multicolorId, false);
                            return false;
                        case SelfDestroyEffects.Around5:
                            element.DestroyEffect = SelfDestroyEffects.Simple;
                            GameGlobals.Instance.CurrentLevel.ExplodeAround5Effect(this, null, element.InternalId,
                                false);
                            return false;
                    }
                }
            }

            // Score priority: an explicit score first, then the element's ScoreBonus, then 20 for
            // virus-related elements; otherwise nothing is added.
            if (score > 0)
            {
                GameGlobals.Instance.CurrentLevel.AddScore(this, score);
            }
            else if (element.ScoreBonus > 0)
            {
                GameGlobals.Instance.CurrentLevel.AddScore(this, element.ScoreBonus);
            }
            else if (element.Virus || element.GeneratedWithVirus >= 0)
            {
                GameGlobals.Instance.CurrentLevel.AddScore(this, 20);
            }


            GameGlobals.Instance.CurrentLevel.AutoFallBrickCount += 1;
            if (OnExplode != null)
            {
                OnExplode(this);
                OnExplode = null;
            }

            ExplodeSimple(element, moreThanThree, noevents, rollSpawn, cloneid);
            // A gameplay explosion also breaks a breakable element on the UnbreakGhost layer
            // unless NotDestroyUnder is set; that second explosion adds its own ScoreBonus and
            // does not receive cloneid.
            if (element.Layer == FieldLayersType.Gameplay && !element.NotDestroyUnder)
            {
                var brickUnder = Elements.FirstOrDefault(elm => elm.Layer == FieldLayersType.UnbreakGhost && !elm.Unbreak);
                if (brickUnder != null)
                {
                    GameGlobals.Instance.CurrentLevel.AddScore(this, brickUnder.ScoreBonus);
                    ExplodeSimple(brickUnder, false, noevents, rollSpawn);
                }
            }
            return true;
        }


        /// <summary>
        /// Sets IsDestroyed at once to block re-entry, while the visible destruction waits 0.15 s
        /// on a TimeBomb. A cloneid &gt;= 0 overrides the after-destroy spawn with that id at
        /// chance 100.
        /// </summary>
        private void ExplodeSimple(MatchElement element, bool moreThanThree, bool nofidback, bool rollSpawn = true, int cloneid = -1)
        {
            if (element.WonderSprite != null && element.DefaultSprite != null)
            {
                element.GetComponent<SpriteRenderer>().sprite = element.WonderSprite;
            }

            element.IsDestroyed = true;

            if (cloneid >= 0)
            {
                element.AfterDestroySpawn = cloneid;
                element.AfterDestroySpawnChance = 100;
            }

            TimeBomb.Create(element.gameObject, 0.15f, "begin_destroy").OnComplete += obj =>
            {
                // The GameObject may be gone when the timer fires, so effects and bonuses run only
                // for a live object; ExplodeSimpleInternal repeats the null check itself.
                if (obj != null)
                {
                    var brick = obj.GetComponent<MatchElement>();
                    brick.GetComponent<SpriteRenderer>().enabled = false;
                    if (brick.DestroyParticles != null)
                        Utils.SpawnParticle(brick.DestroyParticles, brick.transform.position);
                    if (brick.DestroySound != null)
                        SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundCombinationDestroy, false, 1f);
                    if (moreThanThree)
                    {
                        Utils.SpawnParticle(GameGlobals.Instance.ParticlesPool.ParticleModeOff3Destroy, brick.transform.position);
                        SingletonBehaviour<SoundManager>.Instance.PlaySoundByID("matchMore3", false, 1f);
                    }

                    // Time and turn bonuses are subtracted from GameGlobals' LevelTime and
                    // LevelMoves; money goes through the currency counter with an ElementBonus
                    // reason.
                    if (brick.TimeBonus > 0)
                    {
                        GameGlobals.Instance.LevelTime -= brick.TimeBonus;
                    }
                    if (brick.MoneyBonus > 0)
                    {
                        GameGlobals.Instance.CurrencyCount.Analytics.SetAddOperationReason(CurrencyAddReason.ElementBonus);
                        GameGlobals.Instance.CurrencyCount.Add(brick.MoneyBonus, true);
                    }
                    if (brick.TurnsBonus > 0)
                    {
                        GameGlobals.Instance.LevelMoves -= brick.TurnsBonus;
                    }
                }
                ExplodeSimpleInternal(obj, nofidback, rollSpawn);
            };
            // AutoDestroy elements are left out of DestroyBricks here.
            if (!element.AutoDestroy && !GameGlobals.Instance.CurrentLevel.DestroyBricks.Contains(element))
                GameGlobals.Instance.CurrentLevel.DestroyBricks.Add(element);
        }

        /// <summary>
        /// Final removal: the id and cell are read before ElementDestroyImmediate because it clears
        /// element.Cell. Note that the destroy uses the element's own cell, while the spawn, skills
        /// position and empty-cell check use this cell.
        /// </summary>
        public void ExplodeSimpleInternal(GameObject obj, bool nofidback = false, bool rollSpawn = true)
        {
            if (obj == null) return;
            var element = obj.GetComponent<MatchElement>();

            GameGlobals.Instance.CurrentLevel.DestroyBricks.Remove(element);

            var elementId = element.InternalId;
            var cell = element.Cell;
            cell.ElementDestroyImmediate(element);

            if (rollSpawn)
            {
                int spawn = element.AfterDestroySpawn;
                // The spawn succeeds when the chance is at least RandomHelper.Int(0, 100). Lazy
                // spawns are queued on the level, the rest are created here immediately.
                if (spawn >= 0 && element.AfterDestroySpawnChance >= RandomHelper.Int(0, 100))
                {
                    if (element.AfterDestroySpawnLazy)
                        GameGlobals.Instance.CurrentLevel.LazyGaneratedElements.Enqueue(spawn);
                    else
                        CreateElementImmediately(spawn);
                }
            }

            GameGlobals.Instance.CurrentLevel.IsFieldDirty = true;

            // Pitch rises with the level's FallingNumber: at 2 it plays at 1 + 0.8 = 1.8.
            SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundCombinationDestroy, false, 1f + GameGlobals.Instance.CurrentLevel.FallingNumber * 0.4f);

            GameGlobals.Instance.CurrentLevel.Addons.Monsters.OnDestroyElement(elementId, cell, false, nofidback, !rollSpawn);
            GameGlobals.Instance.Skills.OnDestroyElement(BrickPosition, elementId);
            if (IsEmptyOrGhost)
                GameGlobals.Instance.CurrentLevel.Addons.CellAftrDestroy(this);
        }

        /// <summary>
        /// Skips Explode's checks and scoring: the element is recorded as pending, shrunk to zero
        /// over 0.5 s from full scale, and then removed with default feedback and spawn rolling.
        /// </summary>
        public void ExplodeDestination(MatchElement element)
        {
            if (!GameGlobals.Instance.CurrentLevel.DestroyBricks.Contains(element))
                GameGlobals.Instance.CurrentLevel.DestroyBricks.Add(element);
            element.transform.localScale = Vector3.one;
            element.transform.DOScale(Vector3.zero, 0.5F).OnComplete(() =>
                ExplodeSimpleInternal(element.gameObject)).Play();
        }

        /// <summary>
        /// Clears the given layer, then creates the new id, which also clears the new element's own
        /// layer; if the two layers differ, both lose their elements.
        /// </summary>
        public void ChangeElementNow(FieldLayersType layer, int newElementId)
        {
            ElementDestroy(layer);
            CreateElementImmediately(newElementId);
        }

        // автоматическая замена слоя без анимации
        public void ChangeElementNow(int newElementId)
        {
            // An id missing from the pool does nothing; the explicit destroy leaves
            // CreateElementImmediately's own same-layer destroy with nothing to remove.
            var prefab = GameGlobals.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == newElementId);
            if (prefab != null)
            {
                ElementDestroy(prefab.Layer);
                CreateElementImmediately(newElementId);
            }
        }
    }
}

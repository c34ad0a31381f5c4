/*
 * Holds one match-three board piece's Inspector settings as serialized flags and numbers, and
 * drives its behaviour each frame. Update runs an idle sleep-sprite blink and notices when
 * LevelMoves grows. It also runs two separate countdowns, one in seconds and one in moves, and
 * each one ends by exploding the owning Cell. AutoExplode and the AutoDestroyTime setter start the
 * timed countdown, and AutoDestroyTurn drives the move countdown. The other methods play DOTween
 * feedback animations or copy properties to and from an object array in a fixed index order, and
 * OnDestroy takes the piece off the level's FallBricks and DestroyBricks lists.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Zenrevik;
using Match3;
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(SpriteRenderer))]
public class MatchElement : MonoBehaviour
{
    /// <summary>
    /// True while SleepSprite is shown; Update counts _sleepTime down and puts DefaultSprite back
    /// when it reaches zero.
    /// </summary>
    private bool _isSleep;
    private float _sleepTime;
    /// <summary>
    /// Value of LevelMoves this piece last saw, first taken in Start; Update raises one tick
    /// whenever LevelMoves has grown past it, even if several moves were added in between.
    /// </summary>
    private int _lastCheckedTurn;

    /// <summary>
    /// Board cell holding this piece; CheckAndDestroyDestination and both countdowns in Update
    /// dereference it, so it must be set before they run.
    /// </summary>
    [SerializeField, HideInInspector]
    public MatchCell Cell;

    /// <summary>
    /// Looks the SpriteRenderer up on every access rather than caching it; RequireComponent makes
    /// sure one exists.
    /// </summary>
    [HideInInspector]

    public SpriteRenderer Renderer
    {
        get { return gameObject.GetComponent<SpriteRenderer>(); }
    }

    [SerializeField, HideInInspector]
    public int InternalId;

    [SerializeField] public Sprite DefaultSprite;
    [SerializeField] public Sprite SleepSprite;
    [SerializeField] public Sprite WonderSprite;

    [SerializeField]
    private FieldLayersType _layer;

    /// <summary>
    /// Setting the layer also writes its numeric value into sortingOrder, so the enum's values
    /// decide draw order; Start draws awake particles one step above it.
    /// </summary>
    public FieldLayersType Layer
    {
        get { return _layer; }
        set { _layer = value; Renderer.sortingOrder = (int)_layer; }
    }

    [SerializeField]
    private int _breakMatchs;

    public int BreakMatchs
    {
        get { return _breakMatchs; }
        set { _breakMatchs = value; }
    }

    [SerializeField]
    private bool _generated;

    public bool Generated
    {
        get { return _generated; }
        set { _generated = value; }
    }

    [SerializeField]
    private bool _fallDown;

    public bool FallDown
    {
        get { return _fallDown; }
        set { _fallDown = value; }
    }

    [SerializeField]
    private bool _ghost;

    public bool Ghost
    {
        get { return _ghost; }
        set { _ghost = value; }
    }

    [SerializeField]
    private bool _blockMove;

    public bool BlockMove
    {
        get { return _blockMove; }
        set { _blockMove = value; }
    }

    [SerializeField]
    private bool _blockSpawn;

    public bool BlockSpawn
    {
        get { return _blockSpawn; }
        set { _blockSpawn = value; }
    }

    [SerializeField]
    private bool _blockCombination;

    public bool BlockCombination
    {
        get { return _blockCombination; }
        set { _blockCombination = value; }
    }

    [SerializeField]
    private bool _unbreak;

    public bool Unbreak
    {
        get { return _unbreak; }
        set { _unbreak = value; }
    }

    [SerializeField]
    private bool _crashBeside;

    public bool CrashBeside
    {
        get { return _crashBeside; }
        set { _crashBeside = value; }
    }

    [SerializeField]
    private bool _virus;

    public bool Virus
    {
        get { return _virus; }
        set { _virus = value; }
    }

    [SerializeField]
    private bool _vOccupateEmpty;

    public bool VirusOccupateEmpty
    {
        get { return _vOccupateEmpty; }
        set { _vOccupateEmpty = value; }
    }

    [SerializeField]
    private bool _vCleanCell;

    public bool VirusCleanCell
    {
        get { return _vCleanCell; }
        set { _vCleanCell = value; }
    }

    [SerializeField]
    private bool _needDestination;

    public bool NeedDestination
    {
        get { return _needDestination; }
        set { _needDestination = value; }
    }

    /// <summary>
    /// Starts at -1, while the other integer settings start at 0.
    /// </summary>
    [SerializeField]
    private int _afterDestroySpawn = -1;
    public int AfterDestroySpawn
    {
        get { return _afterDestroySpawn; }
        set { _afterDestroySpawn = value; }
    }

    [SerializeField]
    private int _afterDestroySpawnChance;
    public int AfterDestroySpawnChance
    {
        get { return _afterDestroySpawnChance; }
        set { _afterDestroySpawnChance = value; }
    }

    [SerializeField]
    private bool _afterDestroySpawnLazy;
    public bool AfterDestroySpawnLazy
    {
        get { return _afterDestroySpawnLazy; }
        set { _afterDestroySpawnLazy = value; }
    }

    [SerializeField]
    private float _autoDestroyTime;
    /// <summary>
    /// Any positive value also turns AutoDestroy on; zero or less leaves AutoDestroy as it was, so
    /// this setter never switches the countdown off.
    /// </summary>
    public float AutoDestroyTime
    {
        get { return _autoDestroyTime; }
        set { _autoDestroyTime = value; if (value > 0) AutoDestroy = true; }
    }

    [SerializeField]
    private int _autoDestroyTurn;
    public int AutoDestroyTurn
    {
        get { return _autoDestroyTurn; }
        set { _autoDestroyTurn = value; }
    }

    /// <summary>
    /// Defaults to 30 and is the score CheckAndDestroyDestination adds when the piece reaches a
    /// destination cell.
    /// </summary>
    [SerializeField]
    private int _scoreBonus = 30;
    public int ScoreBonus
    {
        get { return _scoreBonus; }
        set { _scoreBonus = value; }
    }

    [SerializeField]
    private int _moneyBonus;
    public int MoneyBonus
    {
        get { return _moneyBonus; }
        set { _moneyBonus = value; }
    }

    [SerializeField]
    private int _timeBonus;
    public int TimeBonus
    {
        get { return _timeBonus; }
        set { _timeBonus = value; }
    }

    [SerializeField]
    private int _turnsBonus;
    public int TurnsBonus
    {
        get { return _turnsBonus; }
        set { _turnsBonus = value; }
    }

    [SerializeField]
    private ElementSpecials _createdForm;
    public ElementSpecials CreatedForm
    {
        get { return _createdForm; }
        set { _createdForm = value; }
    }

    [SerializeField] private SelfDestroyEffects _destroyEffect;
    public SelfDestroyEffects DestroyEffect
    {
        get { return _destroyEffect; }
        set { _destroyEffect = value; }
    }


    [SerializeField]
    private bool _noShufle;
    public bool NoShufle
    {
        get { return _noShufle;  }
        set { _noShufle = value; }
    }

    [SerializeField]
    private bool _selectable;
    public bool Selectable
    {
        get { return _selectable; }
        set { _selectable = value; }
    }

    [SerializeField]
    private bool _oneTouchDestroy;
    public bool OneTouchDestroy
    {
        get { return _oneTouchDestroy; }
        set { _oneTouchDestroy = value; }
    }

    [SerializeField]
    private bool _antivirus;
    public bool Antivirus
    {
        get { return _antivirus; }
        set { _antivirus = value; }
    }

    [SerializeField]
    private bool _mustBeDestroyed;
    public bool MustBeDestroyed
    {
        get { return _mustBeDestroyed; }
        set { _mustBeDestroyed = value; }
    }

    [SerializeField]
    public List<int> ClassicRelation = new List<int>();

    [SerializeField]
    public List<int> SpecialRelation = new List<int>();

    [SerializeField]
    public List<int> VirusSpawn = new List<int>();

    [SerializeField]
    private GameObject _awakeParticle;
    public GameObject AwakeParticle
    {
        get { return _awakeParticle; }
        set { _awakeParticle = value; }
    }

    [SerializeField]
    private GameObject _destroyParticles;
    public GameObject DestroyParticles
    {
        get { return _destroyParticles; }
        set { _destroyParticles = value; }
    }

    [SerializeField]
    private bool _linkDestroyParticle;
    public bool LinkDestroyParticles
    {
        get { return _linkDestroyParticle; }
        set { _linkDestroyParticle = value; }
    }

    [SerializeField]
    private string _destroySound;
    public string DestroySound
    {
        get { return _destroySound; }
        set { _destroySound = value; }
    }

    [SerializeField]
    public Color ScoresColor = Color.white;

    [SerializeField]
    public bool MoveOnElevator = true;

    [SerializeField]
    private int _blockerLevel;
    public int BlockerLevel
    {
        get { return _blockerLevel; }
        set { _blockerLevel = value; }
    }

    [SerializeField]
    private string _famity;
    public string Family
    {
        get { return _famity; }
        set { _famity = value; }
    }

    [SerializeField]
    private bool _notDestroyUnder;
    public bool NotDestroyUnder
    {
        get { return _notDestroyUnder; }
        set { _notDestroyUnder = value; }
    }

    [SerializeField]
    private bool _virusDiagonalSpawn;
    public bool VirusDiagonalSpawn
    {
        get { return _virusDiagonalSpawn; }
        set { _virusDiagonalSpawn = value; }
    }

    [SerializeField]
    private bool _notInForm;
    public bool NotInForm
    {
        get { return _notInForm; }
        set { _notInForm = value; }
    }

    [SerializeField]
    private int _virusFamily;
    public int VirusFamily
    {
        get { return _virusFamily; }
        set { _virusFamily = value; }
    }

    [SerializeField]
    private bool _cloneBeside;
    public bool CloneBeside
    {
        get { return _cloneBeside; }
        set { _cloneBeside = value; }
    }

    /// <summary>
    /// NonSerialized, so each instance starts at -1 instead of keeping an Inspector value.
    /// </summary>
    [NonSerialized]
    public int GeneratedWithVirus = -1;

    /// <summary>
    /// Colour id handed to Cell.Explode when the timed countdown ends; AutoExplode stores its
    /// multicolorId here.
    /// </summary>
    [NonSerialized]
    public int AutoDestroyMCID = -1;

    /// <summary>
    /// Reads and writes only the alpha of the renderer's material colour and leaves RGB as it is.
    /// </summary>
    public float Opacity
    {
        get { return Renderer.material.color.a; }
        set
        {
            var color = Renderer.material.color;
            color.a = value;
            Renderer.material.color = color;
        }
    }

    [SerializeField]
    public bool BlockElevator;

    public bool IsVisible
    {
        get { return Renderer.enabled; }
        set { Renderer.enabled = value; }
    }

    public bool IsGameplayBrick
    {
        get { return Layer == FieldLayersType.Gameplay; }
    }

    public bool IsDestroyed { get; set; }
    /// <summary>
    /// Score handed to Cell.Explode when the timed countdown ends, set by AutoExplode.
    /// </summary>
    public int AutoDestroyScore { get; set; }
    public Sequence MoveSequence { get; set; }
    public bool WaitForExplode { get; set; }
    public bool AutoDestroy { get; set; }

    /// <summary>
    /// Reports whether MoveSequence is still playing, and drops the reference once it has stopped
    /// so later checks return false without asking DOTween.
    /// </summary>
    public bool IsMoved
    {
        get
        {
            if (MoveSequence == null) return false;
            if (MoveSequence.IsPlaying()) return true;
            MoveSequence = null;
            return false;
        }
    }

    /// <summary>
    /// Records the current move count as the start of the turn countdown, so moves made before this
    /// piece appeared are not counted.
    /// </summary>
    private void Start()
    {
        _lastCheckedTurn = GameGlobals.Instance.LevelMoves;
        // Swaps the shader by name at runtime; if no shader with that name is in the build,
        // Shader.Find returns null.
        Renderer.material.shader = Shader.Find("Zenrevik/SpriteStencil");
        if (AwakeParticle != null)
        {
            // The awake particle and each of its direct children are switched on and drawn one
            // sorting step above the piece; deeper descendants are left as they are.
            var part = Instantiate(AwakeParticle);
            part.gameObject.SetActive(true);
            var renderer = part.GetComponent<ParticleSystemRenderer>();
            if (renderer != null)
                renderer.sortingOrder = (int)Layer + 1;

            for (var i = 0; i < part.transform.childCount; i++)
            {
                part.transform.GetChild(i).gameObject.SetActive(true);
                renderer = part.transform.GetChild(i).gameObject.GetComponent<ParticleSystemRenderer>();
                if (renderer != null)
                    renderer.sortingOrder = (int)Layer + 1;
            }

            // Placed first and then parented, so the effect starts on the piece and follows it
            // from then on.
            part.transform.position = transform.position;
            part.transform.SetParent(transform);
        }

        // A piece that has a sleep variant always starts on its default sprite.
        if (SleepSprite != null)
        {
            gameObject.GetComponent<SpriteRenderer>().sprite = DefaultSprite;
        }
    }

    /// <summary>
    /// Empty hook for subclasses; MatchElementSwitcher overrides it.
    /// </summary>
    public virtual void OnCrachBeside() { }

    /// <summary>
    /// Uses up one hit and returns true while hits remain: 2 becomes 1 and returns true, 1 becomes
    /// 0 and returns false, and a count already at 0 drops to -1 and also returns false.
    /// </summary>
    public bool DecreaceBreakMatch()
    {
        BreakMatchs--;
        return BreakMatchs > 0;
    }

    /// <summary>
    /// Squash and brighten run together because Insert at 0 starts the colour tween alongside the
    /// scale tween; two yoyo loops take each there and back, 0.5 s in all, and colour components of
    /// 2 go above white.
    /// </summary>
    public void PlayUnbreak()
    {
        var sequence = DOTween.Sequence();
        sequence.Append(transform.DOScale(new Vector3(1.4f, 1.2f, 1f), 0.25f).SetEase(Ease.InElastic).SetLoops(2, LoopType.Yoyo));
        sequence.Insert(0, gameObject.GetComponent<SpriteRenderer>().DOColor(new Color(2, 2, 2), 0.25f).SetEase(Ease.InElastic).SetLoops(2, LoopType.Yoyo));
        sequence.Play();
    }

    /// <summary>
    /// Moves in world space over 1 second with an ease-out curve and returns the tween so the
    /// caller can chain or wait on it.
    /// </summary>
    public Tweener FlayTo(Vector3 end)
    {
        return transform.DOMove(end, 1).SetEase(Ease.OutExpo).Play();
    }

    /// <summary>
    /// Five 0.1 s rotations played one after another, 0.5 s in all, ending back at 0 degrees.
    /// </summary>
    public Sequence PlayWrong()
    {
        var seq = DOTween.Sequence();
        seq.Append(transform.DORotate(new Vector3(0, 0, 20), 0.1f));
        seq.Append(transform.DORotate(new Vector3(0, 0, -30), 0.1f));
        seq.Append(transform.DORotate(new Vector3(0, 0, 20), 0.1f));
        seq.Append(transform.DORotate(new Vector3(0, 0, -30), 0.1f));
        seq.Append(transform.DORotate(new Vector3(0, 0, 0), 0.1f));
        return seq.Play();
    }

    /// <summary>
    /// Loops forever (-1 loops), so the caller has to keep the returned tween and kill it to stop
    /// the pulse.
    /// </summary>
    public Tweener PlayActivate()
    {
        var tween = transform.DOScale(new Vector3(1.3f, 1.3f, 1f), 0.35f).SetLoops(-1, LoopType.Yoyo);
        return tween.Play();
    }

    /// <summary>
    /// Snaps to -10 degrees, then swings toward +10 and back in 0.1 s steps; 5 yoyo loops take 0.5
    /// s and end at +10. The wonder sprite stays until something else sets the sprite.
    /// </summary>
    public Tweener TremorNoLoop()
    {
        if (WonderSprite != null)
        {
            var renderer = GetComponent<SpriteRenderer>();
            renderer.sprite = WonderSprite;
        }

        transform.rotation = Quaternion.Euler(0, 0, -10);
        var tween = transform.DOLocalRotate(new Vector3(0, 0, 10), 0.1f).SetLoops(5, LoopType.Yoyo);
        return tween.Play();
    }

    /// <summary>
    /// Same swing as TremorNoLoop, but 20 loops make it last 2 s and end back at -10 degrees.
    /// </summary>
    public Tweener Tremor()
    {
        if (WonderSprite != null)
        {
            var renderer = GetComponent<SpriteRenderer>();
            renderer.sprite = WonderSprite;
        }

        transform.rotation = Quaternion.Euler(0, 0, -10);
        var tween = transform.DOLocalRotate(new Vector3(0, 0, 10), 0.1f).SetLoops(20, LoopType.Yoyo);
        return tween.Play();
    }

    /// <summary>
    /// Does nothing unless NeedDestination is set. On a DestinationPoint cell it explodes the
    /// destination, adds ScoreBonus, fires both destination rules and then blocks the destination;
    /// on any other cell it fires only the DestinationPosition rule.
    /// </summary>
    public void CheckAndDestroyDestination()
    {
        if (!NeedDestination) return;
        if (Cell.DestinationPoint)
        {
            Cell.ExplodeDestination(this);
            GameGlobals.Instance.CurrentLevel.AddScore(Cell, ScoreBonus);

            GameGlobals.Instance.CurrentLevel.Addons.Monsters.ActivateRulez(Cell, InternalId, MonsterRule.RuleType.DestinationPosition, MatchLevel.CombinationTypes.Any);
            GameGlobals.Instance.CurrentLevel.Addons.Monsters.ActivateRulez(Cell, InternalId, MonsterRule.RuleType.DestroyDestination, MatchLevel.CombinationTypes.Any);

            GameGlobals.Instance.CurrentLevel.BlockDestination();
        }
        else
        {
            GameGlobals.Instance.CurrentLevel.Addons.Monsters.ActivateRulez(Cell, InternalId, MonsterRule.RuleType.DestinationPosition, MatchLevel.CombinationTypes.Any);
        }
    }

    protected virtual void Update()
    {
        // Idle blink for pieces that have both sprites: while awake, a rare random draw shows
        // SleepSprite for a random time between 0.5 and 1.
        if (SleepSprite != null && DefaultSprite != null)
        {
            if (!_isSleep)
            {
                if (RandomHelper.Int(5000) > 4999)
                {
                    _isSleep = true;
                    _sleepTime = RandomHelper.Float(0.5f, 1f);
                    gameObject.GetComponent<SpriteRenderer>().sprite = SleepSprite;
                }
            }
            else
            {
                _sleepTime -= Time.deltaTime;
                if (_sleepTime <= 0)
                {
                    _isSleep = false;
                    gameObject.GetComponent<SpriteRenderer>().sprite = DefaultSprite;
                }
            }
        }

        var tick = false;
        // Each piece counts the moves itself, from the move it started on.
        if (_lastCheckedTurn < GameGlobals.Instance.LevelMoves)
        {
            // tick is true only in the one frame that notices the change.
            _lastCheckedTurn = GameGlobals.Instance.LevelMoves;
            tick = true;
        }

        // Pieces that are both Unbreak and Ghost skip both countdowns. Any turn tick has already
        // been counted above.
        if (Unbreak && Ghost) return;
        // Timed countdown, started by AutoExplode or the AutoDestroyTime setter; each frame
        // subtracts deltaTime until the time reaches zero or less.
        if (AutoDestroy)
        {
            if (AutoDestroyTime > 0)
            {
                AutoDestroyTime -= Time.deltaTime;
            }
            else
            {
                // AutoDestroy and BlockCombination are cleared and the piece is taken out of
                // DestroyBricks before the cell explodes, so this branch runs only once.
                AutoDestroy = false;
                BlockCombination = false;
                if (GameGlobals.Instance.CurrentLevel.DestroyBricks.Contains(this))
                    GameGlobals.Instance.CurrentLevel.DestroyBricks.Remove(this);

                // Uses the values stored by AutoExplode: AutoExplode(0.5f, true, 40, 3) leads,
                // after about 0.5 s of frames, to Explode(false, 3, 0, 40).
                Cell.Explode(false, AutoDestroyMCID, 0, AutoDestroyScore);
            }
        }

        // Move countdown: only a frame with a tick counts. With AutoDestroyTurn 3 the cell
        // explodes on the third counted move, and a value of 0 or less never counts down.
        if (tick && AutoDestroyTurn > 0)
        {
            AutoDestroyTurn--;
            if (AutoDestroyTurn == 0)
            {
                AutoDestroy = false;
                BlockCombination = false;
                Cell.Explode(false);
            }
        }
    }

    /// <summary>
    /// Shows WonderSprite briefly, only when both sprites are set; when the TimeBomb on this object
    /// completes, it restores the DefaultSprite of the MatchElement on that object.
    /// </summary>
    public void ShowWonderToTime()
    {
        if (WonderSprite != null && DefaultSprite != null)
        {
            gameObject.GetComponent<SpriteRenderer>().sprite = WonderSprite;
            var tb = TimeBomb.Create(gameObject, 1, "wonder");
            tb.OnComplete += obj =>
            {
                var element = obj.GetComponent<MatchElement>();
                if (element != null)
                {
                    obj.GetComponent<SpriteRenderer>().sprite = element.DefaultSprite;
                }
            };
        }
    }

    /// <summary>
    /// Highlight tween this piece currently owns, kept so that a new HightLight or StopHightLight
    /// can kill it.
    /// </summary>
    private Tweener _scaleTweener;

    /// <summary>
    /// Kills any running highlight and resets the scale to 1 first, so repeated calls restart
    /// instead of stacking; the piece grows to 1.5 over 0.5 s and shrinks back, 1 s in all.
    /// </summary>
    public Tweener HightLight()
    {
        if (_scaleTweener != null)
            _scaleTweener.Kill();

        transform.localScale = Vector3.one;
        _scaleTweener = transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.5f).SetEase(Ease.Linear).SetLoops(2, LoopType.Yoyo).Play();
        return _scaleTweener;
    }

    /// <summary>
    /// Stops the tween wherever it is without restoring the scale, so the piece can stay enlarged.
    /// </summary>
    public void StopHightLight()
    {
        if (_scaleTweener != null)
        {
            _scaleTweener.Kill();
            _scaleTweener = null;
        }
    }

    public void AutoExplode(float time, bool blockForCombination, int scores = 0, int multicolorId = -1)
    {
        // Ignored for pieces that need a destination or are already counting down. A time of 0 or
        // less stores the values but leaves AutoDestroy off, so nothing fires unless something
        // else turns it on.
        if (NeedDestination || AutoDestroy) return;
        AutoDestroyTime = time;
        AutoDestroyScore = scores;
        AutoDestroyMCID = multicolorId;
        BlockCombination = blockForCombination;
    }

    /// <summary>
    /// SetPropertiesValues reads this array back by index, from InternalId at 0 to ScoreBonus at
    /// 25; adding or moving an entry means changing both methods and any overrides together.
    /// </summary>
    public virtual object[] GetPropertiesValues()
    {
        return new object[] { InternalId, Selectable, BlockMove, BlockSpawn, BlockCombination, FallDown, Ghost, Unbreak, CrashBeside,
                              AutoDestroyTime, AutoDestroyTurn, MoneyBonus, TimeBonus, TurnsBonus, NoShufle, BreakMatchs, CreatedForm, OneTouchDestroy,
            AfterDestroySpawn, AfterDestroySpawnChance, AfterDestroySpawnLazy, Antivirus, VirusCleanCell, VirusOccupateEmpty, Virus, ScoreBonus};
    }
    /// <summary>
    /// Expects the array from GetPropertiesValues; index 0 is not read, and each unboxing cast
    /// needs the exact stored type, so index 9 must hold a float, not a double or an int.
    /// </summary>
    public virtual void SetPropertiesValues(object[] values)
    {
        if (values == null)
            return;
        Selectable = (bool)values[1];
        BlockMove = (bool)values[2];
        BlockSpawn = (bool)values[3];
        BlockCombination = (bool)values[4];
        FallDown = (bool)values[5];
        Ghost = (bool)values[6];
        Unbreak = (bool)values[7];
        CrashBeside = (bool)values[8];
        // Goes through the setter, so a positive stored time also turns AutoDestroy on.
        AutoDestroyTime = (float)values[9];
        AutoDestroyTurn = (int)values[10];
        MoneyBonus = (int)values[11];
        TimeBonus = (int)values[12];
        TurnsBonus = (int)values[13];
        NoShufle = (bool)values[14];
        BreakMatchs = (int)values[15];
        CreatedForm = (ElementSpecials)(int)values[16];
        OneTouchDestroy = (bool)values[17];
        AfterDestroySpawn = (int)values[18];
        AfterDestroySpawnChance = (int)values[19];
        AfterDestroySpawnLazy = (bool)values[20];
        Antivirus = (bool)values[21];
        VirusCleanCell = (bool)values[22];
        VirusOccupateEmpty = (bool)values[23];
        Virus = (bool)values[24];
        ScoreBonus = (int)values[25];
    }

    /// <summary>
    /// Checks that GameGlobals and its current level still exist before touching their lists.
    /// </summary>
    private void OnDestroy()
    {
        if (GameGlobals.Instance != null && GameGlobals.Instance.CurrentLevel != null)
        {
            GameGlobals.Instance.CurrentLevel.FallBricks.Remove(this);
            GameGlobals.Instance.CurrentLevel.DestroyBricks.Remove(this);
        }
    }
}

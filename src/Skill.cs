/*
 * Defines the shared base for skills, boosters and power-ups, plus their serialized per-level
 * configuration. Active skills are driven by ButtonPress, which toggles the skill as the manager's
 * ActiveSkill, and by CellPress overrides that check cells with CheckApplyBlockers against the
 * current level's ApplyList. Passive skills charge through OnDestroyElement until enough charging
 * elements are collected, and MonsterAtak then lets them remove matching monster attacks. Level is
 * used as a 1-based index into Levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3;
using UnityEngine;

/// <summary>
/// Extra settings read by PowerUpBomb: CountMToBoard is how many cross neighbours to convert, and
/// PowerBusterMList holds the element ids to pick from.
/// </summary>
[System.Serializable]
public class SpecificSkillsParameters
{
    [SerializeField]
    public int CountMToBoard;

    [SerializeField]
    public List<int> PowerBusterMList = new List<int>();

    public SpecificSkillsParameters()
    {

    }
}

/// <summary>
/// One level's configuration. ApplyList and UseList hold element ids that block applying or using
/// the skill on a cell.
/// </summary>
[System.Serializable]
public class SkillLevel
{   
    [SerializeField]
    public Sprite Icon;

    [SerializeField]
    public bool MoveUnlimit;

    [SerializeField]
    public int MoveLimit;

    [SerializeField]
    public string Description;

    [SerializeField]
    public SpecificSkillsParameters SpecificParameters;

    [SerializeField]
    public List<int> ApplyList = new List<int>();

    [SerializeField]
    public List<int> UseList = new List<int>();

    /// <summary>
    /// A runtime counter that Unity does not serialize, since it is a property. Reset sets it to 0
    /// for the current level.
    /// </summary>
    public int MoveLimitCount { get; set; }
    public SkillLevel()
    {

    }
}

/// <summary>
/// Charging state of a passive skill. CollectedElementCount grows toward ChargindElementCount as
/// elements listed in ChargindElements are destroyed, and IsActivate is then set.
/// </summary>
[System.Serializable]
public class PassiveSkillParameters
{
    public Vector3 InitialPosition { get; set; }
    public int CollectedElementCount { get; set; }

    public bool IsActivate { get; set; }

    [SerializeField]
    public int ChargindElementCount;

    [SerializeField]
    public List<int> ActivateElements = new List<int>();

    [SerializeField]
    public List<int> ChargindElements = new List<int>();

    public PassiveSkillParameters()
    {

    }
}

[System.Serializable]
public class Skill : MonoBehaviour
{
    public bool IsUnique;
    public bool IsDefault;

    public readonly List<ScenarioType> SkillScenary = new List<ScenarioType>{ScenarioType.None, ScenarioType.BlockersApply, ScenarioType.BlockersApplyAndUse};
    public readonly List<MoveLimitsType> MoveLimits = new List<MoveLimitsType>{MoveLimitsType.No, MoveLimitsType.Yes};
    public readonly List<SpecificSkill> SpecificList = new List<SpecificSkill>{global::SpecificSkill.None, global::SpecificSkill.PowerBust};
    public readonly List<SkillsType> SkillsTypeList = new List<SkillsType>{SkillsType.Skill, SkillsType.Booster, SkillsType.Powerup};

    private Vector3 _InitialPosition;

    public FreeNPurchased Count = new FreeNPurchased();
    public bool BoosterActive = false;
    [SerializeField]
    public string Name;

    [SerializeField]
    public string Id;

    [SerializeField]
    public bool Passive;

    [SerializeField]
    public int Level;

    [SerializeField]
    public int Index;

    [SerializeField]
    public int MaxCount;

    [SerializeField]
    public int DefaultAmount;

    [SerializeField]
    public PassiveSkillParameters PassiveParameters;

    [SerializeField]
    public ScenarioType Scenario;

    [SerializeField]
    public MoveLimitsType MvLimit;

    [SerializeField]
    public SpecificSkill SpecificSkill;

    [SerializeField]
    public SkillsType SkillType;    

    [SerializeField]
    public List<SkillLevel> Levels = new List<SkillLevel>();

    public event Action<Skill> OnExecute;

    public event Action OnCharging;

    public event Action OnChargingComplete;

    public event Action<MonsterRule.FallbackInfo> OnAction;

    /// <summary>
    /// The setter also keeps PassiveParameters.InitialPosition in step.
    /// </summary>
    public Vector3 InitialPosition
    {
        get { return _InitialPosition; }
        set
        {
            _InitialPosition = value;

            if (PassiveParameters != null)
            {
                PassiveParameters.InitialPosition = value;
            }
        }
    }

    public Skill CopySkill { get; set; }
    public bool HandSkillLive { get; set; }
    public bool SkillLockMove { get; set; }
    public bool Blocked { get; set; }
    public bool OnScene { get; set; }
    public bool TutorialLock { get; set; }
    public virtual bool BeforeSwapCells()
    {
        return false;
    }
    public virtual void ActivateBooster()
    {

    }
    public virtual bool CellPress(MatchCell cell)
    {
        return false;
    }

    public virtual void Reset()
    {
        // Guards against Level 0 or a Level beyond Levels before the 1-based lookup. Reset also
        // drops all OnExecute subscribers.
        if (Level > 0 && Level <= Levels.Count)
        {
            Levels[Level - 1].MoveLimitCount = 0;
        }
        OnExecute = null;
    }

    public virtual void AddExtraCount()
    {
        // Adds one charge only while the count is below MaxCount.
        if (Count.Value < MaxCount)
        {
            Count.Add(1, true);
        }
    }
    public virtual void FirstOpenSkillCount()
    {
        // Booster and power-up types become unblocked on first open. The free count is then set to
        // DefaultAmount, replacing any previous free count.
        if (SkillType != SkillsType.Skill)
        {
            Blocked = false;
        }
        Count.Free = DefaultAmount;
        SingletonBehaviour<GameGlobals>.Instance.Skills.Flush();
    }
    public virtual void ButtonBusterPress()
    {
       // With at least one charge, each press flips BoosterActive.
       if (Count.Value < 1)
       {
           return;
       }
       if (SingletonBehaviour<GameGlobals>.Instance.Skills != null)
       {
           BoosterActive = !BoosterActive;                
       }        
    }

    public virtual bool ButtonPress()
    {
        if (SingletonBehaviour<GameGlobals>.Instance.Skills.WaitForAction)
        {
            return false;
        }

        // A skill with no charges can still be pressed while HandSkillLive is set.
        if (Count.Value <= 0 && !HandSkillLive)
        {
            return false;
        }

        if (SingletonBehaviour<GameGlobals>.Instance.Skills != null)
        {            
            // Pressing an inactive skill makes it ActiveSkill, and pressing the active one clears
            // it. Both branches return false.
            if (SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill != this)
            {
                SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = this;
                SingletonBehaviour<SoundManager>.Instance.StopSoundByID("matchActiveSkill");
                return false;
            }
            SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;
            SingletonBehaviour<SoundManager>.Instance.StopSoundByID("matchActiveSkill");            
            return false;
        }

        SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = this;
        return true;
    }
    protected bool CheckApplyBlockers(MatchCell cell, bool efError = true)
    {

        // Null and empty cells count as blocked whatever the Scenario, so callers treat them as
        // rejected.
        if (cell == null || cell.Elements.Count == 0)
        {
            return true;
        }

        if (Scenario == ScenarioType.None)
        {
            return false;
        }

        // Level 0 falls back to the first level's list. Example: with ApplyList {4}, a cell
        // containing element 4 returns true and, when efError is set, plays the error effect.
        foreach (var elementId in Level != 0 ? Levels[Level-1].ApplyList : Levels[0].ApplyList)
        {
            if (cell.Contains(elementId))
            {
                if (efError)
                {
                    SingletonBehaviour<GameGlobals>.Instance.Skills.EffectError(Id, cell);
                }
                return true;
            }            
        }

        return false;
    }
    protected bool CheckUseBlockers(MatchCell cell, bool efError = false)
    {
        if (cell == null)
        {
            return true;
        }
        // Use blockers apply only under BlockersApplyAndUse, and by default no error effect is
        // shown.
        if (Scenario != ScenarioType.BlockersApplyAndUse)
        {
            return false;
        }

        foreach (var elementId in Level != 0 ? Levels[Level-1].UseList : Levels[0].UseList)
        {
            if (cell.Contains(elementId))
            {
                if (efError)
                {
                    SingletonBehaviour<GameGlobals>.Instance.Skills.EffectError(Id, cell);
                }
                return true;
            }            
        }

        return false;
    }
	/// <summary>
	/// Only an activated passive skill acts. Each attack whose ElementId is in ActivateElements
	/// fires OnAction and is removed from the caller's list. The loop stops once the counter
	/// exceeds Level - 1, so Level 2 handles at most two attacks and Level 0 still handles one.
	/// </summary>
	public virtual void MonsterAtak(List<MonsterRule.FallbackInfo> infos)
	{
	    if (!Passive)
	    {
	        return;
	    }

	    if (PassiveParameters == null || !PassiveParameters.IsActivate)
	    {
	        return;
	    }

	    var noUseElements = new List<MonsterRule.FallbackInfo>();
	    var counter = 0;

        foreach (var info in infos)
        {
            if (!PassiveParameters.ActivateElements.Contains(info.ElementId))
            {

                continue;
            }

            noUseElements.Add(info);
            counter++;

            if (OnAction != null)
            {
                OnAction(info);
            }

            if (counter > Level - 1)
            {
                break;
            }
        }

        // Removal waits until after the scan, because changing infos inside its foreach would
        // throw.
        foreach (var element in noUseElements)
	    {
	        infos.Remove(element);
	    }
    }
    public void OnDestroyElement(Vector3 start, int elementId)
    {
        if (PassiveParameters == null)
        {
            return;    
        } 

        // Ignores the element when the skill is already charged, when the id is not a charging
        // element, or when the count is already full.
        if (PassiveParameters.IsActivate || PassiveParameters.ChargindElements.All(ch => ch != elementId) || PassiveParameters.CollectedElementCount >= PassiveParameters.ChargindElementCount)
        {
            return;
        }

        PassiveParameters.CollectedElementCount += 1;

        // Example: with ChargindElementCount 3, the third matching destroy sets IsActivate, clamps
        // the count to 3 and fires OnChargingComplete at once.
        if (PassiveParameters.CollectedElementCount >= PassiveParameters.ChargindElementCount)
        {            
            PassiveParameters.IsActivate = true;
            PassiveParameters.CollectedElementCount = PassiveParameters.ChargindElementCount;

            if (OnChargingComplete != null)
            {
                OnChargingComplete();
            }
        }

        // The GoFruitTo animation starts for each counted element, and OnCharging fires only when
        // its tween completes. For the last element, OnCharging therefore comes after
        // OnChargingComplete.
        SingletonBehaviour<GameGlobals>.Instance.LevelMain.GoFruitTo(start, InitialPosition, elementId).OnComplete(() =>
        {
            if (OnCharging != null)
            {
                OnCharging();
            }
		});
    }
}

public class SkillPrice
{
    public bool LevelUP;
    public bool Special;
    public float ActionTimer;
    public string MarketingText;
    public int ItemCount;
    public int Price;
}

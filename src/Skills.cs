/*
 * Loads every Skill prefab from the "skills/" resources folder into Pool, restores each non-None
 * skill's free and purchased counts, level and blocked flag from the profile store, and writes the
 * same keys back in Flush, which then passes the whole pool to the DB sync. Between loading and
 * saving, the class sends input (button and cell presses, user moves, monster attacks, destroyed
 * elements) to the skills that qualify, filtering by OnScene, Passive, Level, Blocked and count.
 * It reports state changes through events that other code subscribes to. Initialize must run
 * before any lookup can find a skill, and most count and level changes end in Flush, so they are
 * saved at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;
using UnityEngine.Serialization;

public class Skills
{
	[SerializeField]
	public List<Skill> Pool = new List<Skill>();
    /// <summary>
    /// Plain delegate, not an event; ButtonPress calls it after every press that gets past
    /// WaitForAction and the tutorial lock, whether or not the skill acted.
    /// </summary>
    public Action OnTutorialSelectedSkill;
    readonly List<Skill> LockedSkills = new List<Skill>();
    public event Action<Skill> OnPolimorfSkill;
	public event Action<string, Skill> OnUserMove;
    public event Action<string, Skill> OnUpdateSkill;
	public event Action<string, Sprite> OnSetPicture;
	public event Action<string, int> OnGameStepCount;
    public event Action<string> OnOpenedSkill;
    public event Action<string> OnSkillDeactive;
	public event Action<string> OnSkillActivate;
	public event Action<string> OnActivateBooster;
    public event Action<string> OnClearBooster;
	public event Func<string, Sprite> OnGetPicture;
    public event Action<string, MatchCell> OnErrorEffect;
    public event Action<string, MatchCell> OnMagicWandEffect;
    public event Action<string, List<MatchCell>> OnPowerBoostEffect;
    public event Action<string> OnPowerBoostComplete;
    /// <summary>
    /// While true, ButtonPress drops every press, including the tutorial callback.
    /// </summary>
    public bool WaitForAction { get; set; }

	/// <summary>
	/// Subscribers to OnUserMove, OnPolimorfSkill, OnOpenedSkill, the booster events,
	/// OnPowerBoostComplete and OnTutorialSelectedSkill are not cleared here and stay across
	/// levels.
	/// </summary>
	public void ResetToNewLevel()
    {
		foreach (var skill in Pool)
        {
            skill.Reset();
        }
        OnUpdateSkill = null;
        OnSetPicture = null;
        OnGetPicture = null;
        OnSkillDeactive = null;
        OnSkillActivate = null;
        OnGameStepCount = null;
        // OnSkillDeactive is already null at this point, so clearing the active skill raises no
        // deactivation event.
        ActiveSkill = null;
        OnErrorEffect = null;
        OnMagicWandEffect = null;
        OnPowerBoostEffect = null;
    }

    /// <summary>
    /// Pool is appended to and never cleared, so a second call adds every prefab again.
    /// </summary>
    public void Initialize()
    {
        var objects = Resources.LoadAll("skills/");
		if (objects == null || objects.Length == 0)
			return;
		
        // LoadAll returns every asset in the folder; OfType skips anything that is not a
        // GameObject, and prefabs without a Skill component are dropped.
        foreach (var skillPrefab in objects.OfType<GameObject>())
        {
            var skill = skillPrefab.GetComponent<Skill>();

            // Skills of type None still join the pool, but they keep their prefab values because
            // no profile keys are read for them.
            if (skill != null)
                Pool.Add(skill);
            if (skill != null && skill.SkillType != SkillsType.None)
            {
                // -1 is the default for a missing key and marks "never saved". Example: with no
                // stored keys, Free = DefaultAmount, Purchased = 0 and Level keeps its prefab
                // value.
                var storedPurchased = GameGlobals.Instance.Profiles.GetInt("skill_count_purchased" + skill.Id, -1);
                var storedFree = GameGlobals.Instance.Profiles.GetInt("skill_count_free" + skill.Id, -1);
                var storedLevel = GameGlobals.Instance.Profiles.GetInt("skill_level" + skill.Id, -1);
                if (storedFree > -1)
                    skill.Count.Free = storedFree;
                else
                    skill.Count.Free = skill.DefaultAmount;

                if (storedPurchased > -1)
                    skill.Count.Purchased = storedPurchased;
                else
                    skill.Count.Purchased = 0;

                if (storedLevel > -1)
                    skill.Level = storedLevel;

                // A skill that was never saved starts blocked.
                skill.Blocked = GameGlobals.Instance.Profiles.GetBool("skill_blocked" + skill.Id, true);
            }
        }
    }

	/// <summary>
	/// Uses the same key prefixes as Initialize so the next load reads these values back; None
	/// skills are skipped on both sides, but the DB sync still receives the full pool.
	/// </summary>
	public void Flush()
	{
		foreach (var skill in Pool) {
			if (skill.SkillType == SkillsType.None)
				continue;
			
			GameGlobals.Instance.Profiles.Set ("skill_count_free" + skill.Id, skill.Count.Free);
            GameGlobals.Instance.Profiles.Set("skill_count_purchased" + skill.Id, skill.Count.Purchased);
            GameGlobals.Instance.Profiles.Set("skill_level" + skill.Id, skill.Level);
			GameGlobals.Instance.Profiles.Set("skill_blocked" + skill.Id, skill.Blocked);
		}
		Integration.Instance.DB.SyncSkills (Pool);
	}

    /// <summary>
    /// Returns the first skill with that id, or null; if two ids are the same, the later one can
    /// never be found.
    /// </summary>
    public Skill Get(string id) => Pool.FirstOrDefault(skl => skl.Id == id);
    
    /// <summary>
    /// Keeps pool order, while the booster and powerup lists below are sorted by Index.
    /// </summary>
    public List<Skill> GetAllSkills() => Pool.Where(skl => skl.SkillType == SkillsType.Skill).ToList();
    public List<Skill> GetAllBooster()
    {
        var result = Pool.Where(skl => skl.SkillType == SkillsType.Booster).ToList();
        result.Sort((sk1, sk2) => sk1.Index.CompareTo(sk2.Index));
        return result;
    }
    public List<Skill> GetAllPowerup()
    {
        var result = Pool.Where(skl => skl.SkillType == SkillsType.Powerup).ToList();
        result.Sort((sk1, sk2) => sk1.Index.CompareTo(sk2.Index));
        return result;
    }

    /// <summary>
    /// The flag is reset only when OnClearBooster has a subscriber; with none, BoosterActive keeps
    /// its value. Default and off-scene skills are skipped.
    /// </summary>
    public void ClearActiveBooster()
    {
        foreach (var skill in Pool)
        {
            if (skill.IsDefault || !skill.OnScene) continue;
            if (skill.SkillType == SkillsType.Booster)
            {
                if (OnClearBooster != null)
                {
                    skill.BoosterActive = false;
                    OnClearBooster(skill.Id);
                }
            }
        }
    }
	/// <summary>
	/// As in ClearActiveBooster, the press is applied only when someone listens to
	/// OnActivateBooster.
	/// </summary>
	public void ActiveBooster(string id)
	{
		foreach (var skill in Pool)
		{
            if (skill.IsDefault || !skill.OnScene) continue;
            if (skill.Id == id)
			{
				if (OnActivateBooster != null)
				{
                    skill.ButtonBusterPress();
                    OnActivateBooster(skill.Id);
				}
			}
		}
	}

    Skill _activeSkill;
    /// <summary>
    /// Assigning the skill that is already active does nothing, so the usage counter is not bumped
    /// twice. Order: announce deactivation of the old skill, store, announce the new one.
    /// LevelUsedSkills and analytics change only when OnSkillActivate has a subscriber; assigning
    /// null just deactivates.
    /// </summary>
    public Skill ActiveSkill
    {
        get { return _activeSkill; }
        set 
        { 
            if (_activeSkill != null && _activeSkill == value) return; 

            if (_activeSkill != null && OnSkillDeactive != null)
                OnSkillDeactive(_activeSkill.Id);

            _activeSkill = value;

            if (_activeSkill != null && OnSkillActivate != null)
            {
                OnSkillActivate(_activeSkill.Id);
                GameGlobals.Instance.LevelUsedSkills++;
                AnalyticsController.Instance.EventSkillUsed(
                    _activeSkill.Id, 
                    true, 
                    GameGlobals.Instance.CurrentLevelIndex);
            }
        }
    }

	/// <summary>
	/// Sends CopySkill when one exists, otherwise the skill itself, then flushes even if nothing
	/// listened.
	/// </summary>
	public void UpdateSkills() 
    {
        foreach (var skill in Pool) {
            if (skill.IsDefault || !skill.OnScene)
				continue;

			if (OnUpdateSkill != null)
                OnUpdateSkill(skill.Id, skill.CopySkill ?? skill);
		}
		Flush ();
	}

	/// <summary>
	/// Only a skill with at least one charge is reported. The level index is 1-based: Level 0 and
	/// Level 1 both read Levels[0], and Level 3 reads Levels[2].
	/// </summary>
	public void UpdateGamStep(string id)
	{
        var skill = Pool.FirstOrDefault(skl => skl.Id == id && skl.Count.Value > 0);
        if (skill == null) return;

        if (OnGameStepCount != null)
			OnGameStepCount(id, skill.Levels[skill.Level == 0 ? skill.Level : skill.Level - 1].MoveLimitCount);
	}

    /// <summary>
    /// Leaves only skillid usable. With the default null argument, no skill with a non-null Id
    /// matches, so every non-None skill gets locked.
    /// </summary>
    public void LockForTutorialSkills(string skillid = null)
    {
        foreach (var skill in Pool)
        {
            if (skill != null)
            {
                if (skill.SkillType == SkillsType.None) continue; 

                if (skill.Id == skillid)
                {
                    // Overwrites Free with 1 rather than adding, so the tutorial skill has exactly
                    // one charge; UpdateSkill then reports and flushes it.
                    if (skill.Count.Value < 1)
                    {
                        skill.Count.Free = 1;
                        UpdateSkill(skill.Id, skill);
                    }
                    skill.TutorialLock = false;
                }
                else
                    skill.TutorialLock = true;
            }
        }
    }

    /// <summary>
    /// Clears the lock on every pool entry, including None skills that LockForTutorialSkills
    /// skipped.
    /// </summary>
    public void UNLockForTutorialSkills()
    {
        foreach (var skill in Pool)
        {
            if (skill != null)
            {
                if (skill.TutorialLock) skill.TutorialLock = false;
            }
        }
    }

	/// <summary>
	/// The checks run in this order: WaitForAction drops everything, a tutorial-locked skill is
	/// ignored silently, and an unknown id or a passive skill raises only the tutorial callback.
	/// Otherwise the skill handles the press and then the callback runs.
	/// </summary>
	public void ButtonPress(string skillid)
	{
		if (WaitForAction)
			return;

		var skill = Get(skillid);
        if (skill != null && skill.TutorialLock)
            return;
        if (skill == null || skill.Passive)
        {
            if (OnTutorialSelectedSkill != null)
                OnTutorialSelectedSkill();
            return;
        }    
		skill.ButtonPress();
        if (OnTutorialSelectedSkill != null)
            OnTutorialSelectedSkill();
	}

	public bool CellPress(MatchCell cell)
	{
        // Short-circuits to false without calling the skill when there is no active skill, the
        // cell is null or the cell is frozen; otherwise returns the skill's own answer.
        return ActiveSkill != null && cell != null && !cell.Freeze && ActiveSkill.CellPress(cell);
	}

	public void MonsterAtak(List<MonsterRule.FallbackInfo> infos)
	{
		foreach (var skill in Pool)
		{
			// Only passive skills on the scene receive monster attacks.
			if (!skill.OnScene || !skill.Passive)
				continue;

			skill.MonsterAtak(infos);
		}
    }

    public void OnDestroyElement(Vector3 start, int elementId)
    {
        foreach (var skill in Pool)
        {
            if (!skill.OnScene)
                continue;
            // A passive skill reacts only when it is on the scene, has a nonzero level and is not
            // blocked.
            if (!skill.Passive || skill.Level == 0 || skill.Blocked)
                continue;
            skill.OnDestroyElement(start, elementId);
        }
    }

    public void BeforeSwapCells()
    {
		foreach (var skill in Pool)
		{
			if (!skill.OnScene)
				continue;
            // Unlike the two handlers above, this one ignores Passive and requires a positive
            // count.
            if (skill.Count.Value > 0)
                skill.BeforeSwapCells();
        }
    }
    /// <summary>
    /// Sets Free back to DefaultAmount rather than adding to it, unblocks the skill and saves.
    /// </summary>
    public void AddSkillByName(string id)
	{
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);

        skill.Count.Free = skill.DefaultAmount;
		skill.Blocked = false;

		Flush();
	}

    public void OpenSkill(string id)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);
        if (skill == null) return;

        // Level becomes 1 whatever it was before, which selects Levels[0].
        skill.OnScene = true;
        skill.Blocked = false;
        skill.Level = 1;
        if (OnUpdateSkill != null)
            OnUpdateSkill(skill.Id, skill);
		if (OnOpenedSkill != null)
			OnOpenedSkill(skill.Id);
		Flush();
    }

    /// <summary>
    /// Looks the skill up by id and reports its copy when one exists; mSkill is not read.
    /// </summary>
    public void UpdateSkill(string id, Skill mSkill)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);
        if (skill == null) return;
		if (skill.CopySkill != null)
			OnUpdateSkill(skill.Id, skill.CopySkill);
		else
			OnUpdateSkill(skill.Id, skill);
		Flush();
    }

	public void IncreaceCount(string id, int count = 1, bool isFree=true)
	{
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);
        if (skill == null) return;

        // Reports the skill itself, not its CopySkill, unlike DecreaceCount.
        skill.Count.Add (count, isFree);
		if (OnUpdateSkill != null)
			OnUpdateSkill (id, skill);
		Flush ();
	}

	public void DecreaceCount(string id, int count = 1)
	{
        // A skill already at zero is not found, so the call does nothing and nothing is saved.
        var skill = Pool.FirstOrDefault(skl => skl.Id == id && skl.Count.Value > 0);
        if (skill == null) return;

        skill.Count.Sub(count);
		if (skill.CopySkill != null)
			OnUpdateSkill (skill.Id, skill.CopySkill);
		else
			OnUpdateSkill (skill.Id, skill);
		Flush ();
	}

	public void SetPicture(string id, Sprite sprite)
	{
		if (OnSetPicture != null)
			OnSetPicture (id, sprite);
	}

	public Sprite GetPicture(string skill)
	{
        // With several subscribers, a multicast Func returns the last handler's result; with none,
        // the result is null.
        return OnGetPicture == null ? null : OnGetPicture(skill);
    }

    public void UpdateLevelAllSkills(int level)
    {
        // Sets every pool entry, raises no event and does not flush, so the change is saved only
        // by a later Flush.
        foreach(var skill in Pool) skill.Level = level;
    }

    public void IncreaceLevel(string id, int level=1)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);
        if (skill == null) return;

        skill.Level += level;

        if (OnUpdateSkill != null)
            OnUpdateSkill(id, skill);
		Flush ();
    }

	/// <summary>
	/// For each on-scene skill, works on CopySkill when set and otherwise on the skill, using the
	/// entry Levels[max(Level,1)-1]. Counting applies only when that entry is not MoveUnlimit and
	/// MoveLimitCount is above -1. A set SkillLockMove skips one move and is then cleared.
	/// </summary>
	public void UserMove()
	{
		foreach(var skill in Pool)
		{
            if (!skill.OnScene) continue;
            if (skill.CopySkill != null)
            {
                if (!skill.CopySkill.Levels[skill.CopySkill.Level <= 0 ? 0 : skill.CopySkill.Level - 1].MoveUnlimit)
                {
                    if (skill.CopySkill.Levels[skill.CopySkill.Level <= 0 ? 0 : skill.CopySkill.Level - 1].MoveLimitCount > -1)
                    {
                        if (!skill.CopySkill.SkillLockMove)
                        {
                            // Decrements the stored level entry itself. Example: with
                            // MoveLimitCount 1, it drops to 0, OnUserMove is raised, and since 0 <
                            // 1 the skill is reset.
                            skill.CopySkill.Levels[skill.CopySkill.Level <= 0 ? 0 : skill.CopySkill.Level - 1].MoveLimitCount--;
                            OnUserMove(skill.Id, skill.CopySkill);
                            if (skill.CopySkill.Levels[skill.CopySkill.Level <= 0 ? 0 : skill.CopySkill.Level - 1].MoveLimitCount < 1)
                            {
                                // Reset is called on the original skill, not on the copy being
                                // counted.
                                skill.Reset();
                            }
                        }
                        skill.CopySkill.SkillLockMove = false;
                    }
                }
            }
            else
            {
                if (!skill.Levels[skill.Level <= 0 ? 0 : skill.Level - 1].MoveUnlimit)
                {
                    if (skill.Levels[skill.Level <= 0 ? 0 : skill.Level - 1].MoveLimitCount > -1)
                    {
                        if (!skill.SkillLockMove)
                        {
                            skill.Levels[skill.Level <= 0 ? 0 : skill.Level - 1].MoveLimitCount--;
                            OnUserMove(skill.Id, skill);
                            if (skill.Levels[skill.Level <= 0 ? 0 : skill.Level - 1].MoveLimitCount < 1)
                            {
                                skill.Reset();
                            }
                        }
                        skill.SkillLockMove = false;
                    }
                }
            }
		}
	}

	/// <summary>
	/// Raises OnUserMove with the current state and leaves the counters unchanged.
	/// </summary>
	public void UserMoveClear(string id)
	{
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);
        if (skill == null || !skill.OnScene) return;

        if (skill.CopySkill != null)
            OnUserMove(skill.Id, skill.CopySkill);
        else
            OnUserMove(skill.Id, skill);
    }

    /// <summary>
    /// Announces the polymorph first, then raises the move event for the same skill.
    /// </summary>
    public void ActivateFairyTiles(Skill polimorfSkill)
    {
        OnPolimorfSkill(polimorfSkill);
        OnUserMove(polimorfSkill.Id, polimorfSkill);
    }

    public void BackFairyTiles(string id)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);

        if (skill == null || !skill.OnScene || skill.CopySkill == null)
            return;

        // Hands the copy back through OnPolimorfSkill, then clears it, so UserMove and updates use
        // the skill's own state again.
        OnPolimorfSkill(skill.CopySkill);
        skill.CopySkill = null;
    }
    /// <summary>
    /// Raises the activation event directly, bypassing ActiveSkill, so LevelUsedSkills and
    /// analytics are not touched.
    /// </summary>
    public void HandModeActivationSkill(string id)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);

        if (skill == null || !skill.OnScene)
            return;

        if (OnSkillActivate != null)
            OnSkillActivate(id);
    }
    /// <summary>
    /// Raises the deactivation event without changing ActiveSkill.
    /// </summary>
    public void HandModeDictivationSkill(string id)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);

        if (skill == null || !skill.OnScene)
            return;

        if (OnSkillDeactive != null)
            OnSkillDeactive(id);
    }

    /// <summary>
    /// Like the other effect relays below, passes the call on only for a known, on-scene skill that
    /// has a subscriber.
    /// </summary>
    public void EffectError(string id, MatchCell cell)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);

        if (skill == null || !skill.OnScene)
            return;

        if (OnErrorEffect != null)
            OnErrorEffect(id, cell);
    }

    public void EffectMagicWand(string id, MatchCell cell)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);

        if (skill == null || !skill.OnScene)
            return;

        if (OnMagicWandEffect != null)
            OnMagicWandEffect(id, cell);
    }

    public void EffectHandSkill(string id, MatchCell cell)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);

        if (skill == null || !skill.OnScene)
            return;
        
    }

    /// <summary>
    /// Forwards the cell list unchanged to OnPowerBoostEffect.
    /// </summary>
    public void SwapBoost(string id, List<MatchCell> _quad)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);

        if (skill == null || !skill.OnScene)
            return;

        if (OnPowerBoostEffect != null)
            OnPowerBoostEffect(id, _quad);
    }

    public void SwapBoostComplete(string id)
    {
        var skill = Pool.FirstOrDefault(skl => skl.Id == id);

        if (skill == null || !skill.OnScene)
            return;

        if (OnPowerBoostComplete != null)
            OnPowerBoostComplete(id);
    }

    /// <summary>
    /// Goes through boosters in Index order that are flagged active and still have charges.
    /// Booster5Moves spends one charge through DecreaceCount, which saves, before activating; the
    /// bomb and pineapple boosters activate without spending a charge here. Each handled booster
    /// has its flag cleared so it does not fire again, while other ids keep theirs.
    /// </summary>
    public void AddBustersInGame()
    {
        foreach(var skill in GetAllBooster())
        {
            if (skill.BoosterActive && skill.Count.Value > 0)
            {
                switch(skill.Id)
                {
                    case "Booster5Moves":
                        DecreaceCount(skill.Id, 1);
                        skill.ActivateBooster();
                        skill.BoosterActive = false;
                        break;
                    case "BoosterBomb":
                    case "BoosterPineaple":
                        skill.ActivateBooster();
                        skill.BoosterActive = false;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}

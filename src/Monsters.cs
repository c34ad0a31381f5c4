/*
 * Runs the monsters of a match-3 level. Initialize collects the level's Monster components, hides
 * them, keeps the boss aside and queues the rest; ShowFirstly then puts the boss, or up to three
 * queued monsters, into fixed slots. Each frame Update sometimes slides the next queued monster
 * briefly into view and removes killed monsters once their death animation flags them, refilling
 * the freed slot from the queue or re-centring the survivors. OnDestroyElement sends each
 * destroyed board element to exactly one active monster and sets the current skill's move lock
 * depending on whether the hit was native. SetAnyDamageMonsters turns a skill's damage override on
 * and off for every active and queued monster.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System.Collections;
using System.Linq;
using Farfalla;
using Match3;
using Spine;
using AnimationState = Spine.AnimationState;
using Debug = UnityEngine.Debug;
using Event = Spine.Event;
using Random = UnityEngine.Random;

public class Monsters : Addon
{
    /// <summary>
    /// Boss placement; CreateBoss only reads index 1 of these arrays.
    /// </summary>
    readonly float[] PositionsX = { -1.52f, 0,     1.12f };
    readonly float[] PositionsY = {  2.4f, 2.4f, 2.4f };

    /// <summary>
    /// Slot positions for queued monsters, indexed by SlotIndex 0, 1 and 2 from left to right; only
    /// X is tweened by SetSlot, so Y stays as CreateMonster set it.
    /// </summary>
    readonly float[] PositionsX1Monsters = { -1.66f, 0, 1.5f };
    readonly float[] PositionsYMonsters  = { 2.3f, 2.3f, 2.3f };

    /// <summary>
    /// ShowLeft slides a queued monster from the start point to the end point and back; both uses
    /// of the start point are shifted left by half the monster's width.
    /// </summary>
    readonly Vector3 WhowStartPos = new Vector3(3.8f, 2.4f, 0f);
    readonly Vector3 WhowEndPos   = new Vector3(2f, 2.3f, 0f);

    /// <summary>
    /// Active holds monsters in play, including the boss once created; MonstersQueue keeps waiting
    /// monsters in the order GetComponentsInChildren returned them.
    /// </summary>
    public readonly List<Monster> Active = new List<Monster>();
    public readonly Queue<Monster> MonstersQueue = new Queue<Monster>();

    public Monster Boss;
    /// <summary>
    /// Lets only the first shake event through while boss damage is between half and nine tenths of
    /// its health.
    /// </summary>
    bool BossShake;
    public bool IsAllKilled
    {
        get
        {
            //monstr
            if(MonstersQueue.Count > 0)
                return false;

            if(Active.Count == 0)
                return true;

            // An empty queue plus an empty Active list also counts as all killed.
            return Active.All(t => t == null || t.IsKilled);
        }
    }

    public bool AnyFeedback
    {
        get
        {
            // InFeedback is counted down in Update and may go negative, so only positive values
            // count.
            return Active.Any(mst => mst != null && !mst.IsKilled && mst.InFeedback > 0);
        }
    }

    /// <summary>
    /// Number of Monster components found by Initialize, including the boss and monsters whose
    /// range is neither Boss, Minion nor Leader.
    /// </summary>
    public int Count
    {
        get;
        private set;
    }

    /// <summary>
    /// Seconds before the first peek; later pauses are drawn between 30% and 100% of this, 4.5 to
    /// 15 seconds.
    /// </summary>
    private readonly float ShowLeftMonsterMaxPause = 15f;
    private float ShowLeftMonsterPause
    {
        get;
        set;
    }

    private Sequence ShowLeftSequence
    {
        get;
        set;
    }

    public static bool DoFidback { get; set; }

    private bool AnyDamage
    {
        get;
        set;
    }
    
    /// <summary>
    /// Skill whose SkillLockMove OnDestroyElement sets; stored when SetAnyDamageMonsters activates
    /// and cleared when it deactivates.
    /// </summary>
    private string SkillName
    {
        get;
        set;
    }

    /// <summary>
    /// Holds the element id of the last non-native hit and is reset to -1000 after a native hit.
    /// </summary>
    private int usedElementiD = -1000;
    /// <summary>
    /// Set only for a lone damaged monster: true when every native damage element key equals the
    /// destroyed element, and also true when that monster has none.
    /// </summary>
    private bool nativeDagamages;
    
    public override void Initialize(AddonManager manager, MatchLevel level)
    {
        base.Initialize(manager, level);

        // Clears monsters left from a previous level before collecting the new ones.
        Active.ForEach(mst => DestroyImmediate(mst.gameObject));
        Active.Clear();

        while(MonstersQueue.Count > 0)
        {
            var mst = MonstersQueue.Dequeue();
            Destroy(mst.gameObject);

            Resources.UnloadAsset(mst);
        }

        if(Boss != null)
        {
            Destroy(Boss.gameObject);

            Resources.UnloadAsset(Boss);
        }

        AnyDamage = false;

        // Without the includeInactive argument only monsters on active objects are found, so the
        // monsters must still be active here; they are hidden only after Initialize.
        var monsters = Level.GetComponentsInChildren<Monster>();
        Count = monsters.Length;
        foreach(var monster in monsters)
        {
            if(monster == null)
                continue;

            // Initialized while still active, so that it finds the parts of the bar it adds.
            monster.Initialize();
            monster.gameObject.SetActive(false);

            // Monsters with any other range are counted but neither queued nor made boss.
            switch(monster.Range)
            {
            case Monster.MonsterRangeType.Boss:
                Boss = monster;
                // Worked thresholds for Health 100: at damage 40 nothing shakes, at 60 the first
                // shake event passes and later ones are dropped, at 95 every shake event passes.
                monster.Animation.state.Event += (state, index, @event) =>
                {
                    if(Boss.CurrentDamage < Boss.Health / 2)
                        return;

                    if(Boss.CurrentDamage < Boss.Health * 9 / 10)
                    {
                        if(BossShake)
                            return;

                        BossShake = true;
                    }

                    // Reads the animation on track 0; a shake during "spit" passes true to
                    // CameraShake, any other animation passes false.
                    string animationName = state.GetCurrent(0).Animation.name;
                    if(@event.Data.Name == "shake")
                    {
                        if(animationName == "spit")
                        {
                            GameGlobals.Instance.CurrentLevel.CameraShake(true);
                        }
                        else
                        {
                            GameGlobals.Instance.CurrentLevel.CameraShake(false);
                        }
                    }
                };
                break;

            case Monster.MonsterRangeType.Minion:
                MonstersQueue.Enqueue(monster);
                break;

            case Monster.MonsterRangeType.Leader:
                MonstersQueue.Enqueue(monster);
                break;
            }
        }

        // Restarts the countdown to the first peek at the full pause.
        ShowLeftMonsterPause = this.ShowLeftMonsterMaxPause;
    }

    public void Update()
    {
        if(MonstersQueue.Count > 0)
        {
            ShowLeftMonsterPause -= Time.deltaTime;
            if(this.ShowLeftMonsterPause <= 0)
            {
                // The peek repeats only while monsters wait in the queue.
                ShowLeftMonsterPause = RandomHelper.Float(this.ShowLeftMonsterMaxPause * 0.3f, this.ShowLeftMonsterMaxPause);
                ShowLeft();
            }
        }

        //animating monstres
        if(!GameGlobals.Instance.CurrentLevel.Addons.WaitForAction)
        {
            foreach(var monster in Active)
            {
                if(monster.IsKilled)
                {
                    if(monster.ReadyForBurial)
                    {
                        var lmonster = monster;
                        // Cleared at once so the 0.3 s shrink starts only once although Update
                        // runs every frame; removal from Active happens later in the tween
                        // callback, not while this loop enumerates the list.
                        lmonster.ReadyForBurial = false;
                        lmonster.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
                        {
                            Active.Remove(lmonster);
                            Destroy(lmonster.gameObject);

                            //new monster
                            var tween = CreateMonster(0);
                            if(tween != null)
                            {
                                tween.OnComplete(Centralize);
                                return;
                            }

                            tween = CreateMonster(1);
                            if(tween != null)
                            {
                                tween.OnComplete(Centralize);
                                return;
                            }

                            tween = CreateMonster(2);
                            if(tween != null)
                            {
                                tween.OnComplete(Centralize);
                                return;
                            }

                            Centralize();
                        }).Play();
                    }
                    continue;
                }

                // Only living monsters get their feedback time reduced.
                monster.InFeedback -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Returns a new list, active monsters first and then the queue in order; the boss appears only
    /// after it has been added to Active.
    /// </summary>
    public List<Monster> GetAll()
    {
        var timeMonsters = new List<Monster>();
        timeMonsters.AddRange(Active);
        timeMonsters.AddRange(MonstersQueue);

        return timeMonsters;
    }

    void ShowLeft()
    {
        // Peeks without dequeuing, so the same monster is dequeued later by CreateMonster.
        var mst = this.MonstersQueue.Peek();
        var size = SkeletalAnimationTools.GetSize(mst.Animation);

        mst.transform.position = this.WhowStartPos - new Vector3(size.x * 0.5f, 0, 0);
        mst.transform.rotation = Quaternion.identity;
        mst.gameObject.SetActive(true);

        // Both lines reach the MeshRenderer on the monster's own object, so it ends with
        // sortingOrder 5; CreateMonster sets it back to 0.
        mst.gameObject.GetComponent<SkeletonAnimation>().GetComponent<MeshRenderer>().sortingOrder = 1;
        mst.GetComponent<MeshRenderer>().sortingOrder = 5;

        // Shadow and mind children are hidden during the peek and shown again by CreateMonster.
        var shadow = mst.transform.FindChild("Shadow");
        if(shadow != null)
            shadow.gameObject.SetActive(false);

        var mind = mst.transform.FindChild("MonsterMind(Clone)");
        if(mind != null)
            mind.gameObject.SetActive(false);

        // Timeline: move in for 0–0.7 s, tilt to 20° during 0.4–0.9 s, hold at the end point until
        // 1.7 s, slide back during 1.7–2.4 s while tilting back during 1.7–2.0 s; the monster
        // stays active at the start point afterwards.
        ShowLeftSequence = DOTween.Sequence();
        ShowLeftSequence.Append(mst.gameObject.transform.DOMove(this.WhowEndPos, 0.7f));
        ShowLeftSequence.Insert(0.4f, mst.gameObject.transform.DORotate(new Vector3(0f, 0f, 20f), 0.5f));
        ShowLeftSequence.Append(mst.gameObject.transform.DOMove(this.WhowEndPos, 1f));
        ShowLeftSequence.Append(mst.gameObject.transform.DOMove(this.WhowStartPos - new Vector3(size.x * 0.5f, 0, 0), 0.7f));
        ShowLeftSequence.Insert(1.7f, mst.gameObject.transform.DORotate(new Vector3(0f, 0f, 0f), 0.3f));
        ShowLeftSequence.OnComplete(() =>
        {
            this.ShowLeftSequence = null;
        }).Play();
    }

    /// <summary>
    /// Follows the AfterDestroySpawn chain from the destroyed element: if element 4 spawns 7 and
    /// 7's AfterDestroySpawn is negative, the roll is [4, 7], so 4 hits at once and 7 hits 0.2 s
    /// later; a chain id missing from the pool ends the roll.
    /// </summary>
    public void OnDestroyElementRoll(int elementId, MatchCell cell, bool withPause = false, bool nofidback = false)
    {
        var element =
            GameGlobals.Instance.Elements.Pool.FirstOrDefault(
                elm => elm.InternalId == elementId);

        if(element == null)
            return;

        if(element.AfterDestroySpawn < 0)
        {
            OnDestroyElement(elementId, cell, withPause, nofidback);
            return;
        }

        var roll = new List<int>{ element.InternalId };
        while(element.AfterDestroySpawn >= 0)
        {
            element =
                GameGlobals.Instance.Elements.Pool.FirstOrDefault(
                    elm => elm.InternalId == element.AfterDestroySpawn);

            if(element == null)
                break;

            roll.Add(element.InternalId);
        }

        float startTimer = 0;
        foreach(var id in roll)
        {
            if(startTimer > 0)
            {
                // Copied so each delayed callback keeps its own id.
                int lid = id;
                var timebomb = TimeBomb.Create(null, startTimer, "OnDestroyElementRoll");
                timebomb.OnComplete += a =>
                {
                    OnDestroyElement(lid, cell, withPause, nofidback);
                };
            }
            else
            {
                OnDestroyElement(id, cell, withPause, nofidback);
            }

            startTimer += 0.2f;
        }
    }

    /// <summary>
    /// Chooses one monster to take the hit; with rollSpawn it hands off to OnDestroyElementRoll,
    /// which calls back with rollSpawn false.
    /// </summary>
    public void OnDestroyElement(int elementId, MatchCell cell, bool withPause = false, bool nofidback = false, bool rollSpawn = false)
    {
        if(rollSpawn)
        {
            OnDestroyElementRoll(elementId, cell, withPause, nofidback);
            return;
        }

        // Candidates are living, unfinished monsters that accept damage from this element.
        var damagedMonsters = Active.Where(mst => mst != null && !mst.IsKilled && !mst.HasKilled && mst.Damaged(elementId)).ToList();

        if(damagedMonsters.Count == 0)
            return;
        
        if(damagedMonsters.Count == 1)
        {
            nativeDagamages = damagedMonsters[0].GetNativeDamageElements().All(eId => eId.Key == elementId);

            usedElementiD = elementId;
            // A native hit locks the skill's move and resets usedElementiD; a non-native hit
            // unlocks it and records the element.
            Monster monsterNative = damagedMonsters.FirstOrDefault(ms => ms.DamagedNative(elementId));

            if(monsterNative != null)
            {
                usedElementiD = -1000;

                var skill = GameGlobals.Instance.Skills.Get(SkillName);
                if(skill != null)
                    skill.SkillLockMove = true;
            }
            else
            {
                usedElementiD = elementId;

                var skill = GameGlobals.Instance.Skills.Get(SkillName);
                if(skill != null)
                    skill.SkillLockMove = false;
            }

            // This path leaves LastDamageTime unchanged.
            damagedMonsters[0].OnDestroyElement(this, elementId, cell, withPause, nofidback);

            return;
        }

        // Picks the most recently damaged candidate; with times 2.0, 5.5, 5.5 it picks index 1,
        // because a tie keeps the earlier one, and the -1 start lets a time of 0 still win.
        float latestDamageTime = -1f;
        int indx = 0;
        int iter = 0;
        foreach(var monster in damagedMonsters)
        {
            if(monster.LastDamageTime > latestDamageTime)
            {
                latestDamageTime = monster.LastDamageTime;
                indx = iter;
            }
            iter ++;
        }

        var monster2 = damagedMonsters[indx];

        // A candidate that takes native damage overrides the choice by time; the first such one in
        // Active order wins.
        Monster monsterNative2 = damagedMonsters.FirstOrDefault(ms => ms.DamagedNative(elementId));
        if(monsterNative2 != null)
        {
            monster2 = monsterNative2;
            usedElementiD = -1000;

            var skill = GameGlobals.Instance.Skills.Get(SkillName);
            if(skill != null)
                skill.SkillLockMove = true;
        }
        else
        {
            usedElementiD = elementId;

            var skill = GameGlobals.Instance.Skills.Get(SkillName);
            if(skill != null)
                skill.SkillLockMove = false;
        }

        monster2.OnDestroyElement(this, elementId, cell, withPause, nofidback);
        // Stamping the time makes following hits go to the same monster while it still qualifies.
        monster2.LastDamageTime = Time.time;
    }

    /// <summary>
    /// Activate playtime rulez.
    /// </summary>
    /// <param name="cell">cell</param>
    /// <param name="elementId">elementid</param>
    /// <param name="type">rule type</param>
    /// <param name="comboType">combination filter</param>
    public void ActivateRulez(MatchCell cell, int elementId, MonsterRule.RuleType type, MatchLevel.CombinationTypes comboType = MatchLevel.CombinationTypes.Any)
    {
        // Killed or null monsters get no rules.
        foreach(var monster in Active.Where(monster => monster != null && !monster.IsKilled))
        {
            monster.ActivateRulez(cell, elementId, type, comboType);
        }
    }

    /// <summary>
    /// Stores the slot, plays "start" and moves the monster along X to the slot over 2 s; when the
    /// move tween is killed, the next completion of "start" switches to looping "idle" and fires
    /// the monster's OnActive rules.
    /// </summary>
    public Tweener SetSlot(Monster monster, int slot)
    {
        monster.SlotIndex = slot;
        var anim = SkeletalAnimationTools.PlayAnimation(monster.Animation, "start", true);

        var tween = monster.transform.DOMoveX(PositionsX1Monsters[slot], 2.0f).SetEase(Ease.OutSine).Play();
        tween.OnKill( delegate()
        {
            anim.Complete += delegate (AnimationState a, int b, int c)
            {
                monster.Animation.state.SetAnimation(0, "idle", true);

                monster.ActivateRulez(null, 0, MonsterRule.RuleType.OnActive, MatchLevel.CombinationTypes.Any);
            };
        });

        return tween;
    }

    /// <summary>
    /// The boss always takes slot 1. With destination elements it sits at (0.4, 2.5) on ratios
    /// other than 16:9 and at (0, 2.3) on 16:9, otherwise at (0, 2.4). It returns true in every
    /// case.
    /// </summary>
    bool CreateBoss()
    {
        var boss = Boss;
        boss.SlotIndex = 1;
        boss.gameObject.SetActive(true);

        if(GameGlobals.Instance.CurrentLevel.NeedDestinationElementsCount > 0)
        {
            if(GameGlobals.AspectRatio != AspectRatio.AS_16_9)
            {
                boss.gameObject.transform.position = new Vector3(PositionsX[1] + 0.4f, PositionsY[1] + 0.1f);
            }
            else
            {
                boss.gameObject.transform.position = new Vector3(PositionsX[1], PositionsY[1] - 0.1f);
            }
        }
        else
        {
            boss.gameObject.transform.position = new Vector3(PositionsX[1], PositionsY[1]);
        }


        boss.Animation.state.SetAnimation(0, "idle", true);

        boss.ActivateRulez(null, 0, MonsterRule.RuleType.OnActive, MatchLevel.CombinationTypes.Any);

        Active.Add(boss);

        return true;
    }

    /// <summary>
    /// Returns null when nothing waits or the slot is taken; otherwise the next monster enters 6
    /// units right of its slot and SetSlot slides it in.
    /// </summary>
    Tweener CreateMonster(int slotIndex, bool first = false)
    {
        if(MonstersQueue.Count == 0)
            return null;

        if(Active.Any(mst => mst.SlotIndex == slotIndex))
            return null;

        var monster = MonstersQueue.Dequeue();

        //shadow
        var shadow = monster.transform.FindChild("Shadow");
        if(shadow != null)
            shadow.gameObject.SetActive(true);

        //mind
        var mind = monster.transform.FindChild("MonsterMind(Clone)");
        if(mind != null)
            mind.gameObject.SetActive(true);

        if(ShowLeftSequence != null)
        {
            // Kill(true) completes the peek first, so its callback clears ShowLeftSequence before
            // the monster is placed.
            ShowLeftSequence.Kill(true);
        }

        monster.gameObject.SetActive(true);
        monster.transform.position = new Vector3(PositionsX1Monsters[slotIndex] + 6f, PositionsYMonsters[slotIndex]);

        monster.gameObject.GetComponent<MeshRenderer>().sortingOrder = 0;

        Active.Add(monster);

        // The opening placement from ShowFirstly skips the next-monster sound.
        if(!first)
            SoundManager.Instance.PlaySoundByID("matchNextMonster", false);

        return SetSlot(monster, slotIndex);
    }

    /// <summary>
    /// Returns tweener parallel to monster movement animation.
    /// </summary>
    /// <returns>tweener</returns>
    public Tweener ShowFirstly()
    {
        if(MonstersQueue.Count == 0 && Boss == null)
            return null;
        
        //boss
        if(Boss != null)
        {
            CreateBoss();
            return null;
        }

        //monstres
        if(MonstersQueue.Count >= 3)
        {
            CreateMonster(0, true);
            CreateMonster(1, true);
            return CreateMonster(2, true);
        }

        if(MonstersQueue.Count == 2)
        {
            CreateMonster(0, true);
            return CreateMonster(2, true);
        }

        return CreateMonster(1, true);
    }

    /// <summary>
    /// Marks the monster killed once, drops its rules and plays "friendality" and then "friendidle"
    /// where they exist; ReadyForBurial, set at the end, lets Update remove it.
    /// </summary>
    public void OnMonsterKill(Monster monster)
    {
        if(monster == null || monster.IsKilled)
            return;

        monster.IsKilled = true;
        monster.InFeedback = 0;
        monster.Rulez.Clear();
        monster.ExecuterRulez.Clear();

        if(SkeletalAnimationTools.FindAnimation(monster.Animation, "friendality"))
        {
            SoundManager.Instance.PlaySoundByID("matchHappyM", false);

            monster.Animation.state.SetAnimation(0, "friendality", false).Complete += delegate (AnimationState a, int b, int c)
            {
                if(SkeletalAnimationTools.FindAnimation(monster.Animation, "friendidle"))
                {
                    monster.Animation.state.SetAnimation(0, "friendidle", false).Complete += delegate (AnimationState d, int e, int f)
                    {
                        monster.ReadyForBurial = true;
                    };
                }
                else
                {
                    monster.ReadyForBurial = true;
                }
            };
        }
        else
        {
            monster.ReadyForBurial = true;
        }
    }

    /// <summary>
    /// Runs only when nothing is queued and at most two monsters are active. A single living
    /// monster moves to the middle. With two, a living middle monster moves to the empty left slot,
    /// or else to the right, so survivors at 1 and 2 end at 0 and 2.
    /// </summary>
    public void Centralize()
    {
        if(MonstersQueue.Count > 0 || Active.Count > 2)
            return;

        if(Active.Count == 1)
        {
            if(Active[0] != null && !Active[0].IsKilled)
            {
                if(Active[0].SlotIndex != 1)
                    SetSlot(Active[0], 1);
            }

            return;
        }

        var mstr = Active.FirstOrDefault(mst => mst.SlotIndex == 1);
        if(mstr == null || mstr.IsKilled)
            return;

        bool leftSlotEmpty = !Active.Any(mst => mst.SlotIndex == 0);
        SetSlot(mstr, leftSlotEmpty ? 0 : 2);
    }

    #region Rules

    /// <summary>
    /// Activating pushes the percentage onto every active and queued monster; deactivating pops it
    /// from both collections, and a monster moved from the queue to Active meanwhile is still
    /// popped once, being in exactly one of them.
    /// </summary>
    public void SetAnyDamageMonsters(int damagePecent, string skillName, bool activate)
    {
        if(activate)
        {
            SkillName = skillName;

            AnyDamage = true;

            if(Active != null)
            {
                foreach(var mt in Active)
                {
                    mt.PushDamegeValues(damagePecent);
                };
            }

            if(Active != null)
            {
                foreach(var mt in MonstersQueue)
                {
                    mt.PushDamegeValues(damagePecent);
                };
            }

            Debug.Log(">>> Power damage monstrs");
        }
        else
        {
            SkillName = null;

            AnyDamage = false;

            if(Active != null)
            {
                foreach(var mt in Active)
                {
                    mt.PopDamageVelues();
                };
            }

            if(MonstersQueue != null)
            {
                foreach(var mt in MonstersQueue)
                {
                    mt.PopDamageVelues();
                };
            }

            Debug.Log(">>> Default damage monstrs");
        }
    }
    
    #endregion
}

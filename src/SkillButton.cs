/*
 * Shows one Skill as a UI button and plays that skill's visual effects in the level.
 * Initialization stores the model, draws it through UpdateSkillButton and subscribes handlers to
 * the shared GameGlobals Skills events. Each handler first checks that the incoming skill id
 * equals Model.Id, so every button hears every event but reacts only to its own skill.
 * UpdateSkillButton hides all state images and then calls ActiveButtonUpdate and
 * PassiveButtonUpdate, and each of those returns early unless Model.Passive matches its kind. The
 * saved screen type and colour are reused by later redraws. OnDestroy removes the subscriptions,
 * and Update runs FadeController every frame to hide particles while a fade or window covers them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using Zenrevik;
using UnityEngine;
using UnityEngine.UI;
using Match3;
using Button = UnityEngine.UI.Button;

    public class SkillButton : MonoBehaviour
    {
        /// <summary>
        /// Set by Initialization and by every UpdateSkillButton call, and cleared in OnDestroy.
        /// Almost every handler compares its id argument with Model.Id before doing anything.
        /// </summary>
        [HideInInspector]
        public Skill Model { get; set; }

        /// <summary>
        /// Holds the wand spawned by ShowMagicWandEffect until its closing shrink tween destroys
        /// it.
        /// </summary>
        private GameObject MagicWandAnimation;
        private MagicWandEffect _wand;
        /// <summary>
        /// Non-null only while the tutorial fade made by ShowFadeEffect is shown. Diactivate tears
        /// it down and sets it back to null.
        /// </summary>
        private GameObject FadePanel;
        /// <summary>
        /// Non-null while the charge pulse from OnSkillCharging runs. Its completion callback
        /// clears it, so a new pulse cannot start on top of a running one.
        /// </summary>
        private Tweener _chargeTweener;

        /// <summary>
        /// Scene references. UpdateSkillButton hides the active and passive image sets first, then
        /// the two update methods switch on the ones the current state needs.
        /// </summary>
        public GameObject ActiveSkillImage, PasiveSkillImage,
            ActiveLockImage, PassiveLockImage, ActiveEnergyImage,
            PassiveEnergyImage, BoosterBackImage, SkillParticle, SkilPowerPassiveParticle,SkillPowerPassiveAtack, BlockedItem, ActivItem;
        public GameObject Count;
        public GameObject Locker;
        public GameObject TimePanel;

        public Image ItemImage, GroundImage, SkillCharger, LockButton, PlusButton, ApruveBooster;
        public Text ItemCount, StepCounter, Timer, NameSkill, GetItText;

        /// <summary>
        /// Replaced by the particle system of the effect that PlayUnlockSkillEffect1 spawns.
        /// </summary>
        public ParticleSystem SkillUnlockEffect;

        public GameObject DBButtonLevel;

        /// <summary>
        /// Saved by UpdateSkillButton on the non-blocked path. UpdateSkill, PolimorfEffect and
        /// OnFakeSkillUp redraw with these saved values.
        /// </summary>
        private TypeScreen currentIdScreen;
        private Color cColor;

        /// <summary>
        /// A flag is true only while FadeController has hidden that object because it was active
        /// when a fade began. It tells FadeController to show the object again once the fade ends.
        /// </summary>
        private bool bSkillParticle, bSkilPowerPassiveParticle, bSkillPowerPassiveAtack;

        /// <summary>
        /// Raised by OnClickSkillButton with Model.Id. Cleared in OnDestroy.
        /// </summary>
        public event Action<string> OnClickSkill;
        public event Action<string> OnPoweredComplete;

        /// <summary>
        /// Draws a non-passive skill in one of three states chosen by Level. Below 0 the button is
        /// locked with its icon and returns early. At 0 it is locked with the lock button shown.
        /// Above 0 it shows the item count. Passive skills are left to PassiveButtonUpdate.
        /// </summary>
        public void ActiveButtonUpdate()
        {
            if (Model.Passive) return;

            BoosterBackImage.SetActive(false);
            ActiveSkillImage.SetActive(false);

            if (Model.SkillType != SkillsType.Booster)
                ActiveSkillImage.SetActive(true);
            else BoosterBackImage.SetActive(true);

            ActiveLockImage.SetActive(true);

            ActiveEnergyImage.SetActive(true);

            // The negative-level branch returns after its own SetFade, so the count logic below
            // never runs for it.
            if (Model.Level < 0)
            {
                Locker.SetActive(true);
                ActiveLockImage.gameObject.SetActive(true);

                ItemImage.gameObject.SetActive(true);
                Timer.gameObject.SetActive(false);
                LockButton.gameObject.SetActive(false);

                SetFade(1);
                return;
            }
            else if (Model.Level == 0)
            {
                Locker.SetActive(true);
                ItemImage.gameObject.SetActive(false);
                ActiveLockImage.gameObject.SetActive(true);
                Timer.text = string.Empty;
                ItemCount.text = string.Empty;
                LockButton.gameObject.SetActive(true);
            }
            else
            {
                Count.SetActive(true);
                // A positive count shows its number and hides the plus button. For example, a
                // Count.Value of 3 shows "3".
                if (Model.Count.Value > 0)
                {
                    ItemCount.text = Model.Count.Value.ToString(CultureInfo.InvariantCulture);
                    PlusButton.gameObject.SetActive(false);
                    if (ItemCount != null) ItemCount.gameObject.SetActive(true);
                }
                else
                {
                    // At a count of zero or below, both Purchased and Free are reset to 0. The
                    // text then depends on the kind of skill: a hand skill that is live shows "0",
                    // a booster shows "0", and any other skill shows the plus button instead of a
                    // number.
                    Model.Count.Purchased = 0;
                    Model.Count.Free = 0;

                    if (!Model.HandSkillLive)
                    {
                        if (Model.SkillType == SkillsType.Booster)
                        {
                            if (ItemCount != null) ItemCount.gameObject.SetActive(true);
                            ItemCount.text = "0";
                            PlusButton.gameObject.SetActive(false);
                        }
                        else
                        {
                            if (ItemCount != null) ItemCount.text = string.Empty;
                            PlusButton.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        ItemCount.text = "0";
                    }
                }
            }
            SetFade(1);
        }

        /// <summary>
        /// Handler for OnGameStepCount that writes newStep into the step counter when the skill's
        /// current level has a move limit. The level entry is Levels[Level - 1], or Levels[0] at
        /// Level 0, so Level 3 reads Levels[2].
        /// </summary>
        private void ChangeGameStep(string name, int newStep)
        {
            if (Model != null)
                if (name == Model.Id && StepCounter != null)
                {
                    if (!Model.Levels[Model.Level != 0 ? Model.Level - 1 : Model.Level].MoveUnlimit)
                    {
                        // A limit of 0 still shows the counter here; ChangeMoves shows it only for
                        // a limit above 0, so a zero limit is shown on a step change and hidden on
                        // a move.
                        if (Model.Levels[Model.Level != 0 ? Model.Level - 1 : Model.Level].MoveLimitCount > -1)
                        {
                            StepCounter.gameObject.SetActive(true);
                            StepCounter.text = newStep.ToString();
                        }
                    }
                }
        }

        /// <summary>
        /// Spawns the pooled error particle at the cell's position for this skill. Nothing is
        /// spawned if the pool has no ErrorSkill particle.
        /// </summary>
        private void ErrorEffect(string skillid, MatchCell _cell)
        {
            if (Model.Id != skillid) return;
            if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ErrorSkill != null)
            {
                Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ErrorSkill, _cell.transform.position);
            }
        }

        /// <summary>
        /// Loads the wand prefab from Resources, places it on the cell's brick and scales it from 0
        /// to 1 over 0.25s. When that finishes, it waits for the wand's OnExplode. At that point it
        /// explodes the cell, queues extra layers for higher skill levels, shrinks and destroys the
        /// wand, and clears GameGlobals.BlockInput.
        /// </summary>
        private void ShowMagicWandEffect(string skillid, MatchCell _cell)
        {
            if (Model.Id != skillid) return;
            MagicWandAnimation = Instantiate(Resources.Load<GameObject>("skillsanimations/magicwand"));
            MagicWandAnimation.transform.position = _cell.BrickPosition;
                       MagicWandAnimation.transform.localScale = new Vector3(0f, 0f, 0f);
            MagicWandAnimation.transform.DOScale(new Vector3(1f, 1f, 1f), 0.25f).Play().OnComplete(delegate
            {
                _wand = MagicWandAnimation.GetComponent<MagicWandEffect>();
                _wand.OnExplode += () =>
                {
                    MatchElement mG = _cell.Element(FieldLayersType.Gameplay);
                    // Delay before the extra explosions below. It is 0.2s by default, and 0.55s
                    // when the cell's gameplay element destroys with the Around effect.
                    float duration = 0.2f;
                    if (mG != null) if (mG.DestroyEffect == SelfDestroyEffects.Around) duration = 0.55f;

                    _cell.Explode(false);
                    var destroyedObjects = new List<GameObject>();
                    // Level 4 and above queue the Special and LockedVirus elements. Level 3 and
                    // above queue the LockedVirus element only when its family is snowblocker. At
                    // Level 4 a snowblocker is already queued, so the Contains check keeps it from
                    // being exploded twice.
                    if (Model.Level > 3)
                    {
                        MatchElement mS = _cell.Element(FieldLayersType.Special);
                        if (mS != null)
                            destroyedObjects.Add(mS.gameObject);

                        MatchElement mLR = _cell.Element(FieldLayersType.LockedVirus);
                        if (mLR != null)
                            destroyedObjects.Add(mLR.gameObject);
                    }

                    if (Model.Level > 2)
                    {
                        var mShield = _cell.Element(FieldLayersType.LockedVirus);
                        if (mShield != null)
                            if (mShield.Family == "snowblocker" && !destroyedObjects.Contains(mShield.gameObject))
                                destroyedObjects.Add(mShield.gameObject);
                    }

                    if (destroyedObjects.Count > 0)
                    {
                        // After the delay, each queued object is exploded on the cell. This runs
                        // only if the callback receives the cell object.
                        TimeBomb.Create(_cell.gameObject, duration, "mWandPause").OnComplete += cl => {
                            if (cl != null)
                            {
                                var curCell = cl.GetComponent<MatchCell>();
                                foreach (var go in destroyedObjects)
                                {
                                    curCell.ExplodeSimpleInternal(go);
                                }
                            }
                        };
                    }

                    // A YetiFirst element on the LockedVirus layer is passed to SlippingEtty after
                    // the same delay instead of being exploded.
                    var virusElement = _cell.Element(FieldLayersType.LockedVirus);
                    if (virusElement != null)
                        if (virusElement.Family == "YetiFirst")
                            TimeBomb.Create(_cell.gameObject, duration, "mWandPause").OnComplete += cl =>
                            {
                                SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.SlippingEtty(virusElement);
                            };

                   

                    // Closing shrink over 0.25s. Only after the wand is destroyed is BlockInput
                    // set back to false.
                    MagicWandAnimation.transform.DOScale(new Vector3(0f, 0f, 0f), 0.25f).Play().OnComplete(
                        () =>
                        {
                            DestroyImmediate(MagicWandAnimation);
                            SingletonBehaviour<GameGlobals>.Instance.BlockInput = false;
                        });
                                        };
            });
        }

        /// <summary>
        /// Freezes the whole field and spawns the tutorial fade panel, with a mask over each given
        /// cell whose Freeze flag is then cleared. Clicking the fade calls Diactivate before
        /// Model.ButtonPress, so the panel is gone and the field is unfrozen before the skill's
        /// press runs.
        /// </summary>
        private void ShowFadeEffect(string skillid, List<MatchCell> _quad)
        {
            if (Model.Id != skillid) return;

            SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.FreezeField();
            FadePanel = Instantiate(Resources.Load<GameObject>("gui/TutorialPanel"));

            var tPanel = FadePanel.GetComponent<TutorialPanel>();
            tPanel.OnFadeClick += () =>
            {
                Diactivate(Model.Id);
                Model.ButtonPress();
            };
            tPanel.Initialize();
            foreach (var cell in _quad)
            {
                tPanel.AddNewQuadMask(cell.BrickPosition, 0, 0);
                cell.Freeze = false;
            }
        }

        /// <summary>
        /// Also the handler for OnPowerBoostComplete. It acts only while FadePanel exists, so a
        /// second call finds it null and does nothing. UnfreezeField here pairs with the
        /// FreezeField call in ShowFadeEffect.
        /// </summary>
        private void Diactivate(string skillid)
        {
            if (Model == null)
            {
                return;
            }
            if (Model.Id != skillid)
            {
                return;
            }
            if (FadePanel != null)
            {
                SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.UnfreezeField();
                FadePanel.GetComponent<TutorialPanel>().Destroy();
                DestroyImmediate(FadePanel);
                FadePanel = null;
            }
        }

        /// <summary>
        /// Draws a passive skill. Level below 0 and Level 0 match the locked states of
        /// ActiveButtonUpdate and return early. Above 0, the bottom viewer binds the skill's
        /// charging events and shows the charger icon. Other screens hide the time panel and count,
        /// and show the level-up text while the count is below MaxCount. Nothing is drawn without
        /// PassiveParameters.
        /// </summary>
        public void PassiveButtonUpdate()
        {
            if (Model.PassiveParameters == null) return;
            if (!Model.Passive) return;

            PasiveSkillImage.SetActive(true);
            PassiveLockImage.SetActive(false);
            PassiveEnergyImage.SetActive(false);

            if (Model.Level < 0)
            {
                Locker.SetActive(true);
                PassiveLockImage.gameObject.SetActive(true);

                ItemImage.gameObject.SetActive(true);
                Timer.gameObject.SetActive(false);
                LockButton.gameObject.SetActive(false);

                SetFade(1);
                return;
            }

            if (Model.Level == 0)
            {
                Locker.SetActive(true);
                ItemImage.gameObject.SetActive(false);
                GetItText.text = Localization.GetLocalizedString("key_getit");
                PassiveLockImage.gameObject.SetActive(true);

                Timer.text = string.Empty;
                ItemCount.text = string.Empty;
                LockButton.gameObject.SetActive(true);
                return;
            }

            if (currentIdScreen == TypeScreen.DOWN_VIEWER)
            {
                // Dropped first, so a button updated again is not subscribed twice.
                Model.OnCharging -= OnSkillCharging;
                Model.OnChargingComplete -= OnSkillCharged;
                Model.OnAction -= OnSkillAction;
                Model.OnExecute -= ActivateSkill;
                Model.OnCharging += OnSkillCharging;
                Model.OnChargingComplete += OnSkillCharged;
                Model.OnAction += OnSkillAction;
                Model.OnExecute += ActivateSkill;

                // The charger shows the default sprite of the pool element whose InternalId equals
                // the first entry in ChargindElements. It then pops in from scale 0 to 1 over
                // 0.25s.
                SkillCharger.sprite =
                    SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.FirstOrDefault(
                        wp => wp.InternalId == Model.PassiveParameters.ChargindElements[0]).DefaultSprite;
                SkillCharger.transform.localScale = new Vector3(0f, 0f, 0f);
                SkillCharger.transform.DOScale(new Vector3(1f, 1f, 1f), 0.25f).SetEase(Ease.Unset).Play();
            }
            else
            {
                TimePanel.SetActive(false);
                ItemCount.text = string.Empty;
            }

            // Reached only for Level above 0, because both locked states return earlier.
            if (currentIdScreen != TypeScreen.DOWN_VIEWER && Model.Count.Value < Model.MaxCount)
            {
                Locker.SetActive(false);
                GetItText.text = Localization.GetLocalizedString("key_levelup");
                Timer.text = string.Empty;
                ActiveLockImage.gameObject.SetActive(false);
                PassiveLockImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Handler for Model.OnExecute, also called by PolimorfEffect. It shows the passive attack
        /// particle and plays it.
        /// </summary>
        private void ActivateSkill(Skill skill)
        {
                                        SkillPowerPassiveAtack.SetActive(true);
                                        SkillPowerPassiveAtack.GetComponent<ParticleSystem>().Play();
        }

        /// <summary>
        /// Pulses the item icon to scale 2 and back, as two yoyo loops of 0.25s each, 0.5s in all.
        /// Calls made while a pulse runs are ignored because _chargeTweener is still set.
        /// </summary>
        private void OnSkillCharging()
        {
            if (_chargeTweener == null)
            {
                _chargeTweener = ItemImage.transform.DOScale(new Vector3(2f, 2f, 1f), 0.25f).SetLoops(2, LoopType.Yoyo)
                    .SetEase(Ease.Flash).Play().OnComplete(() => { _chargeTweener = null; });
            }
        }

        /// <summary>
        /// Handler for Model.OnChargingComplete. It shrinks the charger to 0 over 0.25s. The OnKill
        /// callback fires when DOTween kills the finished tween, and it then hides the time panel
        /// and count and plays the powered particle.
        /// </summary>
        public void OnSkillCharged()
        {
            if (SkillCharger != null)
                SkillCharger.transform.DOScale(new Vector3(0f, 0f, 0f), 0.25f).Play().OnKill(() =>
                {
                    TimePanel.SetActive(false);
                    Count.SetActive(false);
                    SkilPowerPassiveParticle.SetActive(true);
                    SkilPowerPassiveParticle.GetComponent<ParticleSystem>().Play();
                });
        }

        /// <summary>
        /// Handler for Model.OnAction. The monster's feedback and the cell's attacked flag are
        /// reset at once. The swap happens after half of the tween's single-loop duration, so a 1s
        /// tween swaps after 0.5s.
        /// </summary>
        public void OnSkillAction(MonsterRule.FallbackInfo fallbackInfo)
        {
            var action = fallbackInfo.Tweener;
            var monster = fallbackInfo.Monster;
            var cell = fallbackInfo.Cell;

            var duration = action.Duration(false) * 0.5f;
            var ice = action.target as Transform;

            monster.InFeedback = 0f;
            cell.Atacked = false;

            // When the timer fires, the tween is killed first. The code then stops if the ice
            // target is gone or the button has lost its model.
            TimeBomb.Create(null, duration, "IceShield").OnComplete += sender =>
            {
                action.Kill();
                if (ice == null || Model == null) return;

                DestroyImmediate(ice.gameObject);

                // Builds a transparent sprite of the current level's icon on the cell, at 0.9
                // scale and sorting order 10. Attack particles are added on the sprite and on the
                // button.
                var spriteObj = new GameObject("Shield_Blocker_Object");
                var renderer = spriteObj.AddComponent<SpriteRenderer>();

                renderer.sprite = Model.Levels[Model.Level != 0 ? Model.Level - 1 : Model.Level].Icon;
                spriteObj.transform.position = fallbackInfo.Cell.BrickPosition;
                spriteObj.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
                renderer.color = new Color(1f, 1f, 1f, 0f);
                renderer.sortingOrder = 10;

                var shieldEffect = Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.skillPassiveAttack);
                shieldEffect.transform.SetParent(spriteObj.transform);
                shieldEffect.transform.position = spriteObj.transform.position;

                var buttonEffect = Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.skillPassiveAttack);
                buttonEffect.transform.SetParent(transform);
                buttonEffect.transform.position = transform.position;

                // Fades the sprite's alpha up and back down, two 1s yoyo loops, 2s in all. It then
                // destroys the sprite and returns the monster to idle.
                renderer.DOColor(new Color(1f, 1f, 1f, 1f), 1f).SetLoops(2, LoopType.Yoyo).Play().OnComplete(() =>
                {
                    DestroyImmediate(spriteObj);
                    monster.RestoreIdle();
                });
            };
        }

        /// <summary>
        /// Unity calls this on destruction, and Destroy also calls it directly. A second run finds
        /// Model null and only repeats the event removals. The particle flags are reset so
        /// FadeController will not re-enable anything afterwards.
        /// </summary>
        public void OnDestroy()
        {
            if (SingletonBehaviour<GameGlobals>.Instance == null) return;

            bSkillParticle = false;
            bSkilPowerPassiveParticle = false;
            bSkillPowerPassiveAtack = false;

            // Clearing the events stops listeners from hearing a destroyed button, and dropping its
            // handlers from the skill and the shared skill events stops a destroyed button hearing them.
            OnClickSkill = null;
            OnPoweredComplete = null;
            if (Model != null)
            {
                Model.OnCharging -= OnSkillCharging;
                Model.OnChargingComplete -= OnSkillCharged;
                Model.OnAction -= OnSkillAction;
                Model.OnExecute -= ActivateSkill;
            }
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnSkillActivate -= ParticleOn;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnSkillDeactive -= ParticleOff;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnUpdateSkill -= UpdateSkill;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnUserMove -= ChangeMoves;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnGameStepCount -= ChangeGameStep;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnSetPicture -= ChangeIcon;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnActivateBooster -= ActivateBooster;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnClearBooster -= ClearActiveBooster;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnOpenedSkill -= PlayUnlockSkillEffect;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnErrorEffect -= ErrorEffect;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnMagicWandEffect -= ShowMagicWandEffect;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnPowerBoostEffect -= ShowFadeEffect;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnPowerBoostComplete -= Diactivate;
            // Counterpart of UpdateSkillButton setting OnScene to true.
            if (Model != null) Model.OnScene = false;
            Model = null;
        }

        /// <summary>
        /// Runs the cleanup first, then destroys the object immediately. Unity's own OnDestroy call
        /// that follows then sees Model as null.
        /// </summary>
        public void Destroy()
        {
            OnDestroy();
            if (gameObject != null) DestroyImmediate(gameObject);
        }

        /// <summary>
        /// A null model returns before any subscription, leaving the button unbound. Otherwise the
        /// button is drawn first, its particles and step counter are hidden, and then the shared
        /// skill event handlers are added. OnDestroy removes the same list.
        /// </summary>
        public void Initialization(Skill model, TypeScreen screenId, Color color)
        {
            if (DBButtonLevel != null) DBButtonLevel.SetActive(false);

            if (model == null) return;

            Model = model;

            UpdateSkillButton(Model, screenId, color);

            if (NameSkill != null) NameSkill.text = Localization.GetLocalizedString("key_skilllockeddescr");
            if (SkillParticle != null) SkillParticle.SetActive(false);
            if (SkilPowerPassiveParticle != null) SkilPowerPassiveParticle.SetActive(false);
            if (SkillPowerPassiveAtack != null) SkillPowerPassiveAtack.SetActive(false);
            if (StepCounter != null) StepCounter.gameObject.SetActive(false);

            SingletonBehaviour<GameGlobals>.Instance.Skills.OnSkillActivate += ParticleOn;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnSkillDeactive += ParticleOff;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnUpdateSkill += UpdateSkill;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnUserMove += ChangeMoves;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnGameStepCount += ChangeGameStep;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnSetPicture += ChangeIcon;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnActivateBooster += ActivateBooster;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnClearBooster += ClearActiveBooster;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnOpenedSkill += PlayUnlockSkillEffect;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnErrorEffect += ErrorEffect;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnMagicWandEffect += ShowMagicWandEffect;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnPowerBoostEffect += ShowFadeEffect;
            SingletonBehaviour<GameGlobals>.Instance.Skills.OnPowerBoostComplete += Diactivate;
        }

        /// <summary>
        /// FadeController runs every frame, but only while this object is active itself.
        /// </summary>
        private void Update()
        {
            if (!gameObject.activeSelf) return;
            FadeController();
        }

        /// <summary>
        /// Does nothing on the global map. While a fade is active or the sub-window is enabled, it
        /// hides each particle that is currently active, once, and sets its flag. When both clear,
        /// it shows again only the flagged particles. Example: SkillParticle is active when a fade
        /// starts, so it is hidden and flagged; when the fade ends it is shown again and unflagged.
        /// A particle that was already hidden stays hidden.
        /// </summary>
        public void FadeController()
        {
            if (SingletonBehaviour<GameGlobals>.Instance.GlobalMap) return;

            if (SingletonBehaviour<GameGlobals>.Instance.Fade.ActiveFade || UIManager.Instance.WindowsSubScript.isActiveAndEnabled)
            {
                if (SkillParticle != null && SkillParticle.activeSelf && !bSkillParticle)
                {
                    bSkillParticle = true;
                    SkillParticle.SetActive(false);
                }

                if (SkilPowerPassiveParticle != null && SkilPowerPassiveParticle.activeSelf && !bSkilPowerPassiveParticle)
                {
                    bSkilPowerPassiveParticle = true;
                    SkilPowerPassiveParticle.SetActive(false);
                }

                if (SkillPowerPassiveAtack != null && SkillPowerPassiveAtack.activeSelf && !bSkillPowerPassiveAtack)
                {
                    bSkillPowerPassiveAtack = true;
                    SkillPowerPassiveAtack.SetActive(false);
                }
            }
            else
            {
                if (SkillParticle != null && bSkillParticle)
                {
                    bSkillParticle = false;
                    SkillParticle.SetActive(true);
                }

                if (SkilPowerPassiveParticle != null && bSkilPowerPassiveParticle)
                {
                    bSkilPowerPassiveParticle = false;
                    SkilPowerPassiveParticle.SetActive(true);
                }

                if (SkillPowerPassiveAtack != null && bSkillPowerPassiveAtack)
                {
                    bSkillPowerPassiveAtack = false;
                    SkillPowerPassiveAtack.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Handler for OnUpdateSkill. It redraws with the new model for this id, keeping the saved
        /// screen type and colour.
        /// </summary>
        public void UpdateSkill(string name, Skill model)
        {
            if (Model != null)
                if (model != null)
                    if (name == Model.Id)
                    {
                        UpdateSkillButton(model, currentIdScreen, cColor);
                    }
        }

        /// <summary>
        /// Replaces Model. A null model or a blocked powerup shows the blocked item and deactivates
        /// the whole button. Otherwise it saves the screen and colour, hides every state image,
        /// sets the name and icon, and lets the two update methods switch on the parts that apply.
        /// </summary>
        public void UpdateSkillButton(Skill model, TypeScreen screenId, Color color)
        {
            Model = model;

            if (Model == null || (Model != null && Model.Blocked && Model.SkillType == SkillsType.Powerup))
            {
                BlockedItem.SetActive(true);
                ActivItem.SetActive(false);
                gameObject.SetActive(false);
                return;
            }
            else
            {
                cColor = color;
                currentIdScreen = screenId;

                ActiveSkillImage.SetActive(false);
                PasiveSkillImage.SetActive(false);
                ActiveLockImage.SetActive(false);
                PassiveLockImage.SetActive(false);
                ActiveEnergyImage.SetActive(false);
                PassiveEnergyImage.SetActive(false);
                PlusButton.gameObject.SetActive(false);
                if (ApruveBooster != null) ApruveBooster.gameObject.SetActive(false);

                BlockedItem.SetActive(false);
                ActivItem.SetActive(true);
                TimePanel.SetActive(false);
                Count.SetActive(false);
                Locker.SetActive(false);

                var button = GetComponent<Button>();

                // Non-powerups get full CanvasGroup alpha. Powerups are instead tinted with the
                // saved colour through the CanvasRenderer.
                if (Model.SkillType != SkillsType.Powerup)
                    GetComponent<CanvasGroup>().alpha = 1f;
                else GetComponent<CanvasRenderer>().SetColor(cColor);

                button.enabled = true;

                // A skill with a null Id shows the localized placeholder name instead of its
                // converted Name.
                if (NameSkill != null)
                    NameSkill.text = Model.Id == null ? Localization.GetLocalizedString("key_addskillname") : Utils.ConvertKey(Model.Name);

                ItemImage.gameObject.SetActive(true);
                if (ItemImage != null)
                {
                    // Levels is indexed one below Level, and Level 0 or below also reads the first
                    // entry: Level 3 reads Levels[2], while Level 1, 0 and -1 all read Levels[0].
                    if (Model.Levels.Count > 0 && Model.Levels[Model.Level <= 0 ? 0 : Model.Level - 1]
                        .Icon != null)
                        ItemImage.sprite = Model.Levels[Model.Level <= 0 ? 0 : Model.Level - 1].Icon;
                    else ItemImage.gameObject.SetActive(false);
                }

                if (currentIdScreen == TypeScreen.DOWN_VIEWER)
                {
                    if (GroundImage != null) GroundImage.gameObject.SetActive(false);
                }
                else
                {
                    if (GroundImage != null) GroundImage.gameObject.SetActive(false);
                }

                if (BoosterBackImage != null) BoosterBackImage.SetActive(false);

                // Only one of these two draws, because ActiveButtonUpdate returns for passive
                // skills and PassiveButtonUpdate returns for non-passive ones.
                ActiveButtonUpdate();
                PassiveButtonUpdate();

                Model.OnScene = true;

                // Half a second later, the button's world position at that moment is stored as the
                // skill's InitialPosition.
                TimeBomb.Create(null, 0.5f, "crisscross").OnComplete += a =>
                {
                    Model.InitialPosition = gameObject.transform.position;
                };
            }
        }

        /// <summary>
        /// Fades the button's SpriteRenderer to the given alpha over 0.25s. Both update methods
        /// pass 1.
        /// </summary>
        private void SetFade(float alpha)
        {
            gameObject.GetComponent<SpriteRenderer>().DOFade(alpha, 0.25f).Play();
        }

        /// <summary>
        /// Clicks are ignored on the bottom viewer while the level is disabled, and after a win or
        /// a loss. Otherwise the click raises OnClickSkill with the skill id if anyone listens.
        /// </summary>
        public void OnClickSkillButton()
        {
            if (currentIdScreen == TypeScreen.DOWN_VIEWER && !SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.IsEnabled) return;

            if (SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.Lose ||
                SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.Win) return;

            if (OnClickSkill != null && Model != null) OnClickSkill(Model.Id);
        }

        /// <summary>
        /// Handler for OnSkillActivate. It does nothing after a win or a loss.
        /// </summary>
        public void ParticleOn(string name)
        {
            if (SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.Lose ||
                SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.Win) return;

            if (Model != null)
                if (name == Model.Id)
                    if (SkillParticle != null)
                    {
                        SkillParticle.SetActive(true);
                        SkillParticle.GetComponent<ParticleSystem>().Play();
                    }
        }

        /// <summary>
        /// Handler for OnSkillDeactive. Unlike ParticleOn it does not check the finish state.
        /// </summary>
        public void ParticleOff(string name)
        {
            if (Model != null)
                if (name == Model.Id)
                    if (SkillParticle != null)
                        if (SkillParticle.activeSelf)
                        {
                            SkillParticle.SetActive(false);
                        }
        }

        /// <summary>
        /// Handler for OnUserMove, reading the level from the passed skill rather than Model. It
        /// shows MoveLimitCount only when the limit is above 0, and hides the counter for unlimited
        /// moves or a limit of 0 or below. The index is Levels[Level - 1], or Levels[0] for Level 0
        /// or below.
        /// </summary>
        private void ChangeMoves(string name, Skill skill)
        {
            if (Model != null && name == Model.Id && StepCounter != null && skill != null)
            {
                if (!skill.Levels[skill.Level>0? skill.Level-1 : 0].MoveUnlimit)
                {
                    if (skill.Levels[skill.Level>0? skill.Level-1 : 0].MoveLimitCount > 0)
                    {
                        StepCounter.gameObject.SetActive(true);
                        StepCounter.text = skill.Levels[skill.Level>0? skill.Level-1 : 0].MoveLimitCount.ToString();
                    }
                    else StepCounter.gameObject.SetActive(false);
                }
                else StepCounter.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Redraws the button with the given skill, then pulses the icon and plays the attack
        /// particle, but only for this button's skill id.
        /// </summary>
        private void PolimorfEffect(Skill polimorfskill)
        {
            if (Model.Id != polimorfskill.Id) return;

            UpdateSkillButton(polimorfskill, currentIdScreen, cColor);

            OnSkillCharging();
            ActivateSkill(polimorfskill);
        }

        /// <summary>
        /// Handler for OnSetPicture. It swaps the sprite only while the icon is visible, so an icon
        /// hidden by a locked state keeps its old sprite.
        /// </summary>
        private void ChangeIcon(string skillid, Sprite newSprite)
        {
            if (Model != null && skillid == Model.Id)
                if (ItemImage != null)
                    if (ItemImage.gameObject.activeSelf)
                    {
                        ItemImage.sprite = newSprite;
                    }
        }

        /// <summary>
        /// Opens the level popup on the level HUD when a level is running, otherwise on the global
        /// map HUD. When a level is picked, the pooled skill with this id is unblocked, set to that
        /// level and redrawn with the saved screen and colour.
        /// </summary>
        public void OnFakeSkillUp()
        {
            var popUp = (SingletonBehaviour<GameGlobals>.Instance.LevelMain != null)
                ? GameGlobals.PopUpSystem.GetPopUp<FakeBusterLevelPanel>(SingletonBehaviour<GameGlobals>.Instance.LevelMain.Hud)
                : GameGlobals.PopUpSystem.GetPopUp<FakeBusterLevelPanel>(GlobalMapMain.Current.Hud);

            if (popUp != null)
            {
                popUp.OnActivationLevel += lv =>
                {
                    var skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Pool.FirstOrDefault(skl => skl.Id == Model.Id);
                    if (skill != null)
                    {
                        skill.Blocked = false;
                        skill.Level = lv;
                        UpdateSkillButton(skill, currentIdScreen, cColor);
                    }
                };
                popUp.Show(0.5f);
            }
        }

        /// <summary>
        /// Handler for OnOpenedSkill. For this button's skill it only removes itself from the
        /// event, so later unlock events no longer reach this button.
        /// </summary>
        public void PlayUnlockSkillEffect(string skillid)
        {
            if (Model == null) return;
            if (skillid == Model.Id)
            {
                SingletonBehaviour<GameGlobals>.Instance.Skills.OnOpenedSkill -= PlayUnlockSkillEffect;
            }
        }

        /// <summary>
        /// Spawns the pooled unlock particle as a child at the button's local origin. It stores the
        /// particle system in SkillUnlockEffect and plays it together with its children.
        /// </summary>
        public void PlayUnlockSkillEffect1()
        {
            var effect = Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.SkillUnlock);
            effect.transform.SetParent(gameObject.transform);
            effect.transform.localPosition = new Vector3(0, 0, 0);
            SkillUnlockEffect = effect.GetComponent<ParticleSystem>();
            SkillUnlockEffect.Play(true);
        }

        /// <summary>
        /// Handler for OnClearBooster. It hides the particle and the approval mark and shows the
        /// count again.
        /// </summary>
        private void ClearActiveBooster(string skillid)
        {
            if (Model == null) return;
            if (Model.Id != skillid) return;

            if (SkillParticle != null) SkillParticle.SetActive(false);
            if (ApruveBooster != null) ApruveBooster.gameObject.SetActive(false);
            if (ItemCount != null) ItemCount.gameObject.SetActive(true);
        }

        /// <summary>
        /// Handler for OnActivateBooster. The view follows Model.BoosterActive at the time of the
        /// event, so the same event both switches a booster on and switches it off.
        /// </summary>
        private void ActivateBooster(string skillid)
        {
            if (Model == null) return;
            if (Model.Id != skillid) return;

            // An active booster hides its count and shows the particle and the approval mark.
            // Otherwise the count is shown and both are hidden, the same as ClearActiveBooster.
            if (Model.BoosterActive)
            {
                if (SkillParticle != null) SkillParticle.SetActive(true);
                if (ApruveBooster != null) ApruveBooster.gameObject.SetActive(true);
                if (ItemCount != null) ItemCount.gameObject.SetActive(false);
            }
            else
            {
                if (SkillParticle != null) SkillParticle.SetActive(false);
                if (ApruveBooster != null) ApruveBooster.gameObject.SetActive(false);
                if (ItemCount != null) ItemCount.gameObject.SetActive(true);
            }
        }
    }

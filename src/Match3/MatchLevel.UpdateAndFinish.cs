/*
 * Runs the per-frame match-3 loop, then the chain of steps that ends a level. Each frame advances
 * timers and cascade compliments, then waits while bricks are being destroyed, are falling, are
 * being swapped or a shuffle runs. Once the field is still, only one phase runs per frame, in this
 * order: find combinations, destroy them, drop elements, run a queued field effect, then the idle
 * work of virus spreading, auto-destroy, the incremental hint scan and the goal check.
 * IsFieldDirty links these phases across frames. A win then moves through WinSaved, WinFinish and
 * _levelCompleteExecute before the gift popup or WinExit, and a loss first offers bought moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Zenrevik;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Match3
{
	public partial class MatchLevel : MonoBehaviour
	{
		/// <summary>
		/// Runs every frame. Addons.Update comes before the IsEnabled check, so addons keep
		/// updating while the level is disabled behind popups. Field logic advances at most one
		/// phase per call, and many branches return early so that a later frame resumes the chain.
		/// </summary>
		public void Update()
		{
			Addons.Update();
			if (!IsEnabled)
				return;
			// While a panel lock exists or a fade-in is running, nothing below advances, and
			// LevelTime stops as well.
			if (AnimatedPanel.LockPanel != null || SingletonBehaviour<GameGlobals>.Instance.Fade.FadeStatus == FadeStatus.FadeIn)
				return;
			if (Input.GetKeyDown(KeyCode.A))
				_autoPlay = !_autoPlay;
			// LevelTime is later compared against TimeLimit, so stopping it freezes a time-limited
			// level.
			if (!SingletonBehaviour<GameGlobals>.Instance.StopGameTimer)
				SingletonBehaviour<GameGlobals>.Instance.LevelTime += Time.deltaTime;
			// _tick is set back to zero rather than reduced, so any overshoot is dropped: 0.98
			// plus a 0.05 frame gives 1.03, which becomes 0.
			_tick += Time.deltaTime;
			if (_tick >= 1f)
				_tick = 0.0f;
			// CombinationHelpTime measures how long the hint has been waiting; once it passes 5
			// seconds, the found hint is highlighted further down.
			CombinationHelpTime += Time.deltaTime;
			// A positive BlockFallDownTemp holds off FallElementsLines until it counts down to
			// zero or below.
			BlockFallDownTemp -= Time.deltaTime;
			UpdateEffectsTimer();
			// Compliments are checked only during a cascade of at least two falls. The thresholds
			// run from highest to lowest, so at most one fires. For example, a count of 27 fails
			// the 40 and 30 tests, passes 24 and plays Bingo. The count is reset to 0 whether or
			// not the compliment actually plays.
			if (FallingNumber >= 2)
			{
				if (AutoFallBrickCount > 40)
				{
					AutoFallBrickCount = 0;
					// The sound plays only when PlayCompliment returns true.
					if (SingletonBehaviour<GameGlobals>.Instance.LevelMain.Compliments.PlayCompliment(Compliments.ComplimentTypes.Wayout))
						SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundComplements, false, 1f);
				}
				else if (AutoFallBrickCount > 30)
				{
					AutoFallBrickCount = 0;
					if (SingletonBehaviour<GameGlobals>.Instance.LevelMain.Compliments.PlayCompliment(Compliments.ComplimentTypes.Unmeciful))
						SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundComplements, false, 1f);
				}
				else if (AutoFallBrickCount > 24)
				{
					AutoFallBrickCount = 0;
					if (SingletonBehaviour<GameGlobals>.Instance.LevelMain.Compliments.PlayCompliment(Compliments.ComplimentTypes.Bingo))
						SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundBingo, false, 1f);
				}
				else if (AutoFallBrickCount > 20)
				{
					AutoFallBrickCount = 0;
					if (SingletonBehaviour<GameGlobals>.Instance.LevelMain.Compliments.PlayCompliment(Compliments.ComplimentTypes.Juicy))
						SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundComplements, false, 1f);
				}
			}
			// Timers and compliments above keep running, but the field phases wait until no brick
			// is being destroyed or falling, no swap is in progress and no shuffle runs.
			if (DestroyBricks.Any() || FallBricks.Any() || (SwappedElementsCount != 0 || Shufling))
				return;
			// Rescanning happens only after something has changed the field, which fills
			// _combinationsQueue.
			if (IsFieldDirty)
				FindAndRegisterCombinations();
			// Destroying marks the field dirty so the settled result is scanned again on a later
			// frame.
			if (_combinationsQueue.Count > 0)
			{
				IsFieldDirty = true;
				DestroyCombinations();
			}
			// Each branch below keeps IsFieldDirty set while something still moves. Only the idle
			// branch further down can clear it.
			if (DestroyBricks.Any())
			{
				IsFieldDirty = true;
			}
			else
			{
				// Because of the short-circuit, FallElementsLines is called only once the fall
				// delay has run out. A true result means elements started to fall.
				if (BlockFallDownTemp <= 0.0 && FallElementsLines())
				{
					IsFieldDirty = true;
				}
				else
				{
					if (FallBricks.Any())
					{
						IsFieldDirty = true;
					}
					else
					{
						// Queued effects run one per settled frame, and only after destruction and
						// falling have finished.
						FieldEffectInfo nextEffect = GetNextEffect();
						if (nextEffect != null)
						{
							switch (nextEffect.Type)
							{
								case FieldEffectTypes.ExplodeHorizontalEffect:
									ExplodeHorizontalEffect(nextEffect.Element, true);
									break;
								case FieldEffectTypes.ExplodeVerticalEffect:
									ExplodeVerticalEffect(nextEffect.Element, true);
									break;
								case FieldEffectTypes.ExplodeAroundEffect:
									ExplodeAroundEffect(nextEffect.Element, true);
									break;
								case FieldEffectTypes.ExplodeMulticolorEffect:
									ExplodeMulticolorEffect(nextEffect.Element, nextEffect.MultiColorId, true);
									break;
								case FieldEffectTypes.ExplodeTwoPassTwoPass:
									// This effect type takes only the colour id and no element.
									EffectTwoPassTwoPass(nextEffect.MultiColorId);
									break;
							}
						}
						else
						{
							if (FallBricks.Any() || DestroyBricks.Any() || Shufling)
								return;
							// On the first idle frame after changes, the hint search state is
							// reset so the scan restarts on the new layout. If PopulateVirus
							// returns true, the method returns with IsFieldDirty still set, so the
							// next settled frame rescans and comes back here.
							if (IsFieldDirty)
							{
								FallingNumber = 0;
								if (PopulateVirus())
									return;
								CombinationHelpTime = 0.0f;
								CombinationHelpIndex = 0;
								FindSpecials = false;
								HelpCombination.Clear();
								IsFieldDirty = false;
							}
							// Auto-destroy mode explodes at most one cell per frame. It picks a
							// random id and looks for the first cell holding an element with that
							// InternalId. Ids with no matching cell are removed, so the loop ends
							// when a cell is found or the list is empty. The mode switches itself
							// off once no ids remain.
							if (_autoDestoryMode)
							{
								if (_autoDestoryModeElementIds.Count > 0)
								{
									MatchCell matchCell1 = null;
									while (matchCell1 == null && _autoDestoryModeElementIds.Count > 0)
									{
										int elementId = RandomHelper.Any(_autoDestoryModeElementIds);
										matchCell1 = SelectCellsFirst(cls => cls.Elements.Any(elm => elm.InternalId == elementId));
										if (matchCell1 == null)
										{
											_autoDestoryModeElementIds.Remove(elementId);
										}

									}
									if (matchCell1 != null){
										ExplodeCellForEffect(matchCell1, false, -1, 0.4f, false, 0);
									}
									
									return;
								}
								_autoDestoryMode = false;
							}
							// The hint scan checks at most two cells per frame, because scanEnd is
							// the index plus 2. An 8 by 8 field of 64 cells takes about 32 frames
							// for one pass. The first pass looks for a possible combination of
							// three or more cells and keeps it only if it is longer than the one
							// already held.
							if (!Tutorial.TutorialLock && !LoseMoveInposible && CombinationHelpIndex < LevelWidth * LevelHeight)
							{
								int scanEnd = CombinationHelpIndex + 2;
								MatchCell matchCell1;
								do
								{
									matchCell1 = CellAt(CombinationHelpIndex);
									if (matchCell1 != null && matchCell1.IsEnabled)
									{
										if (!FindSpecials)
										{
											List<MatchCell> matchCellList = CombinationIsPosible(matchCell1);
											if (matchCellList != null && matchCellList.Count > 2 && matchCellList.Count > HelpCombination.Count)
											{
												HelpCombination.Clear();
												HelpCombination.AddRange(matchCellList);
												// Breaking skips the increment, so the next frame
												// checks this cell again. Its list is then no longer
												// longer than the held one, and the scan moves on.
												break;
											}
										}
										else
										{
											// The second pass looks for specials usable now. Its
											// first hit ends the scan at once by jumping the index
											// to the cell count.
											List<MatchCell> matchCellList = IsSpecialNow(matchCell1);
											if (matchCellList != null && matchCellList.Count > 0)
											{
												CombinationHelpIndex = LevelWidth * LevelHeight;
												HelpCombination.Clear();
												HelpCombination.AddRange(matchCellList);
												FindSpecials = false;
												break;
											}
										}
									}
									++CombinationHelpIndex;
								}
								while (CombinationHelpIndex < scanEnd && CombinationHelpIndex < LevelWidth * LevelHeight);
								// A full pass with nothing found switches to the specials pass. If
								// that pass also finds nothing and the level has not finished, a
								// shuffle starts. Shufling is set before the message, so the gate
								// near the top holds the field while it plays. When the message
								// tween is killed, Shuffle runs, and a failed shuffle loses the
								// level.
								if (CombinationHelpIndex >= LevelWidth * LevelHeight && HelpCombination.Count == 0)
								{
									if (!FindSpecials)
									{
										FindSpecials = true;
										CombinationHelpIndex = 0;
									}
									else if (SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.None)
									{
										FindSpecials = false;
										CombinationHelpIndex = 0;
										Shufling = true;
										SingletonBehaviour<GameGlobals>.Instance.LevelMain.ElmeMexe.ElmeMexeFairy("No more possible moves", 0.0f, false).OnKill(() =>
																							   {
																								   if (!Shuffle())
																									   SingletonBehaviour<GameGlobals>.Instance.LevelFinishType =
																										   FinishType.Lose;
																								   SingletonBehaviour<GameGlobals>.Instance.MessageShown = false;
																							   });
									}
								}
							}
							if (!LoseMoveInposible)
							{
								// The hint shows only after 5 seconds, on a completed scan that
								// found cells, with no primary cell selected. Setting IsFieldDirty
								// afterwards makes the next idle frame reset the index and scan
								// again.
								if (CombinationHelpTime > 5.0 && CombinationHelpIndex == LevelWidth * LevelHeight && (HelpCombination.Count > 0 && PrimaryCell == null))
								{
									CombinationHelpTime = 0.0f;
									FindSpecials = false;
									foreach (MatchCell matchCell1 in HelpCombination)
										matchCell1.HightLight();
									IsFieldDirty = true;
									HelpCombination.Clear();
								}
								// LastCheckedTurn only ever rises, to the highest LevelMoves seen.
								if (LastCheckedTurn < SingletonBehaviour<GameGlobals>.Instance.LevelMoves)
									LastCheckedTurn = SingletonBehaviour<GameGlobals>.Instance.LevelMoves;
							}
							// The goal check runs only on a fully quiet field: no message shown,
							// no swap, no field effects, no falling or destroyed bricks, no flying
							// fruits and a negative TemporaryBlockId.
							if (!SingletonBehaviour<GameGlobals>.Instance.MessageShown && SwappedElementsCount == 0 && (!_fieldEffects.Any() && !FallBricks.Any()) && (!DestroyBricks.Any() && FlyFruitsCount <= 0) && TemporaryBlockId < 0)
							{
								// A forced loss here makes the finish type no longer None, so the
								// goal evaluation below is skipped.
								if (LoseMoveInposible)
									SingletonBehaviour<GameGlobals>.Instance.LevelFinishType = FinishType.Lose;
								if (SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.None)
								{
									// LuseInform is cleared and rebuilt on every evaluation, and
									// its lists are created only when first needed.
									LuseInform.Clear();
									SingletonBehaviour<GameGlobals>.Instance.FinishLoseMessage = null;
									bool limitUsedUp = false;
									// goalsMet counts the goals met, out of four: destination elements,
									// monsters killed, must-destroy elements and the bronze score.
									// The level is won only when it reaches 4.
									int goalsMet = 0;
									if (UseTimeLimit && TimeLimit - SingletonBehaviour<GameGlobals>.Instance.LevelTime <= 0.0)
									{
										LuseInform.Title = Localization.GetLocalizedString("key_time_over");
										limitUsedUp = true;
									}
									// This check runs after the time check, so the move title
									// replaces the time title when both limits run out. For
									// example, MovesCount 20 with LevelMoves 20 leaves 0 and sets
									// limitUsedUp.
									if (UseMoveLimit && MovesCount - SingletonBehaviour<GameGlobals>.Instance.LevelMoves <= 0)
									{
										LuseInform.Title = Localization.GetLocalizedString("key_move_left");
										limitUsedUp = true;
									}
									LuseInform.Description = Localization.GetLocalizedString("key_levecond_notreached");
									bool destinationsLeft = false;
									// Each unmet goal adds a localized task line and the monster
									// queue's icons to LuseInform. Each met goal raises goalsMet.
									if (NeedDestinationElementsCount > 0)
									{
										if (LuseInform.ListIndexSprite == null)
											LuseInform.ListIndexSprite = new List<Sprite>();
										foreach (Monster monsters in Addons.Monsters.MonstersQueue)
											LuseInform.ListIndexSprite.Add(monsters.Icon);
										if (LuseInform.IncompleteTasks == null)
											LuseInform.IncompleteTasks = new List<string>();
										LuseInform.IncompleteTasks.Add(Localization.GetLocalizedString("key_ducks_notreached"));
										destinationsLeft = true;
									}
									else
										++goalsMet;
									if (!Addons.Monsters.IsAllKilled)
									{
										if (LuseInform.ListIndexSprite == null)
											LuseInform.ListIndexSprite = new List<Sprite>();
										foreach (Monster monsters in Addons.Monsters.MonstersQueue)
											LuseInform.ListIndexSprite.Add(monsters.Icon);
										// The monster line is added only when the destination goal
										// is met. Its text is the boss variant if any active
										// monster has the Boss range.
										if (Addons.Monsters.Count > 0 && !destinationsLeft)
										{
											if (LuseInform.IncompleteTasks == null)
												LuseInform.IncompleteTasks = new List<string>();
											LuseInform.IncompleteTasks.Add(Addons.Monsters.Active.Any(mst => mst.Range == Monster.MonsterRangeType.Boss) ? Localization.GetLocalizedString("key_boss_is_still_alive") : Localization.GetLocalizedString("key_monster_stillalive"));
										}
									}
									else
										++goalsMet;
									if (MustDestroyedElementsCount > 0)
									{
										if (LuseInform.ListIndexSprite == null)
											LuseInform.ListIndexSprite = new List<Sprite>();
										foreach (Monster monsters in Addons.Monsters.MonstersQueue)
											LuseInform.ListIndexSprite.Add(monsters.Icon);
										if (LuseInform.IncompleteTasks == null)
											LuseInform.IncompleteTasks = new List<string>();
										LuseInform.IncompleteTasks.Add(string.Format(Localization.GetLocalizedString("key_glutton_notsatisfied"), MustDestroyedElementsCount));
									}
									else
										++goalsMet;
									// With ScoreBronze 1000 and LevelScores 850, the task text
									// gets 150 appended. Reaching the score is the one goal also
									// listed in CompleteTasks.
									if (ScoreBronze - SingletonBehaviour<GameGlobals>.Instance.LevelScores > 0)
									{
										if (LuseInform.IncompleteTasks == null)
											LuseInform.IncompleteTasks = new List<string>();
										LuseInform.IncompleteTasks.Add(Localization.GetLocalizedString("key_notget_rightamount_scorepoints") + (ScoreBronze - SingletonBehaviour<GameGlobals>.Instance.LevelScores));
									}
									else
									{
										if (LuseInform.CompleteTasks == null)
											LuseInform.CompleteTasks = new List<string>();
										LuseInform.CompleteTasks.Add(Localization.GetLocalizedString("key_rightamount_scorepoints"));
										++goalsMet;
									}
									// With a time or move limit, meeting all four goals wins at
									// once, even before the limit runs out, and a spent limit with
									// fewer goals met loses. With no limit at all, the level can
									// only be won here, never lost.
									if (UseTimeLimit || UseMoveLimit)
									{
										if (goalsMet == 4)
										{
											SingletonBehaviour<GameGlobals>.Instance.LevelMain.OptionSetPanel.EnableButtons(false);
											SingletonBehaviour<GameGlobals>.Instance.LevelFinishType = FinishType.Win;
										}
										else if (limitUsedUp && goalsMet <= 4)
											SingletonBehaviour<GameGlobals>.Instance.LevelFinishType = FinishType.Lose;
									}
									else if (goalsMet == 4)
										SingletonBehaviour<GameGlobals>.Instance.LevelFinishType = FinishType.Win;
									// The level-end event is sent once, guarded by the flag.
									// Result is 1 for a win and 0 otherwise. Stars come from the
									// stored statistics under the level object's name, read before
									// WinExit updates them, and become 4 when a gift is recorded.
									// The moves value is MovesCount minus LevelMoves.
									if (!_AnalyticsEventSended && SingletonBehaviour<GameGlobals>.Instance.LevelFinishType != FinishType.None)
									{
										string str = SingletonBehaviour<GameGlobals>.Instance.ToLoadLevelObject.name;
										var analyticsLevelResult = (AnalyticsLevelResult)(SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.Win ? 1 : 0);
										var analyticsLevelStars = (AnalyticsLevelStars)SingletonBehaviour<GameGlobals>.Instance.LevelsStatistics[str].Stars;
										if (SingletonBehaviour<GameGlobals>.Instance.LevelsStatistics[str].Gift)
											analyticsLevelStars = (AnalyticsLevelStars)4;
										int analyticsMovesNum = MovesCount - SingletonBehaviour<GameGlobals>.Instance.LevelMoves;
										var analyticsUsedSkills = (AnalyticsUsedSkills)(SingletonBehaviour<GameGlobals>.Instance.LevelUsedSkills <= 0 ? 0 : 1);
										AnalyticsController.Instance.EventLevelEnd(SingletonBehaviour<GameGlobals>.Instance.CurrentLevelIndex, analyticsLevelResult, analyticsLevelStars, analyticsUsedSkills, analyticsMovesNum, SingletonBehaviour<GameGlobals>.Instance.LevelScores);
										_AnalyticsEventSended = true;
									}
								}
								// A win waits here while monsters are still active. An unfinished
								// level calls Addons.FieldCalmDown.
								if (SingletonBehaviour<GameGlobals>.Instance.LevelFinishType != FinishType.Win || Addons.Monsters.Count <= 0 || Addons.Monsters.Active.Count <= 0)
								{
									if (SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.None)
										Addons.FieldCalmDown();
									else if (UseMoveLimit && MovesCount - SingletonBehaviour<GameGlobals>.Instance.LevelMoves <= 0 && (SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.Lose && !boughtMove))
									{												
										// A loss because moves ran out offers bought moves once,
										// and boughtMove set in the callback stops a second offer.
										// The callback disables the level and shows BuyMovesPopUp.
										// When the popup hides with moves left, the finish type
										// goes back to None and play resumes. Otherwise the next
										// check reaches the final loss branch.
										Integration.Instance.DB.UpdatePurchaseData("AdditionalMoves", (() =>{
											boughtMove = true;
											IsEnabled = false;
											Addons.LevelFinish();
											UIManager.WindowScriptPair<BuyMovesPopUp> windowScriptPair = UIManager.Instance.CreateWindowAndShow<BuyMovesPopUp, INoModel>("popups/BuyMovesPopUp", null, Localization.GetLocalizedString("key_youareclosetowin"));
											if (windowScriptPair != null)
												windowScriptPair.winScript.OnHideCompleteEvent += () =>
												{
													if (MovesCount - SingletonBehaviour<GameGlobals>.Instance.LevelMoves > 0)
													{
														boughtMove = false;
														SingletonBehaviour<GameGlobals>.Instance.LevelFinishType = FinishType.None;
													}
													IsEnabled = true;
												};
										}));
									}
									else
									{
										// From here the game timer stops and input is blocked for
										// both outcomes.
										Monsters.DoFidback = true;
										SingletonBehaviour<GameGlobals>.Instance.StopGameTimer = true;
										SingletonBehaviour<GameGlobals>.Instance.BlockInput = true;
										if (SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.Win)
										{
											if (!SingletonBehaviour<GameGlobals>.Instance.BotStatistic.LevelMoveLeftSet)
											{
												SingletonBehaviour<GameGlobals>.Instance.BotStatistic.LevelMoveLeftSet = true;
												SingletonBehaviour<GameGlobals>.Instance.BotStatistic.LevelMoveLeft = SingletonBehaviour<GameGlobals>.Instance.LevelMoves;
											}
											if (!WinSaved)
											{
												// Runs once per win. A life is added only below 5
												// lives and after the unlimited-life time has
												// passed. The profile entry keyed by the level index
												// is then set to 1 and saved.
												if (SingletonBehaviour<GameGlobals>.Instance.LifeCount < 5 && SingletonBehaviour<GameGlobals>.Instance.UndyendTime < SingletonBehaviour<GameGlobals>.Instance.GlobalIngameTime)
													++SingletonBehaviour<GameGlobals>.Instance.LifeCount;
												string index = SingletonBehaviour<GameGlobals>.Instance.CurrentLevelIndex.ToString();
												SingletonBehaviour<GameGlobals>.Instance.Profiles.Set(index, 1);
												SingletonBehaviour<GameGlobals>.Instance.Save();
												WinSaved = true;
											}
											// The win finishes over several frames. First the
											// message is shown and the loop waits until its
											// callback sets WinFinish. Then it waits for the
											// effects timer, explodes remaining specials, and
											// converts leftover moves or time once.
											if (!WinFinish)
											{
												ShowWinMessage();
												return;
											}
											if (_fieldEffectTimer > 0.0)
												return;
											// Each explosion step returns with the field marked
											// dirty so its result resolves before the next step is
											// tried.
											if (ExplodeMulticolors_LE1() || ExplodeAround_LE2() || ExplodeHorizontalAndVertical_LE3())
											{
												IsFieldDirty = true;
												return;
											}
											if (!_levelCompleteExecute)
											{
												_levelCompleteExecute = true;
												// limitLeft holds moves left under a move limit and
												// seconds left otherwise. MovesCount 25 with
												// LevelMoves 18 passes 7, and 12.7 seconds becomes
												// 12 after the int cast.
												float limitLeft = UseMoveLimit ? MovesCount - SingletonBehaviour<GameGlobals>.Instance.LevelMoves : TimeLimit - SingletonBehaviour<GameGlobals>.Instance.LevelTime;
												if ((UseTimeLimit || UseMoveLimit) && limitLeft > 0.0)
													ExplodeMutation_LE4((int)limitLeft);
												EffectsPause(1.5f);
												IsFieldDirty = true;
												return;
											}
											SingletonBehaviour<GameGlobals>.Instance.Save();
											Addons.LevelFinish();
											// The gift popup is shown once per level. The level
											// stays disabled while it is open, and closing the
											// popup leads to WinExit.
											if (SingletonBehaviour<GameGlobals>.Instance.LevelGetGift && _canObtainGift)
											{
												IsEnabled = false;
												ShowGiftPopup();
												_canObtainGift = false;
											}
											else
												WinExit();
										}
										else
										{
											// _levelFinishTime counts down here. While it is still
											// positive and the type is not Lose, the finish is
											// cancelled and play resumes. Otherwise the level
											// saves, stores LuseInform as FinishLoseMessage, shows
											// the loss message and loads scene 3 from that
											// message's callback.
											_levelFinishTime -= Time.deltaTime;
											if (_levelFinishTime > 0.0 && SingletonBehaviour<GameGlobals>.Instance.LevelFinishType != FinishType.Lose)
											{
												SingletonBehaviour<GameGlobals>.Instance.LevelFinishType = FinishType.None;
												IsEnabled = true;
											}
											else
											{
												IsEnabled = false;
												SingletonBehaviour<GameGlobals>.Instance.Save();
												SingletonBehaviour<GameGlobals>.Instance.FinishLoseMessage = LuseInform;
												Addons.LevelFinish();
												SingletonBehaviour<GameGlobals>.Instance.LevelMain.LuseElmemex("key_you_lost", () =>{
													SingletonBehaviour<GameGlobals>.Instance.MessageShown = false;
													SingletonBehaviour<GameGlobals>.Instance.LoadingSceenType = LoadingScreenType.Universal;
													SceneManager.LoadScene(3);
												});
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Disables the level and waits one second on a TimeBomb. It then merges this run into the
		/// stored level statistics, syncs the score and loads scene 3. Stars and score keep the
		/// larger of stored and current, so stored 2 stars and 5000 points against a run of 3 stars
		/// and 4200 points gives 3 stars and 5000. The gift flag is ORed in.
		/// </summary>
		private void WinExit()
		{
			IsEnabled = false;
			TimeBomb timeBomb = TimeBomb.Create(null, 1f, "exitpause");
			timeBomb.OnComplete += target =>
			                       {
				                       SingletonBehaviour<GameGlobals>.Instance.MessageShown = false;
				                       LevelStatistics levelStatistic = SingletonBehaviour<GameGlobals>.Instance.LevelsStatistics[SingletonBehaviour<GameGlobals>.Instance.ToLoadLevelObject.name];
				                       levelStatistic.Stars = Math.Max(SingletonBehaviour<GameGlobals>.Instance.LevelStarCount, SingletonBehaviour<GameGlobals>.Instance.LevelsStatistics[SingletonBehaviour<GameGlobals>.Instance.ToLoadLevelObject.name].Stars);
				                       levelStatistic.Gift |= SingletonBehaviour<GameGlobals>.Instance.LevelGetGift;
				                       levelStatistic.Score = Math.Max(SingletonBehaviour<GameGlobals>.Instance.LevelScores, SingletonBehaviour<GameGlobals>.Instance.LevelsStatistics[SingletonBehaviour<GameGlobals>.Instance.ToLoadLevelObject.name].Score);
				                       Integration.Instance.DB.SyncLevelScore(SingletonBehaviour<GameGlobals>.Instance.ToLoadLevelObject.name);
				                       SceneManager.LoadScene(3);
			                       };
		}

		/// <summary>
		/// The callback sets WinFinish, which lets Update continue the win sequence, and picks the
		/// Winner loading screen.
		/// </summary>
		private void ShowWinMessage()
		{
			SingletonBehaviour<GameGlobals>.Instance.LevelMain.WinElmemex("key_you_win", () =>{
				                                                     WinFinish = true;
				                                                     SingletonBehaviour<GameGlobals>.Instance.MessageShown = false;
				                                                     SingletonBehaviour<GameGlobals>.Instance.LoadingSceenType = LoadingScreenType.Winner;
			                                                     });
		}

		/// <summary>
		/// Looks up the level and asks for the chapter's gift. With no gift it exits at once. Skill
		/// gifts that cannot be granted, because the skill is missing, the count would pass 99 or
		/// the skill level is already at least 1, fall back to Obtain2Gems, which sets up its own
		/// exit.
		/// </summary>
		private void ShowGiftPopup()
		{
			Sprite bonus = null;
			string str = string.Empty;
			int gems = 0;
			LevelDesc level = SingletonBehaviour<GameGlobals>.Instance.StoryLine.FindLevel(SingletonBehaviour<GameGlobals>.Instance.ToLoadLevelObject.name);
			if (level != null)
			{
				GiftDesc giftDesc = SingletonBehaviour<GameGlobals>.Instance.Gifts.ObtainGift(level.Chapter.Name, GetRealName());
				if (giftDesc == null)
				{
					WinExit();
					return;
				}
				if (giftDesc.Type == CSDType.PowerupCount)
				{
					Skill skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Get(giftDesc.SkillName);
					if ((bool)skill)
					{
						// For example, a count of 97 with a gift of 3 gives 100, which goes to the
						// gems fallback instead.
						if (skill.Count.Value + giftDesc.OnGiftCount <= 99)
						{
							// The icon comes from index Level minus 1, or index 0 when Level is 0.
							SkillLevel skillLevel = skill.Levels[skill.Level == 0 ? skill.Level : skill.Level - 1];
							bonus = skillLevel.Icon;
							str = skillLevel.Description;
							SingletonBehaviour<GameGlobals>.Instance.Skills.IncreaceCount(skill.Id, giftDesc.OnGiftCount, true);
						}
						else
						{
							Obtain2Gems();
							return;
						}
					}
					else
					{
						Obtain2Gems();
						return;
					}
				}
				else if (giftDesc.Type == CSDType.SkillLevel)
				{
					Skill skill = SingletonBehaviour<GameGlobals>.Instance.Skills.Get(giftDesc.SkillName);
					if ((bool)skill)
					{
						if (skill.Level < 1)
						{
							SkillLevel skillLevel = skill.Levels[skill.Level == 0 ? skill.Level : skill.Level - 1];
							bonus = skillLevel.Icon;
							str = skillLevel.Description;
							SingletonBehaviour<GameGlobals>.Instance.Skills.IncreaceCount(skill.Id, 1, true);
						}
						else
						{
							Obtain2Gems();
							return;
						}
					}
					else
					{
						Obtain2Gems();
						return;
					}
				}
				// The unlimited-life range test depends on the declared order of the CSDType
				// values from UnllimLife1h to UnllimLife6h.
				if (giftDesc.Type == CSDType.Gems && giftDesc.OnGiftCount > 0)
				{
					str = Localization.GetLocalizedString("key_yougetjems", giftDesc.OnGiftCount);
					bonus = Resources.Load<Image>("rewards/PremiumCurrency").sprite;
					gems = giftDesc.OnGiftCount;
					SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Analytics.SetAddOperationReason(CurrencyAddReason.Gift);
					SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Add(giftDesc.OnGiftCount, true);
				}
				else if (giftDesc.Type >= CSDType.UnllimLife1h && giftDesc.Type <= CSDType.UnllimLife6h)
				{
					str = Localization.GetLocalizedString("key_gifthours");
					bonus = Resources.Load<Image>("rewards/UnlimLive").sprite;
					switch (giftDesc.Type)
					{
						case CSDType.UnllimLife1h:
							str = str + " " + string.Format(Localization.GetLocalizedString("key_hour"), 1);
							AddUndyendTime(TimeSpan.FromHours(1.0));
							break;
						case CSDType.UnllimLife2h:
							str = str + " " + string.Format(Localization.GetLocalizedString("key_hours"), 2);
							AddUndyendTime(TimeSpan.FromHours(2.0));
							break;
						case CSDType.UnllimLife4h:
							str = str + " " + string.Format(Localization.GetLocalizedString("key_hours"), 4);
							AddUndyendTime(TimeSpan.FromHours(4.0));
							break;
						case CSDType.UnllimLife6h:
							str = str + " " + string.Format(Localization.GetLocalizedString("key_hours"), 6);
							AddUndyendTime(TimeSpan.FromHours(6.0));
							break;
					}
				}
				// The reward popup needs both an icon and text, and its close leads to WinExit.
				// Otherwise only an error is logged.
				if (bonus != null && str.Length > 0)
				{
					UIManager.WindowScriptPair<RewardsPopUp> windowScriptPair = RewardsPopUp.ShowGift(bonus, str, giftDesc.Type, gems);
					windowScriptPair.winScript.CloseCallback += WinExit;
				}
				else
					UnityEngine.Debug.LogError("GameplayLoop::ShowGiftPopup() - Can't show gift reward.");
			}
		}

		/// <summary>
		/// Asks for the "Gift" purchase data through UpdatePurchaseData. The callback reads the
		/// first product's Value, adds that many gems with the Gift reason, shows the reward popup
		/// and calls WinExit when it closes.
		/// </summary>
		private void Obtain2Gems()
		{
			Action action = (() =>{
				                              List<InAppProduct> list = Integration.Instance.DB.GetPurchaseData("Gift", 0);
				                              string text = string.Format(Localization.GetLocalizedString("key_yougain"), list[0].Value) + " " + Localization.GetLocalizedString("key_gems") + "!";
				                              Sprite bonus = Resources.Load<Image>("rewards/PremiumCurrency").sprite;
				                              SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Analytics.SetAddOperationReason(CurrencyAddReason.Gift);
				                              SingletonBehaviour<GameGlobals>.Instance.CurrencyCount.Add(list[0].Value, true);
				                              UIManager.WindowScriptPair<RewardsPopUp> windowScriptPair = RewardsPopUp.ShowGift(bonus, text, CSDType.Gems, list[0].Value);
				                              windowScriptPair.winScript.CloseCallback += WinExit;
			                              });
			Integration.Instance.DB.UpdatePurchaseData("Gift", action);
		}

		/// <summary>
		/// When the unlimited-life time has already passed, it restarts from the current in-game
		/// time before the span is added. Time left over is extended instead: 10 minutes left plus
		/// a 2 hour gift gives 2 hours 10 minutes. The data is then marked dirty.
		/// </summary>
		private void AddUndyendTime(TimeSpan span)
		{
			if (SingletonBehaviour<GameGlobals>.Instance.UndyendTime < SingletonBehaviour<GameGlobals>.Instance.GlobalIngameTime)
				SingletonBehaviour<GameGlobals>.Instance.UndyendTime = SingletonBehaviour<GameGlobals>.Instance.GlobalIngameTime;
			SingletonBehaviour<GameGlobals>.Instance.UndyendTime += span;
			SingletonBehaviour<GameGlobals>.Instance.isDataDirty = true;
		}
		
		/// <summary>
		/// Describes one queued field effect. Update reads Type, Element and MultiColorId from it,
		/// and MultiColorId stays -1 unless it is set.
		/// </summary>
		public class FieldEffectInfo
		{
			public FieldEffectTypes Type;
			public MatchElement Element;
			public float WaitTime;
			public int Variant1;
			public int Variant2;
			public int MultiColorId = -1;
			public int Count;
			public bool Removed;
			public bool Horizontal;
		}
	}
}

/*
 * Turns touches on the match-3 field into cell selection, swaps and counted moves. Each entry
 * point first refuses input while a panel lock, fade-in, monster feedback, message or input block
 * is active, or the level is finished, and again while the field is busy: shuffling, swapping,
 * falling or destroyed bricks, flying fruits, a temporary block, or queued combinations. A first
 * selection stores PrimaryCell, computes PosibleCombinations and shows them with alternate
 * sprites. A second selection on a neighbour tries special, quad and line matches in turn, then
 * either swaps and counts a move or plays the wrong-swap animation. LockUserInput is set on
 * selection and cleared by UserReleased or a cancelled selection.
 */
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using UnityEngine;

namespace Match3 {
	public partial class MatchLevel : MonoBehaviour {
		#region public members
		public bool IsEnabled { get; set; }
		/// <summary>
		/// The setter notifies Addons on every assignment, including false and repeated values.
		/// </summary>
		public bool IsFieldDirty {
			get { return _isFieldDirty; }
			set {
				_isFieldDirty = value;
				Addons.FieldIsDirty ();
			}
		}
		public bool LoseMoveInposible { get; set; }
		public Area Area { get; set; }
		public StencilArea StencilArea { get; set; }
		/// <summary>
		/// Any value above zero blocks all three input entry points until it returns to zero.
		/// </summary>
		public int FlyFruitsCount { get; set; }
		public float BlockFallDownTemp { get; set; }
		#endregion

		/// <summary>
		/// Skills.CellPress sees the press first; only if it does not consume it and the cell is
		/// Selectable does the cell become the primary selection. A cell holding any
		/// OneTouchDestroy element is registered as a combination at once and never becomes
		/// selected.
		/// </summary>
		public void UserSelectPrimary(MatchCell cell) {
			if (!IsEnabled ||
				AnimatedPanel.LockPanel != null ||
				SingletonBehaviour<GameGlobals>.Instance.Fade.FadeStatus == FadeStatus.FadeIn ||
				Addons.Monsters.AnyFeedback ||
				SingletonBehaviour<GameGlobals>.Instance.MessageShown ||
				SingletonBehaviour<GameGlobals>.Instance.BlockInput ||
				SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.Win)
				return;

			// Input is ignored while anything on the field is still moving or resolving, so a new
			// selection never starts mid-animation.
			if (Shufling || cell == null || cell.Atacked || SwappedElementsCount != 0 || FallBricks.Any () || DestroyBricks.Any () || FlyFruitsCount > 0 || TemporaryBlockId >= 0)
				return;
			if (_combinationsQueue.Count > 0)
				return;
			if (PrimaryCell == null) {
				// While LockUserInput is set, presses go only to skills and cannot start a new
				// selection.
				if (!LockUserInput) {
					if (!SingletonBehaviour<GameGlobals>.Instance.Skills.CellPress (cell) && cell.Selectable) {
						if (cell.Elements.Any (elm => elm.OneTouchDestroy)) {
							RegisterCombination (new CombinationInfo (cell, false));
							return;
						}
						PrimaryCell = cell;
						PosibleCombinations = CheckPosibleCombination (PrimaryCell);
						ShowPosibleCombinations ();
						PrimaryCell.PlaySelected ();
						LockUserInput = true;
					}
				} else {
					SingletonBehaviour<GameGlobals>.Instance.Skills.CellPress (cell);	
				}
			} else {
				// With a cell already selected, a press consumed by a skill cancels the selection.
				// Otherwise nothing happens here, because the swap belongs to UserSelectSecondary.
				if (SingletonBehaviour<GameGlobals>.Instance.Skills.CellPress (cell)) {
					PrimaryCell.StopPlaySelected ();
					HidePosibleCombinations ();
					PrimaryCell = null;
					LockUserInput = false;
				}
			}
		}

		public void UserSelectSecondary(MatchCell cell) {
			// Unlike the primary selection, which is refused only after a win, swaps are refused
			// once the level has any finish type (None is a level in play).
			if (!IsEnabled ||
				AnimatedPanel.LockPanel != null ||
				SingletonBehaviour<GameGlobals>.Instance.Fade.FadeStatus == FadeStatus.FadeIn ||
				Addons.Monsters.AnyFeedback ||
				SingletonBehaviour<GameGlobals>.Instance.MessageShown ||
				SingletonBehaviour<GameGlobals>.Instance.BlockInput ||
				SingletonBehaviour<GameGlobals>.Instance.LevelFinishType != FinishType.None)
				return;
			if (Shufling || cell == null || cell.Atacked || SwappedElementsCount != 0 || FallBricks.Any () || DestroyBricks.Any () || FlyFruitsCount > 0 || TemporaryBlockId >= 0)
				return;
			if (_combinationsQueue.Count > 0)
				return;
			// A swap needs a selected cell and a second cell that differs from it.
			if (PrimaryCell == null || PrimaryCell == cell)
				return;
			
			// SecondaryCell is set before HidePosibleCombinations so that its sprite is also reset
			// to the default.
			SecondaryCell = cell;
			PrimaryCell.StopPlaySelected ();
			HidePosibleCombinations ();

			// Choosing a non-neighbour cancels the selection with no animation and unlocks input.
			if (!PrimaryCell.IsNeighbor (cell)) {
				PrimaryCell = null;
				LockUserInput = false;
				return;
			}

			// A neighbour that is not Selectable plays the failed-swap animation, but
			// LockUserInput stays set.
			if (!cell.Selectable) {
				SwapElementsWrong (PrimaryCell, cell);
				PrimaryCell = null;
				return;
			}
			
			var waitForSwap = false;
			// Checks run in a fixed order: specials, quad both ways, then line matches both ways.
			// The special branch captures both cells in locals because PrimaryCell is cleared
			// below before the tween's OnKill registers the combination.
			if (CheckMoveSpecials (PrimaryCell, cell)) {
				SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
				var primary = PrimaryCell;
				var second = cell;
				var sequence = SwapElements (PrimaryCell, cell);
				sequence.OnKill (() => {
					RegisterCombination(new CombinationInfo(new List<MatchCell> { primary, second }, false));
				});
				waitForSwap = true;
			} else {
				// Проверяем основную комбинации (квадрат в УГОЛ вертикальная комбинация в УГОЛ)
				var check = CheckMoveQuad (PrimaryCell, cell);
				if (check != null) {
					SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
					SwapElements (PrimaryCell, cell);
					waitForSwap = true;
				} else {
					// The reverse quad check still swaps in primary-then-second order, unlike the
					// reverse line check below.
					check = CheckMoveQuad (cell, PrimaryCell);
					if (check != null) {
						SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
						SwapElements (PrimaryCell, cell);
						waitForSwap = true;
					} else {
						check = CheckMove (PrimaryCell, cell);
						// A line result counts only with more than one cell; a single-cell or null
						// result falls through to the reverse check.
						if (check != null && check.Count > 1) {
							SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
							SwapElements (PrimaryCell, cell);
							waitForSwap = true;
						} else {
							check = CheckMove (cell, PrimaryCell);
							if (check != null && check.Count > 1) {
								SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
								SwapElements (cell, PrimaryCell);
								waitForSwap = true;
							}
						}
					}
				}
			}
			
			// The chain counters are reset on every second selection, whether or not a swap
			// happened.
			MatchNumber = 1;
			FallingNumber = 0;
			AutoFallBrickCount = 0;

			if (waitForSwap) {
				IsFieldDirty = true;
				PrimaryCell = null;
				UnstopAllVirusFamily ();
				Addons.PlayerMove ();
				// A life is taken only on the level's first move, and only if one remains and
				// GlobalIngameTime has reached UndyendTime.
				if (SingletonBehaviour<GameGlobals>.Instance.LevelMoves == 0 && SingletonBehaviour<GameGlobals>.Instance.LifeCount > 0 && SingletonBehaviour<GameGlobals>.Instance.UndyendTime <= SingletonBehaviour<GameGlobals>.Instance.GlobalIngameTime) {
					SingletonBehaviour<GameGlobals>.Instance.LifeCount--;
				}
				SingletonBehaviour<GameGlobals>.Instance.LevelMoves++;

				Addons.Monsters.ActivateRulez (null, -1, MonsterRule.RuleType.OnMove, CombinationTypes.Any);
				// Skills receive UserMove 0.7 seconds after the swap is started.
				Farfalla.TimeBomb.Create (null, 0.7f, "TimePauseDecreaceCount").OnComplete += a => {
					SingletonBehaviour<GameGlobals>.Instance.Skills.UserMove();
				};
			} else {
				// When no check matched, the failed-swap animation plays and the selection is
				// dropped.
				if (PrimaryCell != null) {
					SwapElementsWrong (PrimaryCell, cell);
					PrimaryCell = null;
				}
			}
		}

		/// <summary>
		/// Does primary selection and swap in one call, with the same lock rules as
		/// UserSelectPrimary. Like the primary path, it refuses input only after a win rather than
		/// after any finish. The first press selects the cell; a later press on a neighbour
		/// performs the swap.
		/// </summary>
		public void UserPressed(MatchCell cell) {
			if (!IsEnabled ||
				AnimatedPanel.LockPanel != null ||
				SingletonBehaviour<GameGlobals>.Instance.Fade.FadeStatus == FadeStatus.FadeIn ||
				Addons.Monsters.AnyFeedback ||
				SingletonBehaviour<GameGlobals>.Instance.MessageShown ||
				SingletonBehaviour<GameGlobals>.Instance.BlockInput ||
				SingletonBehaviour<GameGlobals>.Instance.LevelFinishType == FinishType.Win)
				return;

			if (Shufling || cell == null || cell.Atacked || SwappedElementsCount != 0 || FallBricks.Any () || DestroyBricks.Any () || FlyFruitsCount > 0 || TemporaryBlockId >= 0)
				return;
			if (_combinationsQueue.Count > 0)
				return;
			if (PrimaryCell == null) {
				if (!LockUserInput) {
					if (!SingletonBehaviour<GameGlobals>.Instance.Skills.CellPress (cell) && cell.Selectable) {
						if (cell.Elements.Any (elm => elm.OneTouchDestroy)) {
							RegisterCombination (new CombinationInfo (cell, false));
							return;
						}
						PrimaryCell = cell;
						PosibleCombinations = CheckPosibleCombination (PrimaryCell);
						ShowPosibleCombinations ();
						PrimaryCell.PlaySelected ();
						LockUserInput = true;
					}
				} else {
					SingletonBehaviour<GameGlobals>.Instance.Skills.CellPress (cell);	
				}
			} else {
				if (SingletonBehaviour<GameGlobals>.Instance.Skills.CellPress (cell)) {
					PrimaryCell.StopPlaySelected ();
					HidePosibleCombinations ();
					PrimaryCell = null;
					LockUserInput = false;
				}				
			}
			
			// A press that has just selected this cell leaves PrimaryCell equal to cell, so the
			// call ends before any swap is tried.
			if (PrimaryCell == null || PrimaryCell == cell) {
				return;
			}
			
			SecondaryCell = cell;
			PrimaryCell.StopPlaySelected ();
			HidePosibleCombinations ();
			if (!PrimaryCell.IsNeighbor (cell)) {
				PrimaryCell = null;
				LockUserInput = false;
				return;
			}

			if (!cell.Selectable) {
				SwapElementsWrong (PrimaryCell, cell);
				PrimaryCell = null;
				return;
			}

			var waitForSwap = false;
			if (CheckMoveSpecials (PrimaryCell, cell)) {
				SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
				var primary = PrimaryCell;
				var second = cell;
				var sequence = SwapElements (PrimaryCell, cell);
				sequence.OnKill (() => {
					RegisterCombination(new CombinationInfo(new List<MatchCell> { primary, second }, false));
				});
				waitForSwap = true;
			} else {
				// Проверяем основную комбинации (квадрат в УГОЛ вертикальная комбинация в УГОЛ)
				var check = CheckMoveQuad (PrimaryCell, cell);
				if (check != null) {
					SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
					SwapElements (PrimaryCell, cell);
					waitForSwap = true;
				} else {
					check = CheckMoveQuad (cell, PrimaryCell);
					if (check != null) {
						SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
						SwapElements (PrimaryCell, cell);
						waitForSwap = true;
					} else {
						check = CheckMove (PrimaryCell, cell);
						if (check != null && check.Count > 1) {
							SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
							SwapElements (PrimaryCell, cell);
							waitForSwap = true;
						} else {
							check = CheckMove (cell, PrimaryCell);
							if (check != null && check.Count > 1) {
								SingletonBehaviour<GameGlobals>.Instance.Skills.BeforeSwapCells ();
								SwapElements (cell, PrimaryCell);
								waitForSwap = true;
							}
						}
					}
				}
			}

			MatchNumber = 1;
			FallingNumber = 0;
			AutoFallBrickCount = 0;
			// This branch mirrors the UserSelectSecondary ending: a move is counted and skills are
			// notified only when a swap was started.
			if (waitForSwap) {
				IsFieldDirty = true;
				PrimaryCell = null;
				UnstopAllVirusFamily ();
				Addons.PlayerMove ();
				if (SingletonBehaviour<GameGlobals>.Instance.LevelMoves == 0 && SingletonBehaviour<GameGlobals>.Instance.LifeCount > 0 && SingletonBehaviour<GameGlobals>.Instance.UndyendTime <= SingletonBehaviour<GameGlobals>.Instance.GlobalIngameTime) {
					SingletonBehaviour<GameGlobals>.Instance.LifeCount--;
				}				
				SingletonBehaviour<GameGlobals>.Instance.LevelMoves++;

				Addons.Monsters.ActivateRulez (null, -1, MonsterRule.RuleType.OnMove, CombinationTypes.Any);
				Farfalla.TimeBomb.Create (null, 0.7f, "TimePauseDecreaceCount").OnComplete += a => {
					SingletonBehaviour<GameGlobals>.Instance.Skills.UserMove();
				};
			} else {
				if (PrimaryCell != null) {
					SwapElementsWrong (PrimaryCell, cell);
					PrimaryCell = null;
				}
			}
		}

		/// <summary>
		/// Lifting the finger clears the lock, so the next press can select a cell again.
		/// </summary>
		public void UserReleased(MatchCell cell) {
			LockUserInput = false;
		}

		/// <summary>
		/// Only the Gameplay-layer element of each cell is changed. Cells with no such element or
		/// no WonderSprite keep their current sprite.
		/// </summary>
		public void ShowPosibleCombinations() {
			if (PosibleCombinations != null) {
				using (var iter = PosibleCombinations.GetEnumerator ()) {
					while (iter.MoveNext ()) {
						MatchCell cell = iter.Current;
						MatchElement elm = cell.Element (FieldLayersType.Gameplay);
						if (elm == null)
							continue;
						if (elm.WonderSprite != null) {
							SpriteRenderer rend = elm.GetComponent<SpriteRenderer> ();
							rend.sprite = elm.WonderSprite;
						}
					}
				}
			}
		}

		/// <summary>
		/// Restores DefaultSprite on every highlighted cell. Elements without a DefaultSprite keep
		/// the highlight sprite.
		/// </summary>
		public void HidePosibleCombinations() {
			if (PosibleCombinations != null) {
				using (var iter = PosibleCombinations.GetEnumerator ()) {
					while (iter.MoveNext ()) {
						MatchCell cell = iter.Current;
						MatchElement elm = cell.Element (FieldLayersType.Gameplay);
						if (elm == null)
							continue;
						if (elm.DefaultSprite != null) {
							SpriteRenderer rend = elm.GetComponent<SpriteRenderer> ();
							rend.sprite = elm.DefaultSprite;
						}
					}
				}
			}		
		
			// Clearing the list means a second call resets only SecondaryCell, since there is
			// nothing left to iterate.
			PosibleCombinations = null;
			if (SecondaryCell != null) {
				MatchElement elm = SecondaryCell.Element (FieldLayersType.Gameplay);
				if (elm != null && elm.DefaultSprite != null) {
					SpriteRenderer rend = elm.GetComponent<SpriteRenderer> ();
					rend.sprite = elm.DefaultSprite;
				}
			}
		}
	}
}

/*
 * Runs one enemy in a match-3 level: it draws a life bar, takes damage from matched elements that
 * fly to it, and queues rule objects that react to damage, moves, time, combos and
 * destroyed-element counts. Initialize must run first, because it caches the skeleton, builds the
 * bar and points every rule back at this monster. OnDestroyElement adds damage at once, but it
 * plays sounds, reports the kill and activates rules only when the flying-element tween completes.
 * ActivateRulez queues the matching rules into ExecuterRulez, which Update drains one rule per
 * frame. PushDamegeValues and PopDamageVelues swap the damage table, and the static helpers pick
 * board cells for rule effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Zenrevik;
using Match3;
using UnityEngine;
using Spine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonAnimation))]
public class Monster : MonoBehaviour
{
#region public members
	public Sprite Icon;

	public SkeletonAnimation Animation;
	/// <summary>
	/// Maximum hit points; CurrentDamage counts up toward this value instead of Health counting
	/// down.
	/// </summary>
	public int Health;
	public MonsterRangeType Range;
	public MonsterLifeBarStyleType LifeBarStyle;
	public string DamageSound;
	
	/// <summary>
	/// Candidate rules; ActivateRulez removes a rule once its NumberOfRepetitions drops to zero or
	/// below.
	/// </summary>
	public List<MonsterRule> Rulez = new List<MonsterRule>();
	/// <summary>
	/// Pairs of element InternalId (Key) and damage per hit (Value); this table is replaced while
	/// PushDamegeValues is in effect.
	/// </summary>
	public List<IntPairS> DamageElements = new List<IntPairS>();
	public Color HealthBarColor = new Color();
	/// <summary>
	/// Rules waiting to run; ActivateRulez fills it and Update takes one rule per frame.
	/// </summary>
	public readonly Queue<MonsterRule> ExecuterRulez = new Queue<MonsterRule>();

	#endregion
	
	#region private & protected members

	private SpriteRenderer _healthBar { get; set; }
	private TextMesh _healValue { get; set; }
	public static float FEDBACK_WAIT_TIME = 3.0f;

	/// <summary>
	/// Dirty flag for the life bar; it starts true so the first Update draws the bar, and each
	/// landed hit sets it again.
	/// </summary>
	private bool _doUpdateLive = true;
	private MonsterRule ExecutingRule { get; set; }
	/// <summary>
	/// Icon on the WithLabel bar that shows the first damage element; it is hidden while the damage
	/// table is pushed.
	/// </summary>
	private SpriteRenderer FruitSprite;
	
	/// <summary>
	/// Saved damage table while pushed; it is empty before any push and after a pop.
	/// </summary>
	public List<IntPairS> OldDamageElements = new List<IntPairS>();
	
	#endregion

	#region properties

	public int CurrentDamage { get; set; }
	/// <summary>
	/// HasKilled is set as soon as the added damage reaches Health, before the fatal tween lands,
	/// so later hits are ignored; IsKilled stops both rule processing in Update and ActivateRulez.
	/// </summary>
	public bool IsKilled { get; set; }
	public bool HasKilled { get; set; }
	/// <summary>
	/// While above zero, hits skip the "damage1" animation and activate rules at once; PoolElement
	/// resets it to zero.
	/// </summary>
	public float InFeedback { get; set; }
	public int SlotIndex { get; set; }
	public float LastDamageTime { get; set; }
	public bool ReadyForBurial { get; set; }

	#endregion
	
	#region functions

	public void Initialize()
	{
		Animation = GetComponent<SkeletonAnimation>();
		
		SkeletalAnimationTools.PlayAnimation( Animation, "idle", true );
		// Shifts playback speed by up to ±0.1, so several monsters of the same kind do not idle in
		// lockstep.
		Animation.state.TimeScale += RandomHelper.Float( -0.1f, 0.1f );
		SlotIndex = -1;

		Vector3 size = SkeletalAnimationTools.GetSize( Animation );
	
		switch ( LifeBarStyle )
		{
			case MonsterLifeBarStyleType.WithLabel:
				// The labelled bar is parented to the monster and offset right by a tenth of the
				// skeleton width and down by 0.5.
				GameObject barObject = Instantiate( Resources.Load<GameObject>( "monster_bars/MonsterMind" ) );
				barObject.transform.SetParent( gameObject.transform );
				barObject.transform.localPosition = new Vector2(barObject.transform.localPosition.x + (SkeletalAnimationTools.GetSize(Animation).x / 10), barObject.transform.localPosition.y - 0.5f);
				if (GameGlobals.AspectRatio == AspectRatio.AS_16_9)
				{
					gameObject.transform.localScale = new Vector3(1.2f, 1.2f);
				}
				var shadow = gameObject.transform.FindChild("Shadow");
				if (shadow != null)
				{
					shadow.transform.localPosition = new Vector2(shadow.transform.localPosition.x, shadow.transform.localPosition.y + 0.1f);
				}

				// Levels with destination elements hide the shadow and move the bar again; on
				// non-16:9 screens they also shrink the monster to 0.85.
				if (GameGlobals.Instance.CurrentLevel.NeedDestinationElementsCount > 0)
				{
					if (shadow != null)
					{
						shadow.gameObject.SetActive(false);
					}
					if (GameGlobals.AspectRatio != AspectRatio.AS_16_9)
					{
						gameObject.transform.localScale = new Vector3(0.85f, 0.85f);
						barObject.transform.localPosition = new Vector2(barObject.transform.localPosition.x + 1.5f, barObject.transform.localPosition.y - 0.5f);
					}
					else
					{
						barObject.transform.localPosition = new Vector2(barObject.transform.localPosition.x + 1.2f, barObject.transform.localPosition.y + 0.31f);
					}
				}
				
				SpriteRenderer[] bar = barObject.GetComponentsInChildren<SpriteRenderer>();
				FruitSprite = bar.FirstOrDefault( spr => spr.name == "FruitSprite" );
				if ( FruitSprite != null )
				{
					// Takes the first damage entry's key to choose the icon sprite from the
					// element pool.
					var def = DamageElements.First();
					FruitSprite.sprite = GameGlobals.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == def.Key).DefaultSprite;
					FruitSprite.sortingOrder = 2;
					FruitSprite.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
				}
				// The text is sorted at 4, which draws it above the fruit icon at order 2.
				_healValue = barObject.GetComponentInChildren<TextMesh>();
				MeshRenderer meshRenderer = _healValue.gameObject.GetComponent<MeshRenderer>();
				meshRenderer.sortingOrder = 4;
				break;
			case MonsterLifeBarStyleType.WithOutLabel:
				barObject = Instantiate( Resources.Load<GameObject>( "monster_bars/MonsterMindWO" ) );
				barObject.transform.SetParent( gameObject.transform );
				_healValue = barObject.GetComponentInChildren<TextMesh>();
				meshRenderer = _healValue.gameObject.GetComponent<MeshRenderer>();
				meshRenderer.sortingOrder = 2;
				break;
			case MonsterLifeBarStyleType.ProgressBar:
				barObject = Instantiate( Resources.Load<GameObject>( "monster_bars/MonsterLifeBar" ) );
				_healthBar = barObject.GetComponent<SpriteRenderer>();
				if ( _healthBar != null )
				{
					// Tints the bar through the shader's _Color property; only this style uses
					// _healthBar, so only it shows a percentage.
					_healthBar.material.SetColor( "_Color", HealthBarColor );
				}
				_healValue = barObject.GetComponentInChildren<TextMesh>();
				meshRenderer = _healValue.gameObject.GetComponent<MeshRenderer>();
				meshRenderer.sortingOrder = 2;
				break;
		}

		// Each rule gets a back-reference so its own code can reach this monster.
		foreach ( MonsterRule rule in Rulez )
		{
			rule.Monster = this;
		}
	}

	void Update()
	{
		// The bar is recomputed only when a hit has landed, not on every frame.
		if ( _doUpdateLive )
		{
			_doUpdateLive = false;
			
			if ( _healthBar != null )
			{				
				// Fraction of health left, for example Health 40 and CurrentDamage 30 give 0.25,
				// which shows as "25 %".
				float progress = (float)(Health - CurrentDamage) / Health;
				_healthBar.material.SetFloat( "_Progress", progress );
				if(_healValue != null)
				{
					float hv = progress*100;
				
					// A tiny remainder rounds up to 1, so for example Health 500 and damage 499
					// give 0.2 and show "1 %" rather than "0 %".
					if ( hv > 0 && hv < 1 )
					{
						hv = 1;
					}
					_healValue.text = (int)hv + " %";
				}
			} 
			else 
			if (_healValue != null) 
			{
				// Styles without a progress bar show the raw hit points left, such as "10" for 40
				// minus 30.
				_healValue.text = (Health - CurrentDamage).ToString();
			}
		}

		// A killed monster still has its bar refreshed above, but it runs no rules.
		if ( IsKilled )
		{
			return;			
		}
		
		// A rule is dequeued on one frame and gets a single Continue call on the next; the
		// following rule is dequeued in that same step, so queued rules run one per frame.
		if ( ExecutingRule != null )
		{
			ExecutingRule.Continue();
			ExecutingRule = ExecuterRulez.Count > 0 ? ExecuterRulez.Dequeue() : null;
		} else
		if ( ExecuterRulez.Count > 0 )
		{
			ExecutingRule = ExecuterRulez.Dequeue();
		}
	}

	public bool Damaged( int elementId )
	{
		
		// Matches the id directly or through a damage element's ClassicRelation; entries whose key
		// is not in the pool are skipped, and an empty table gives false.
		if (DamageElements.Select(damageElement => GameGlobals.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == damageElement.Key)).Where(dElement => dElement != null).Any(dElement => dElement.InternalId == elementId || dElement.ClassicRelation.Contains(elementId)))
			return true;
		return false;
	}
	
	public bool DamagedNative( int elementId )
	{
		// Same test against the saved table, so callers can check the original weaknesses while a
		// push is in effect.
		if (OldDamageElements.Select(damageElement => GameGlobals.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == damageElement.Key)).Where(dElement => dElement != null).Any(dElement => dElement.InternalId == elementId || dElement.ClassicRelation.Contains(elementId)))
			return true;
		return false;
	}
	
	public int DamagedValue( int elementId )
	{
		// Needs an exact key match and does not consult ClassicRelation; it returns -1 when there
		// is none, and with duplicate keys the first entry wins.
		if ( DamageElements.All( p => p.Key != elementId ) )
		{
			return -1;
		}
		return DamageElements.FirstOrDefault( p => p.Key == elementId ).Value;
	}

	public void OnDestroyElement( Monsters addon, int elementId, MatchCell cell, bool withPause = false, bool nofidback = false)
	{
		if ( IsKilled || HasKilled )
			return;
		
		// Each matching entry adds its own Value and launches its own tween, so when both {5:10}
		// and {7:3} match, damage grows by 13 and two fruits fly.
		foreach ( IntPairS damageElement in DamageElements )
		{
			MatchElement dElement = GameGlobals.Instance.Elements.Pool.FirstOrDefault( elm => 
				elm.InternalId == damageElement.Key );
			if ( dElement == null )
			{
				continue;
			}

		    if (dElement.InternalId != elementId && !dElement.ClassicRelation.Contains(elementId))
		    {
		        continue;
		    }
		    // Damage is added now, before the tween, so HasKilled flips at once and later calls
		    // return early.
		    CurrentDamage += damageElement.Value;
		    if ( CurrentDamage >= Health )
		    {
		        HasKilled = true;
		    }
		    // The element flies from the cell to the monster; everything below runs only when it
		    // arrives.
		    GameGlobals.Instance.LevelMain.GoFruitTo( cell.BrickPosition, transform.position, elementId, withPause, false, true ).OnComplete( () =>
		        {
		            _doUpdateLive = true;
		            if (!string.IsNullOrEmpty(DamageSound))
						SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(DamageSound);						
					else
						SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(Range == MonsterRangeType.Boss ? "matchBossDemage" : "matchGetDemage");

		            // The kill clamps the damage to Health, which RestoreIdle relies on, and drops
		            // any queued or running rule before the addon is told.
		            if ( CurrentDamage >= Health )
		            {
		                CurrentDamage = Health;
		                ExecuterRulez.Clear();
		                ExecutingRule = null;
		                addon.OnMonsterKill( this );
		            } else
		            {
		                MatchElement elem = GameGlobals.Instance.Elements.Pool.FirstOrDefault( elm => elm.InternalId == elementId );
		                if ( elem != null )
		                {
		                    // Every destroy-effect branch behaves alike: outside feedback,
		                    // "damage1" plays and its Complete restores idle, then fires the
		                    // Damage and AnyDamage rules unless nofidback is set; in feedback the
		                    // rules fire at once and nofidback is not checked.
		                    if ( elem.DestroyEffect == SelfDestroyEffects.HorizontalLine || elem.DestroyEffect == SelfDestroyEffects.VerticalLine )
		                    {
                                if (InFeedback <= 0)
                                {
                                    Animation.state.SetAnimation(0, "damage1", true).Complete += (a, b, c) =>
		                            {
		                                RestoreIdle();
		                                if (nofidback)
		                                    return;
                                        ActivateRulez(cell, elementId, MonsterRule.RuleType.Damage, MatchLevel.CombinationTypes.Any);
                                        ActivateRulez(cell, elementId, MonsterRule.RuleType.AnyDamage, MatchLevel.CombinationTypes.Any);
		                            };
                                }
                                else
                                {
                                    ActivateRulez(cell, elementId, MonsterRule.RuleType.Damage, MatchLevel.CombinationTypes.Any);
                                    ActivateRulez(cell, elementId, MonsterRule.RuleType.AnyDamage, MatchLevel.CombinationTypes.Any);
                                }
                            } else
		                    if ( elem.DestroyEffect == SelfDestroyEffects.MinWidthSquare || elem.DestroyEffect == SelfDestroyEffects.Radius || elem.DestroyEffect == SelfDestroyEffects.WidthMinSquareAndRadius || elem.DestroyEffect == SelfDestroyEffects.Square)
                            {
                                if (InFeedback <= 0)
                                {
                                    Animation.state.SetAnimation(0, "damage1", true).Complete += (a, b, c) =>
		                            {
		                                RestoreIdle();
		                                if (nofidback)
		                                    return;
                                        ActivateRulez(cell, elementId, MonsterRule.RuleType.Damage, MatchLevel.CombinationTypes.Any);
		                                ActivateRulez(cell, elementId, MonsterRule.RuleType.AnyDamage, MatchLevel.CombinationTypes.Any);
		                            };
                                }
                                else
                                {
                                    ActivateRulez(cell, elementId, MonsterRule.RuleType.Damage, MatchLevel.CombinationTypes.Any);
                                    ActivateRulez(cell, elementId, MonsterRule.RuleType.AnyDamage, MatchLevel.CombinationTypes.Any);
                                }
		                    } else
                            {
                                if (InFeedback <= 0)
                                {
                                    Animation.state.SetAnimation(0, "damage1", true).Complete += (a, b, c) =>
		                            {
		                                RestoreIdle();
		                                if (nofidback)
		                                    return;
		                                ActivateRulez(cell, elementId, MonsterRule.RuleType.Damage, MatchLevel.CombinationTypes.Any);
		                                ActivateRulez(cell, elementId, MonsterRule.RuleType.AnyDamage, MatchLevel.CombinationTypes.Any);
		                            };
                                }
                                else
                                {
                                    ActivateRulez(cell, elementId, MonsterRule.RuleType.Damage, MatchLevel.CombinationTypes.Any);
                                    ActivateRulez(cell, elementId, MonsterRule.RuleType.AnyDamage, MatchLevel.CombinationTypes.Any);
                                }
                            }
		                    
		                }
		            }
		        } );
		    
		    
		}
	}

	public void RestoreIdle()
	{
		// At full damage the current animation is left alone.
		if ( CurrentDamage == Health )
		{
			return;
		}

		float progress = (float)(Health - CurrentDamage) / Health;

		// Picks the idle by the fraction left: 0.25 gives idleHardDamage, 0.5 gives idleMidDamage,
		// and 0.6 or more gives plain idle.
		if ( progress < 0.3f )
		{
		    Animation.state.SetAnimation(0, "idleHardDamage", true);
		}
		else if ( progress < 0.6f )
		{
			Animation.state.SetAnimation( 0, "idleMidDamage", true );
		} else
		{
			Animation.state.SetAnimation( 0, "idle", true );
		}
	}

	public void ActivateRulez( MatchCell cell, int elementId, MonsterRule.RuleType type, MatchLevel.CombinationTypes comboType = MatchLevel.CombinationTypes.Any )
	{
		if (IsKilled)
			return;
		
		// Removal is deferred, because changing Rulez inside the foreach would throw
		// InvalidOperationException.
		var toRemove = new List<MonsterRule>();
		
		foreach ( MonsterRule r in Rulez )
		{
			if ( r.ActionType != type )
				continue;			
			bool doAct = false;
			
			switch ( r.ActionType )
			{
				case MonsterRule.RuleType.Damage:
				    // Fires when the rule's threshold covers the hit points left, for example
				    // Health 100 and damage 85 leave 15, so MonsterDamage 20 fires.
				    if (r.MonsterDamage >= Health - CurrentDamage)
					    doAct = true;
                    break;
                case MonsterRule.RuleType.AnyDamage:
					    doAct = true;
                    break;
				case MonsterRule.RuleType.DestinationPosition:
				    if (r.DestinationHeight <= cell.IndY)
						doAct = true;
                    break;
				case MonsterRule.RuleType.OnCombination:
				    if (r.CombinationType == comboType)
						doAct = true;
                    break;
				// An empty Moves list fires on every call; otherwise the rule fires only on the
				// listed move counts.
				case MonsterRule.RuleType.OnMove:
				    if (r.Moves.Count > 0)
				    {
				        if (r.Moves.Contains(GameGlobals.Instance.LevelMoves))
				        {
				            doAct = true;
				        }
				    }
				    else
				        doAct = true;
                    break;
			    
				case MonsterRule.RuleType.OnTime:
				    // Only the first entry of Times is compared, within float tolerance.
				    if (r.Times.Count > 0 && Mathf.Approximately(GameGlobals.Instance.LevelTime, r.Times[0]))
				    {
				        doAct = true;
				    }
                    break;
				case MonsterRule.RuleType.OnGetSpecials:
					doAct = true;
					break;
				case MonsterRule.RuleType.DestructElementsCount:
				    // A reached threshold entry is removed, so each entry fires once, for example
				    // 12 destroyed of type 3 against the entry {3,10}.
				    var n = r.DestructElements.FindIndex(pr => pr.Key == elementId);
				    if (n >= 0)
				    {
				        if (GameGlobals.Instance.CurrentLevel.DestroyedBricksTypes.ContainsKey(elementId))
				        {
				            if (GameGlobals.Instance.CurrentLevel.DestroyedBricksTypes[elementId] >= r.DestructElements[n].Value)
				            {
				                r.DestructElements.RemoveAt(n);
				                doAct = true;
				            }
				        }
				    }
					break;
				
				case MonsterRule.RuleType.OnActive:
					doAct = true;
					// Sets a static flag on Monsters, which affects every monster, not only this
					// one.
					Monsters.DoFidback = true;
					break;
			}
			
			if( doAct )
			{
				// The rule is started and given its triggering cell and id before it is queued; a
				// rule that starts at zero or fewer repetitions still fires once and is then
				// removed.
				r.Begind();
				r.ActivateCell = cell;
				r.ActivateId = elementId;
				ExecuterRulez.Enqueue( r );
				r.NumberOfRepetitions--;
				if ( r.NumberOfRepetitions <= 0 )
				{
					toRemove.Add( r );
				}
			}
		}

		foreach ( MonsterRule r in toRemove )
		{
			Rulez.Remove( r );
		}
	}

	public Tweener PoolElement( MatchCell dst, int elementId )
	{
		// Marking the cell as attacked keeps ValidateCell from choosing it while the element flies
		// there.
		dst.Atacked = true;
		Tweener tween = GameGlobals.Instance.LevelMain.GoFruitTo( gameObject.transform.position, dst.BrickPosition, elementId, false, true, true );
		tween.OnComplete( () => 
		{
			// A non-negative id places that element in the cell; a negative id explodes the cell
			// instead.
			if ( elementId >= 0 )
			{
				dst.CreateElementForMonsters( elementId );
			    GameGlobals.Instance.CurrentLevel.IsFieldDirty = true;
			} else
			{
				dst.Explode();
				GameGlobals.Instance.CurrentLevel.IsFieldDirty = true;
			}
			
			dst.Atacked = false;
			InFeedback = 0.0f;
			RestoreIdle();
		});
		// The tween is returned so callers can chain more work or wait on it.
		return tween;
	}

	#endregion

	#region util

	/// <summary>
	/// Picks which bar prefab Initialize loads and how Update draws its text.
	/// </summary>
	public enum MonsterLifeBarStyleType
	{
		WithLabel,
		WithOutLabel,
		ProgressBar
	}

	/// <summary>
	/// Boss selects a separate default damage sound when DamageSound is empty.
	/// </summary>
	public enum MonsterRangeType
	{
		Minion,
		Leader,
		Boss
	}
	#endregion

	#region static functions

	public static bool ValidateCell( MatchCell cell )
	{
		// Rejects missing, disabled, blocked, attacked or empty cells before checking their
		// contents.
		if ( cell == null || !cell.IsEnabled || cell.IsBlocked || cell.Atacked || cell.IsEmpty )
			return false;
		
		// && binds tighter than ||, so the last clause rejects only effects that are neither Simple,
		// None nor Destination.
		if (cell.Elements.Any(elm => elm.Layer == FieldLayersType.Special || elm.Layer == FieldLayersType.LockedVirus || elm.Unbreak || elm.Virus
		    || elm.NeedDestination || elm.NoShufle || elm.Antivirus || elm.IsMoved || elm.AutoDestroy || elm.DestroyEffect != SelfDestroyEffects.Simple && elm.DestroyEffect != SelfDestroyEffects.None && elm.DestroyEffect != SelfDestroyEffects.Destination))
			return false;

		return true;
	}

	public static MatchCell GetRandomValidateCell()
	{
		IEnumerable<MatchCell> col = GameGlobals.Instance.CurrentLevel.SelectCells( ValidateCell );
		return RandomHelper.Any( col );
	}

	public static MatchCell GetRandomValidateCellWithOutId( int elementId )
	{
		// Valid cells whose gameplay layer does not hold the given element.
		IEnumerable<MatchCell> col = GameGlobals.Instance.CurrentLevel.SelectCells( ValidateCell )
			.Where( cls => cls.Element( FieldLayersType.Gameplay, elementId ) == null );
		return RandomHelper.Any( col );
	}

	public MatchCell GetRandomValidateCellWithId( int elementId )
	{
		// Valid cells that do hold the given element on the gameplay layer.
		IEnumerable<MatchCell> col = GameGlobals.Instance.CurrentLevel.SelectCells( ValidateCell ).
			Where( cls => ( !cls.Atacked && cls.Element( FieldLayersType.Gameplay, elementId ) ) );
		return RandomHelper.Any( col );
	}
	
	public MatchCell GetValidatedCell( int x, int y )
	{
		MatchCell cell = GameGlobals.Instance.CurrentLevel.CellAt( x, y );
		// Returns null for any position that fails ValidateCell.
		return !ValidateCell( cell ) ? null : cell;
	}

	public MatchCell GetRandomValidCell( List<Point> locations )
	{
		// Works on a copy so the caller's list is not changed; it draws positions without
		// replacement until one is valid, and returns null when all have been tried.
		var l = locations.ToList();
		while ( l.Count > 0 )
		{
			int n = RandomHelper.Int( 0, l.Count - 1 );
			MatchCell cell = GetValidatedCell( l[n].X, l[n].Y );
			if ( cell != null )
				return cell;
			l.RemoveAt( n );
		}
		return null;
	}

	public MatchCell GetRandomValidCellOnHAxis( List<Point> locations )
	{
		var l = locations.ToList();
		while ( l.Count > 0 )
		{
			int n = RandomHelper.Int( 0, l.Count - 1 );
			// Uses the chosen point's X to search its column and returns that column's first valid
			// cell.
			IEnumerator<MatchCell> m = GameGlobals.Instance.CurrentLevel.SelectVertical( l[n].X, ValidateCell ).GetEnumerator();
			if ( m.MoveNext() )
			{
				return m.Current;
			}
			l.RemoveAt( n );
		}
		return null;
	}

	public MatchCell GetRandomValidCellOnVAxis( List<Point> locations )
	{
		var l = locations.ToList();
		while ( l.Count > 0 )
		{
			int n = RandomHelper.Int( 0, l.Count - 1 );
			// Uses the chosen point's Y to search its row and returns that row's first valid cell.
			IEnumerator<MatchCell> m = GameGlobals.Instance.CurrentLevel.SelectHorizontal( l[n].Y, ValidateCell ).GetEnumerator();
			if ( m.MoveNext() )
			{
				return m.Current;
			}
			l.RemoveAt( n );
		}
		return null;
	}

	public MatchCell GetRandomValidateNeighbour( MatchCell src )
	{
		if ( src == null )
		{
			return null;
		}
		// Tracks which directions were tried, so each of the four is checked at most once, in
		// random order.
		var dirs = new Dictionary<Zenrevik.Directions.DirectionTypes, bool>
		{
			{ Zenrevik.Directions.DirectionTypes.Up, false },
			{ Zenrevik.Directions.DirectionTypes.Down, false },
			{ Zenrevik.Directions.DirectionTypes.Left, false },
			{ Zenrevik.Directions.DirectionTypes.Right, false }
		};
		MatchCell dst = null;
		while ( dst == null )
		{
			var untried = dirs.Where( p => !p.Value ).Select( p => p.Key ).ToList();
			if ( untried.Count == 0 )
			{
				return null;
			}
			Zenrevik.Directions.DirectionTypes r = RandomHelper.Any( untried );
			dirs[ r ] = true;
			// Neighbors is indexed by the direction's enum value.
			if ( ValidateCell( src.Neighbors[ (int) r ] ) )
			{
				dst = src.Neighbors[ (int) r ];
			}
		}
		return dst;
	}
	#endregion
	
	public List<IntPairS> GetNativeDamageElements()
	{
		// Returns the live list and not a copy, so changes made by callers affect the saved table.
		return OldDamageElements;
	}
	
	public void PushDamegeValues( int damageValue )
	{
		// Saves the current table and then makes every Generated pool element deal the same
		// damage; with a value of 2 and three generated elements, that gives three {id,2} entries.
		// Pushes do not nest, so a second push overwrites the saved table.
		OldDamageElements = DamageElements.ToList();
		DamageElements.Clear();
		foreach ( var el in GameGlobals.Instance.Elements.Pool.Where( el => el.Generated ) )
		{
			DamageElements.Add(new IntPairS(el.InternalId, damageValue));
		}
		
		if(FruitSprite != null)
			FruitSprite.gameObject.SetActive(false);
		
        return;
	}

	public void PopDamageVelues()
	{
		// Restores a copy of the saved table and empties the saved one, so DamagedNative returns
		// false until the next push.
		DamageElements = OldDamageElements.ToList();
	    OldDamageElements.Clear();
	    if (FruitSprite != null)
	        FruitSprite.gameObject.SetActive(true);
		return;
	}
}

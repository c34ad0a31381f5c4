/*
 * Runs the blast effects of special match pieces: horizontal and vertical lines, one- and
 * three-wide crosses, and square blasts around a cell. Each public effect reports its combination
 * to Addons.Monsters.ActivateRulez and sets the trigger's DestroyEffect to Simple. It then walks
 * outward through cell Neighbors or CellAt, giving each cell a delay that grows by
 * CellExplodePause per step, and passes every cell to ExplodeCellForEffect. That helper either
 * explodes the cell or, when waitSpecials is true and the cell holds a special piece, queues that
 * piece's own effect on the current level. Each public effect ends by exploding its origin cell,
 * calling ActiveBesides and playing a sound; the line and cross effects also add score.
 */
using UnityEngine;
using System.Linq;
using Screen = UnityEngine.Screen;
using Zenrevik;
using DG.Tweening;

namespace Match3
{
  public partial class MatchLevel
  {
    /// <summary>
    /// Explodes one cell that an effect has reached, after the given pause. With waitSpecials set,
    /// a special piece in the cell starts its own effect instead, so blasts chain. scores is handed
    /// to cell.Explode: callers pass 30 for line cells and 20 for square cells.
    /// </summary>
    private static void ExplodeCellForEffect(MatchCell cell, bool moreThanThree, int multicolorId, float pause, bool waitSpecials, int scores = 0)
    {
      // Cells that are disabled or blocked are skipped. So is a cell holding any element that
      // needs a destination, or any unbreakable element that is not a ghost. Nothing in such a
      // cell is touched, and it is not registered.
      if (cell.IsEnabled && !cell.IsBlocked && !cell.Elements.Any(elm => elm.NeedDestination || (elm.Unbreak && !elm.Ghost) ))
      {
        // Only the top element decides the outcome. An empty cell is neither registered nor
        // exploded.
        MatchElement containedelm = cell.ElementUp;

        if (containedelm != null)
        {
          // Registration happens before the special checks, so a cell is recorded even when it
          // only queues a chained effect and returns. The caller's ActiveBesides runs after all of
          // these registrations.
          RegisterBeside(cell);

          // Elements on the LockedVirus or Special layers never trigger a chain. They fall
          // straight through to a plain explosion.
          if (containedelm.Layer != FieldLayersType.LockedVirus && containedelm.Layer != FieldLayersType.Special)
          {
            if (containedelm.DestroyEffect == SelfDestroyEffects.Multicolor)
            {
              containedelm.PlayActivate();
              // With waitSpecials false, the piece still plays its activation but is then exploded
              // like a plain cell below, so its own effect never runs. The line effects and
              // ExplodeCrisCross3Effect call this with false.
              if (waitSpecials)
              {
                // The queued effect carries the element and the caller's multicolorId, and it
                // waits for this cell's pause. Returning here leaves the cell unexploded, so the
                // queued effect acts on an intact element.
                SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.RegisterEffectInfo(
                  new FieldEffectInfo { Type = FieldEffectTypes.ExplodeMulticolorEffect, Element = containedelm, MultiColorId = multicolorId }, pause);
                return;
              }
            }

            if (containedelm.DestroyEffect == SelfDestroyEffects.Around)
            {
              containedelm.PlayActivate();
              if (waitSpecials)
              {
                SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.RegisterEffectInfo(
                  new FieldEffectInfo { Type = FieldEffectTypes.ExplodeAroundEffect, Element = containedelm, MultiColorId = multicolorId }, pause);
                return;
              }
            }

            if (containedelm.DestroyEffect == SelfDestroyEffects.HorizontalLine)
            {
              containedelm.PlayActivate();
              if (waitSpecials)
              {
                SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.RegisterEffectInfo(
                  new FieldEffectInfo { Type = FieldEffectTypes.ExplodeHorizontalEffect, Element = containedelm, MultiColorId = multicolorId }, pause);
                return;
              }
            }

            if (containedelm.DestroyEffect == SelfDestroyEffects.VerticalLine)
            {
              containedelm.PlayActivate();
              if (waitSpecials)
              {
                SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.RegisterEffectInfo(
                  new FieldEffectInfo { Type = FieldEffectTypes.ExplodeVerticalEffect, Element = containedelm, MultiColorId = multicolorId }, pause);
                return;
              }
            }
          }

          // The plain path: this cell explodes after pause, with the caller's multicolorId and
          // score.
          cell.Explode(moreThanThree, multicolorId, pause, scores);
        }
      }
    }

    /// <summary>
    /// Clears the origin's row outward in both directions and returns nothing. A null element or an
    /// element without a cell makes it do nothing.
    /// </summary>
    public void ExplodeHorizontalEffect(MatchElement element, bool waitSpecials = true)
    {
      if (element == null)
        return;
      MatchCell cell = element.Cell;
      if (cell == null)
        return;

      Addons.Monsters.ActivateRulez(cell, element.InternalId, MonsterRule.RuleType.OnCombination,
        MatchLevel.CombinationTypes.Horizontal);

      if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontaleEffect != null)
        Utils.SpawnParticle(
          SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontaleEffect,
          new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));

      // The trigger becomes a plain piece before the sweep and before the origin cell explodes
      // below.
      element.DestroyEffect = SelfDestroyEffects.Simple;

      MatchCell offsetCell1 = cell.Neighbors[Directions.Left];
      MatchCell offsetCell2 = cell.Neighbors[Directions.Right];
      // The first ClassicRelation entry is passed to every swept cell, or -1 when the list is
      // empty.
      int multicolorId = -1;
      if (element.ClassicRelation.Count > 0)
        multicolorId = element.ClassicRelation[0];

      // Each side starts its own delay. Cells at the same distance to the left and right therefore
      // explode together: with a pause of 0.05, the first neighbors go at 0.05, the next at 0.10,
      // and so on.
      float pause = CellExplodePause;

      // The left walk runs until Neighbors gives null. A disabled cell is skipped but still adds
      // one step of delay, so the timing keeps to grid distance.
      while (offsetCell1 != null)
      {
        if (offsetCell1.IsEnabled)
          ExplodeCellForEffect(offsetCell1, false, multicolorId, pause, false, 30);
        pause += CellExplodePause;
        offsetCell1 = offsetCell1.Neighbors[Directions.Left];
      }

      pause = CellExplodePause;
      while (offsetCell2 != null)
      {
        if (offsetCell2.IsEnabled)
          ExplodeCellForEffect(offsetCell2, false, multicolorId, pause, false, 30);
        pause += CellExplodePause;
        offsetCell2 = offsetCell2.Neighbors[Directions.Right];
      }

      // The origin explodes at once, with no pause and id -1, and then scores 50.
      cell.Explode(false, -1, 0f);
      AddScore(cell, 50);
      ActiveBesides();

      SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundM1M2);
    }

    /// <summary>
    /// Vertical counterpart of ExplodeHorizontalEffect. It returns the larger of the two end
    /// delays, so callers know how long the sweep lasts. Example: with 3 cells above, 1 below and a
    /// step P, pause ends at 4P, pause2 at 2P, and the method returns 4P. Unlike the horizontal
    /// version, it reads element.Cell without first checking element for null.
    /// </summary>
    public float ExplodeVerticalEffect(MatchElement element, bool waitSpecials = true)
    {
      MatchCell cell = element.Cell;
      if (cell == null)
        return 0;

      Addons.Monsters.ActivateRulez(cell, element.InternalId, MonsterRule.RuleType.OnCombination,
        MatchLevel.CombinationTypes.Vertical);

      if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVerticalEffect != null)
        Utils.SpawnParticle(
          SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVerticalEffect,
          new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));

      element.DestroyEffect = SelfDestroyEffects.Simple;

      MatchCell offsetCell1 = cell.Neighbors[Directions.Up];
      MatchCell offsetCell2 = cell.Neighbors[Directions.Down];
      int multicolorId = -1;
      if (element.ClassicRelation.Count > 0)
        multicolorId = element.ClassicRelation[0];

      float pause = CellExplodePause;

      // Like the horizontal walk, except that it also stops early, as shown below.
      while (offsetCell1 != null)
      {
        if (offsetCell1.IsEnabled)
          ExplodeCellForEffect(offsetCell1, false, multicolorId, pause, false, 30);
        pause += CellExplodePause;
        // The current cell is exploded first. The walk then ends where IsIndexNeighbor rejects the
        // linked Up cell, so a Neighbors link that fails that check is never followed.
        if (!offsetCell1.IsIndexNeighbor(offsetCell1.Neighbors[Directions.Up]))
          break;
        offsetCell1 = offsetCell1.Neighbors[Directions.Up];
      }

      // pause2 is a separate delay, so both final values are kept for the return.
      float pause2 = CellExplodePause;
      while (offsetCell2 != null)
      {
        if (offsetCell2.IsEnabled)
          ExplodeCellForEffect(offsetCell2, false, multicolorId, pause2, false, 30);
        pause2 += CellExplodePause;
        // Same stop rule in the downward direction.
        if (!offsetCell2.IsIndexNeighbor(offsetCell2.Neighbors[Directions.Down]))
          break;
        offsetCell2 = offsetCell2.Neighbors[Directions.Down];
      }

      cell.Explode(false, -1, 0f);
      AddScore(cell, 50);
      ActiveBesides();

      SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundM1M2);
      return Mathf.Max(pause, pause2);
    }

    /// <summary>
    /// Sweeps one full axis through the cell, then the other, with chaining on (waitSpecials true).
    /// All of the cell's elements are set to Simple. Every enabled swept cell reads
    /// ClassicRelation[0] of the cell's gameplay element, so that element must exist and its list
    /// must not be empty.
    /// </summary>
    public void ExplodeCrisCrossEffect(MatchCell cell, int elementId, bool horizontalFirst)
    {
      Addons.Monsters.ActivateRulez(cell, elementId, MonsterRule.RuleType.OnCombination,
        MatchLevel.CombinationTypes.CrisCross);

      cell.Elements.ForEach(elm => elm.DestroyEffect = SelfDestroyEffects.Simple);
      MatchElement element = cell.Element(FieldLayersType.Gameplay);

      MatchCell offsetCell1 = null;
      MatchCell offsetCell2 = null;

      MatchCell offsetCell3 = null;
      MatchCell offsetCell4 = null;

      Directions dir1, dir2, dir3, dir4;

      // horizontalFirst chooses which axis sweeps first and which particle shows now. The other
      // axis's particle is spawned by the timer further down.
      if (horizontalFirst)
      {
        offsetCell1 = cell.Neighbors[Directions.Left];
        dir1 = Directions.Left;
        offsetCell2 = cell.Neighbors[Directions.Right];
        dir2 = Directions.Right;

        offsetCell3 = cell.Neighbors[Directions.Up];
        dir3 = Directions.Up;
        offsetCell4 = cell.Neighbors[Directions.Down];
        dir4 = Directions.Down;

        if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontaleEffect != null)
          Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontaleEffect,
            new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));
      }
      else
      {
        offsetCell1 = cell.Neighbors[Directions.Up];
        dir1 = Directions.Up;
        offsetCell2 = cell.Neighbors[Directions.Down];
        dir2 = Directions.Down;

        offsetCell3 = cell.Neighbors[Directions.Left];
        dir3 = Directions.Left;
        offsetCell4 = cell.Neighbors[Directions.Right];
        dir4 = Directions.Right;

        if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVerticalEffect != null)
          Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVerticalEffect,
            new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));
      }

      // One pause is shared by both sides of an axis. It grows once per step, even when one side
      // has already ended.
      float pause = CellExplodePause;

      // Both directions advance in lockstep until both reach null. There is no IsIndexNeighbor
      // stop here.
      while (offsetCell1 != null || offsetCell2 != null)
      {
        if (offsetCell1 != null)
        {
          if (offsetCell1.IsEnabled)
            ExplodeCellForEffect(offsetCell1, false, element.ClassicRelation[0], pause, true, 30);
          offsetCell1 = offsetCell1.Neighbors[dir1];
        }

        if (offsetCell2 != null)
        {
          if (offsetCell2.IsEnabled)
            ExplodeCellForEffect(offsetCell2, false, element.ClassicRelation[0], pause, true, 30);
          offsetCell2 = offsetCell2.Neighbors[dir2];
        }

        pause += CellExplodePause;
      }

      // Sets a gap between the two axes. Example: a first axis of 3 steps with P = 0.1 leaves
      // pause at 0.4, which becomes 0.5, so the second axis starts at 0.5 and then grows by 0.1
      // per step.
      pause *= 1.25f;

      // Second axis, same lockstep walk. It starts from the origin's neighbors, so the origin is
      // not visited again.
      while (offsetCell3 != null || offsetCell4 != null)
      {
        if (offsetCell3 != null)
        {
          if (offsetCell3.IsEnabled)
            ExplodeCellForEffect(offsetCell3, false, element.ClassicRelation[0], pause, true, 30);
          offsetCell3 = offsetCell3.Neighbors[dir3];
        }

        if (offsetCell4 != null)
        {
          if (offsetCell4.IsEnabled)
            ExplodeCellForEffect(offsetCell4, false, element.ClassicRelation[0], pause, true, 30);
          offsetCell4 = offsetCell4.Neighbors[dir4];
        }

        pause += CellExplodePause;
      }

      // !!!!ВАЖНО!!!! так нудно ожидать 
      TimeBomb.Create(null, pause * 0.95f, "crisscross").OnComplete += a =>
      {
        // Runs at 95% of the final pause. That pause is one step past the last second-axis delay;
        // for example, 0.8 gives 0.76. The callback only spawns the second axis's particle at the
        // origin's position.
        if (horizontalFirst)
        {
          if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVerticalEffect != null)
            Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVerticalEffect,
              new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));
        }
        else
        {
          if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontaleEffect != null)
            Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontaleEffect,
              new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));
        }
      };
      // The origin does not wait for the timer. It explodes at once and scores 50.
      cell.Explode(false, -1, 0f);
      AddScore(cell, 50);
      ActiveBesides();

      SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundM1M2);
    }

    /// <summary>
    /// Three-wide version of ExplodeCrisCrossEffect. Each visited center cell also has its two
    /// perpendicular neighbors exploded at the same pause. Chaining is off here (waitSpecials
    /// false), and the score is 60.
    /// </summary>
    public void ExplodeCrisCross3Effect(MatchCell cell, int elementId, bool horizontalFirst)
    {
      Addons.Monsters.ActivateRulez(cell, elementId, MonsterRule.RuleType.OnCombination,
        MatchLevel.CombinationTypes.CrisCross3);

      cell.Elements.ForEach(elm => elm.DestroyEffect = SelfDestroyEffects.Simple);
      MatchElement element = cell.Element(FieldLayersType.Gameplay);

      MatchCell offsetCell1 = null;
      MatchCell offsetCell2 = null;

      MatchCell offsetCell3 = null;
      MatchCell offsetCell4 = null;

      Directions dir1, dir2, dir3, dir4;

      // Both first-axis walkers start on the origin itself, so the first step processes the origin
      // and its two side cells twice.
      if (horizontalFirst)
      {
        offsetCell1 = cell;
        dir1 = Directions.Left;
        offsetCell2 = cell;
        dir2 = Directions.Right;

        offsetCell3 = cell.Neighbors[Directions.Up];
        dir3 = Directions.Up;
        offsetCell4 = cell.Neighbors[Directions.Down];
        dir4 = Directions.Down;

        if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontal3Effect != null)
          Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontal3Effect,
            new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));
      }
      else
      {
        offsetCell1 = cell;
        dir1 = Directions.Up;
        offsetCell2 = cell;
        dir2 = Directions.Down;

        offsetCell3 = cell.Neighbors[Directions.Left];
        dir3 = Directions.Left;
        offsetCell4 = cell.Neighbors[Directions.Right];
        dir4 = Directions.Right;

        if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVertical3Effect != null)
          Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVertical3Effect,
            new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));
      }

      // Timing matches the one-wide cross: one shared pause per step for both directions.
      float pause = CellExplodePause;

      while (offsetCell1 != null || offsetCell2 != null)
      {
        if (offsetCell1 != null)
        {
          // This center cell uses elementId as multicolorId. The other center cells in this method
          // pass -1, except offsetCell4's, and the side cells pass ClassicRelation[0] of the
          // gameplay element.
          if (offsetCell1.IsEnabled)
            ExplodeCellForEffect(offsetCell1, false, elementId, pause, false, 30);
          // The side cells run perpendicular to the sweep: up and down for a horizontal band, left
          // and right for a vertical one. This gives the band its width of three.
          if (horizontalFirst)
          {
            var upper = offsetCell1.Neighbors[Directions.Up];
            if (upper != null && upper.IsEnabled)
              ExplodeCellForEffect(upper, false, element.ClassicRelation[0], pause, false, 30);
            var lower = offsetCell1.Neighbors[Directions.Down];
            if (lower != null && lower.IsEnabled)
              ExplodeCellForEffect(lower, false, element.ClassicRelation[0], pause, false, 30);
          }
          else
          {
            var left = offsetCell1.Neighbors[Directions.Left];
            if (left != null && left.IsEnabled)
              ExplodeCellForEffect(left, false, element.ClassicRelation[0], pause, false, 30);
            var right = offsetCell1.Neighbors[Directions.Right];
            if (right != null && right.IsEnabled)
              ExplodeCellForEffect(right, false, element.ClassicRelation[0], pause, false, 30);
          }
          offsetCell1 = offsetCell1.Neighbors[dir1];
        }

        if (offsetCell2 != null)
        {
          if (offsetCell2.IsEnabled)
            ExplodeCellForEffect(offsetCell2, false, -1, pause, false, 30);
          if (horizontalFirst)
          {
            var upper = offsetCell2.Neighbors[Directions.Up];
            if (upper != null && upper.IsEnabled)
              ExplodeCellForEffect(upper, false, element.ClassicRelation[0], pause, false, 30);
            var lower = offsetCell2.Neighbors[Directions.Down];
            if (lower != null && lower.IsEnabled)
              ExplodeCellForEffect(lower, false, element.ClassicRelation[0], pause, false, 30);
          }
          else
          {
            var left = offsetCell2.Neighbors[Directions.Left];
            if (left != null && left.IsEnabled)
              ExplodeCellForEffect(left, false, element.ClassicRelation[0], pause, false, 30);
            var right = offsetCell2.Neighbors[Directions.Right];
            if (right != null && right.IsEnabled)
              ExplodeCellForEffect(right, false, element.ClassicRelation[0], pause, false, 30);
          }
          offsetCell2 = offsetCell2.Neighbors[dir2];
        }

        pause += CellExplodePause;
      }

      // Sets a wider gap than the one-wide cross before the second band. Example: 4 steps with P =
      // 0.1 leave pause at 0.5, which becomes 0.9.
      pause *= 1.8f;

      // The second band starts at the origin's neighbors, but its side cells include cells next to
      // the origin that the first band already reached.
      while (offsetCell3 != null || offsetCell4 != null)
      {
        if (offsetCell3 != null)
        {
          if (offsetCell3.IsEnabled)
            ExplodeCellForEffect(offsetCell3, false, -1, pause, false, 30);

          if (horizontalFirst)
          {
            var left = offsetCell3.Neighbors[Directions.Left];
            if (left != null && left.IsEnabled)
              ExplodeCellForEffect(left, false, element.ClassicRelation[0], pause, false, 30);
            var right = offsetCell3.Neighbors[Directions.Right];
            if (right != null && right.IsEnabled)
              ExplodeCellForEffect(right, false, element.ClassicRelation[0], pause, false, 30);
          }
          else
          {
            var upper = offsetCell3.Neighbors[Directions.Up];
            if (upper != null && upper.IsEnabled)
              ExplodeCellForEffect(upper, false, element.ClassicRelation[0], pause, false, 30);
            var lower = offsetCell3.Neighbors[Directions.Down];
            if (lower != null && lower.IsEnabled)
              ExplodeCellForEffect(lower, false, element.ClassicRelation[0], pause, false, 30);
          }
          offsetCell3 = offsetCell3.Neighbors[dir3];
        }

        if (offsetCell4 != null)
        {
          if (offsetCell4.IsEnabled)
            ExplodeCellForEffect(offsetCell4, false, element.ClassicRelation[0], pause, false, 30);
          if (horizontalFirst)
          {
            var left = offsetCell4.Neighbors[Directions.Left];
            if (left != null && left.IsEnabled)
              ExplodeCellForEffect(left, false, element.ClassicRelation[0], pause, false, 30);
            var right = offsetCell4.Neighbors[Directions.Right];
            if (right != null && right.IsEnabled)
              ExplodeCellForEffect(right, false, element.ClassicRelation[0], pause, false, 30);
          }
          else
          {
            var upper = offsetCell4.Neighbors[Directions.Up];
            if (upper != null && upper.IsEnabled)
              ExplodeCellForEffect(upper, false, element.ClassicRelation[0], pause, false, 30);
            var lower = offsetCell4.Neighbors[Directions.Down];
            if (lower != null && lower.IsEnabled)
              ExplodeCellForEffect(lower, false, element.ClassicRelation[0], pause, false, 30);
          }
          offsetCell4 = offsetCell4.Neighbors[dir4];
        }

        pause += CellExplodePause;
      }

      // !!!!ВАЖНО!!!! так нудно ожидать 
      TimeBomb.Create(null, pause * 0.9f, "crisscross").OnComplete += a =>
      {
        // Fires at 90% of the final pause and spawns the second band's particle.
        if (horizontalFirst)
        {
          if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVertical3Effect != null)
            Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleVertical3Effect,
              new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));
        }
        else
        {
          if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontal3Effect != null)
            Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleHorizontal3Effect,
              new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));
        }
      };
      cell.Explode(false, -1, 0f);
      // The origin explodes at once and scores 60, ten more than the one-wide cross.
      AddScore(cell, 60);
      ActiveBesides();

      SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundM1M2);
    }

    /// <summary>
    /// Blasts every cell listed in the origin cell's Neighbors, all with no pause and with chaining
    /// on in both branches. The cell's gameplay element must exist and have a ClassicRelation
    /// entry. This method adds no score for the origin itself.
    /// </summary>
    public void ExplodeAroundEffect(MatchElement element, bool waitSpecials = true)
    {
      if (element == null || element.Cell == null)
        return;

      MatchCell cell = element.Cell;

      Addons.Monsters.ActivateRulez(cell, element.InternalId, MonsterRule.RuleType.OnCombination,
        MatchLevel.CombinationTypes.Around);

      element.DestroyEffect = SelfDestroyEffects.Simple;

      MatchElement gpElement = cell.Element(FieldLayersType.Gameplay);
      // With waitSpecials set, the blast waits for the gameplay element's TremorNoLoop tween to
      // complete, through its OnComplete callback. The neighbors and the origin are read when the
      // tween ends, not when this method is called. Otherwise the same steps run at once.
      if (waitSpecials)
      {
        gpElement.TremorNoLoop().OnComplete(
          () =>
          {
            // A pause of 0 makes all neighbors explode together. Chained specials among them are
            // queued with zero delay.
            foreach (MatchCell offsetCell in cell.Neighbors)
            {
              if (offsetCell != null && offsetCell.IsEnabled)
                ExplodeCellForEffect(offsetCell, false, gpElement.ClassicRelation[0], 0, true, 20);
            }

            cell.Explode(false, -1, 0f);

            // The camera shake, particle and sound come only in the square effects.
            CameraShake(false);
            if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAroundEffect != null)
              Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAroundEffect,
                new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));

            ActiveBesides();
            SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundM3);
          }
          );
      }
      else
      {
        foreach (MatchCell offsetCell in cell.Neighbors)
        {
          if (offsetCell != null && offsetCell.IsEnabled)
            ExplodeCellForEffect(offsetCell, false, gpElement.ClassicRelation[0], 0, true, 20);
        }

        cell.Explode(false, -1, 0f);

        CameraShake(false);
        if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAroundEffect != null)
          Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAroundEffect,
            new Vector3(cell.BrickPosition.x, cell.BrickPosition.y, 8f));

        ActiveBesides();
        SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundM3);
      }
    }

    /// <summary>
    /// Blasts a 5x5 square centered on cell1's grid indices, then explodes cell1 and, when given,
    /// cell2. The score of 450 is added before any waiting. Chaining is on only in the waitSpecials
    /// branch, unlike ExplodeAroundEffect, which chains in both.
    /// </summary>
    public void ExplodeAround5Effect(MatchCell cell1, MatchCell cell2, int elementId, bool waitSpecials = true)
    {
      Addons.Monsters.ActivateRulez(cell1, elementId, MonsterRule.RuleType.OnCombination,
        MatchLevel.CombinationTypes.Around5);

      cell1.Elements.ForEach(elm => elm.DestroyEffect = SelfDestroyEffects.Simple);

      MatchElement gpElement = cell1.Element(FieldLayersType.Gameplay);

      // These are the square's top-left indices. Example: cell1 at (0, 3) gives x from -2 to 2 and
      // y from 1 to 5. Positions where CellAt returns null are skipped by the check below.
      int fx = cell1.IndX - 2;
      int fy = cell1.IndY - 2;

      AddScore(cell1, 450);

      if (waitSpecials)
      {
        // Waits for the tween as in ExplodeAroundEffect. The square is computed from fx and fy,
        // which were captured before the wait.
        gpElement.TremorNoLoop().OnComplete(
          () =>
          {
            for (int y = fy; y < fy + 5; ++y)
            for (int x = fx; x < fx + 5; x++)
            {
              // The square includes cell1 itself. Its elements were already set to Simple, so it
              // is exploded as a plain cell.
              MatchCell squareCell = CellAt(x, y);
              if (squareCell != null && squareCell.IsEnabled)
                ExplodeCellForEffect(squareCell, false, gpElement.ClassicRelation[0], 0, true, 20);
            }

            // cell1 is exploded again directly, after the square pass. cell2 can lie outside the
            // square and is exploded only when it is not null.
            cell1.Explode(false, -1, 0f);
            if (cell2 != null)
              cell2.Explode(false, -1, 0f);


            CameraShake(false);
            if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAroundEffect != null)
              Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAroundEffect,
                new Vector3(cell1.BrickPosition.x, cell1.BrickPosition.y, 8f));

            ActiveBesides();
            SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundM3);
          }
          );
      }
      else
      {
        // Same square with chaining off: special pieces inside it play their activation and are
        // exploded plainly.
        for (int y = fy; y < fy + 5; ++y)
        for (int x = fx; x < fx + 5; x++)
        {
          MatchCell squareCell = CellAt(x, y);
          if (squareCell != null && squareCell.IsEnabled)
            ExplodeCellForEffect(squareCell, false, gpElement.ClassicRelation[0], 0, false, 20);
        }

        // As in the waiting branch: cell1 explodes, then cell2 if given, then the shake, particle
        // and sound.
        cell1.Explode(false, -1, 0f);
        if (cell2 != null)
          cell2.Explode(false, -1, 0f);


        CameraShake(false);
        if (SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAroundEffect != null)
          Utils.SpawnParticle(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.ParticleAroundEffect,
            new Vector3(cell1.BrickPosition.x, cell1.BrickPosition.y, 8f));

        ActiveBesides();
        SingletonBehaviour<SoundManager>.Instance.PlaySoundByID(SoundsPool.StandartSounds.SoundM3);
      }
    }
  }
}

/*
 * Resolves queued match combinations on the board. Each call drains a combination queue:
 * single-cell entries and two-special pairs trigger one combined effect and return at once. Other
 * entries decide which special form to spawn, fire monster rules, explode the cells and add score.
 * RecognizeForms handles ordinary combinations and RecognizeFormsQ handles quad ones. Both use
 * axis counts over the cells to pick a form element from the global gameplay pool, and
 * DestroyCombinations attaches that element to one cell as its after-destroy spawn. MatchNumber
 * grows with each scored combination and raises the per-cell score bonus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenrevik;

namespace Match3
{
  public partial class MatchLevel : MonoBehaviour
  {
    /// <summary>
    /// Найти комби на поле и поддетонировать к ним
    /// </summary>
    public bool DestroyCombinations()
    {
      // Stays false only when the queue was already empty on entry; any dequeued combination makes
      // the call report work done.
      var res = false;

      // Early returns inside the loop leave the remaining queued combinations for the next call.
      while (_combinationsQueue.Count != 0)
      {
        res = true;

        var info = _combinationsQueue.Dequeue();

        // Cells whose ElementUp is null are dropped here, so every cell left in info.Cells has a
        // non-null ElementUp for the rest of the loop.
        info.Cells.RemoveAll(cls => cls.ElementUp == null);

        //Если первый элемент элемент группу единиц, то это бустер на взрыв поля
        if (info.Count == 1)
        {
          // Neighbours are registered before the cells explode and activated afterwards, the same
          // order the ordinary path uses further down.
          info.Cells.ForEach(RegisterBeside);

          info.Cells.ForEach(matchCell => matchCell.Explode(false));
          ActiveBesides();

          return true;
        }

        var score = 0;

        // Stays -1 unless a Multicolor special is paired with a plain element; it is then passed
        // to the monster rules and to Explode.
        var multipointDestroyId = -1;

        //Если первый элемент элемент группы двоек, то нужно разделить на два простых взрыва
        if (info.Count == 2)
        {
          var gpObject1 = info.Cells[0].Element(FieldLayersType.Gameplay);
          var gpObject2 = info.Cells[1].Element(FieldLayersType.Gameplay);

          // The two-special handling needs a gameplay element in both cells; otherwise the pair
          // falls through to the ordinary path below.
          if (gpObject1!=null && gpObject2!=null)
          {

            // True when both cells share IndY; it is passed to the crisscross effects.
            var isVertical = gpObject1.Cell.IndY == gpObject2.Cell.IndY;

            if (gpObject1.DestroyEffect == SelfDestroyEffects.HorizontalLine && gpObject2.DestroyEffect == SelfDestroyEffects.HorizontalLine)
            {
              // Both specials are downgraded to Simple first, and the combined effect at the
              // second cell then stands in for their separate line effects.
              gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
              gpObject2.DestroyEffect = SelfDestroyEffects.Simple;

              ExplodeCrisCrossEffect(gpObject2.Cell, gpObject2.InternalId, isVertical);
              return true;
            }

            if (gpObject1.DestroyEffect == SelfDestroyEffects.VerticalLine && gpObject2.DestroyEffect == SelfDestroyEffects.VerticalLine)
            {
              gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
              gpObject2.DestroyEffect = SelfDestroyEffects.Simple;
              ExplodeCrisCrossEffect(gpObject2.Cell, gpObject2.InternalId, isVertical);

              return true;
            }

            if ((gpObject1.DestroyEffect == SelfDestroyEffects.HorizontalLine && gpObject2.DestroyEffect == SelfDestroyEffects.VerticalLine)
              || (gpObject1.DestroyEffect == SelfDestroyEffects.VerticalLine && gpObject2.DestroyEffect == SelfDestroyEffects.HorizontalLine))
            {
              gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
              gpObject2.DestroyEffect = SelfDestroyEffects.Simple;
              ExplodeCrisCrossEffect(gpObject2.Cell, gpObject2.InternalId, isVertical);

              return true;
            }

            // A line special paired with an Around special, in either order, gives the CrisCross3
            // effect instead of the plain crisscross.
            if (((gpObject1.DestroyEffect == SelfDestroyEffects.HorizontalLine || gpObject1.DestroyEffect == SelfDestroyEffects.VerticalLine)
                 && gpObject2.DestroyEffect == SelfDestroyEffects.Around)
                 ||
                 ((gpObject2.DestroyEffect == SelfDestroyEffects.HorizontalLine || gpObject2.DestroyEffect == SelfDestroyEffects.VerticalLine)
                  && gpObject1.DestroyEffect == SelfDestroyEffects.Around))
            {
              gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
              gpObject2.DestroyEffect = SelfDestroyEffects.Simple;
              ExplodeCrisCross3Effect(gpObject2.Cell, gpObject2.InternalId, isVertical);
              return true;
            }

            // A line special swapped with a Multicolor: the line element's related elements are
            // searched for the opposite line direction, which becomes the cross line for
            // MagicChangeEffect.
            if ((gpObject1.DestroyEffect == SelfDestroyEffects.HorizontalLine || gpObject1.DestroyEffect == SelfDestroyEffects.VerticalLine))
            {
              if (gpObject2.DestroyEffect == SelfDestroyEffects.Multicolor)
              {
                var lineId = gpObject1.InternalId;
                var crossLineId = -1;

                if (gpObject1.DestroyEffect == SelfDestroyEffects.HorizontalLine)
                {
                  // The pool is filtered to elements whose ids appear in the line element's
                  // ClassicRelation, and the first one with the opposite direction wins.
                  var crossLine = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool
                    .Where(elm => (gpObject1.ClassicRelation.Contains(elm.InternalId))).FirstOrDefault(elm => elm.DestroyEffect == SelfDestroyEffects.VerticalLine);

                  if (crossLine != null)
                  {
                    crossLineId = crossLine.InternalId;
                  }
                }
                else
                {
                  var crossLine = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool
                    .Where(elm => (gpObject1.ClassicRelation.Contains(elm.InternalId))).FirstOrDefault(elm => elm.DestroyEffect == SelfDestroyEffects.HorizontalLine);

                  if (crossLine != null)
                  {
                    crossLineId = crossLine.InternalId;
                  }
                }

                gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
                gpObject2.DestroyEffect = SelfDestroyEffects.Simple;

                // MagicChangeEffect runs only when an opposite-direction line was found, but the
                // pair is downgraded and the call returns true either way.
                if (crossLineId >= 0)
                {
                  MagicChangeEffect(gpObject1, gpObject2, gpObject1.ClassicRelation[0], lineId, crossLineId);
                }

                return true;
              }
            }

            // Mirror of the previous block with the roles swapped: gpObject2 is the line special
            // and gpObject1 the Multicolor.
            if (gpObject2.DestroyEffect == SelfDestroyEffects.HorizontalLine || gpObject2.DestroyEffect == SelfDestroyEffects.VerticalLine)
            {
              if (gpObject1.DestroyEffect == SelfDestroyEffects.Multicolor)
              {
                var lineId = gpObject2.InternalId;
                var crossLineId = -1;

                if (gpObject2.DestroyEffect == SelfDestroyEffects.HorizontalLine)
                {
                  var crossLine = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool
                    .Where(elm => (gpObject2.ClassicRelation.Contains(elm.InternalId))).FirstOrDefault(elm => elm.DestroyEffect == SelfDestroyEffects.VerticalLine);

                  if (crossLine != null)
                  {
                    crossLineId = crossLine.InternalId;
                  }
                }
                else
                {
                  var crossLine = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool
                    .Where(elm => (gpObject2.ClassicRelation.Contains(elm.InternalId))).FirstOrDefault(elm => elm.DestroyEffect == SelfDestroyEffects.HorizontalLine);

                  if (crossLine != null)
                  {
                    crossLineId = crossLine.InternalId;
                  }
                }

                gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
                gpObject2.DestroyEffect = SelfDestroyEffects.Simple;

                if (crossLineId >= 0)
                {
                  MagicChangeEffect(gpObject2, gpObject1, gpObject2.ClassicRelation[0], lineId, crossLineId);
                }

                return true;
              }
            }

            // Two Around specials give the larger around effect, which receives both cells and the
            // first element's id.
            if (gpObject1.DestroyEffect == SelfDestroyEffects.Around && gpObject2.DestroyEffect == SelfDestroyEffects.Around)
            {
              gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
              gpObject2.DestroyEffect = SelfDestroyEffects.Simple;
              ExplodeAround5Effect(gpObject1.Cell, gpObject2.Cell, gpObject1.InternalId);
              return true;
            }

            // Around plus Multicolor: the Multicolor cell is passed first and the Around element's
            // first classic relation is the element id the effect works with.
            if (gpObject1.DestroyEffect == SelfDestroyEffects.Around && gpObject2.DestroyEffect == SelfDestroyEffects.Multicolor)
            {
              gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
              gpObject2.DestroyEffect = SelfDestroyEffects.Simple;
              EffectTwoPass(gpObject2.Cell, gpObject1.Cell, gpObject1.ClassicRelation[0]);
              return true;
            }

            if (gpObject2.DestroyEffect == SelfDestroyEffects.Around && gpObject1.DestroyEffect == SelfDestroyEffects.Multicolor)
            {
              gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
              gpObject2.DestroyEffect = SelfDestroyEffects.Simple;
              EffectTwoPass(gpObject1.Cell, gpObject2.Cell, gpObject2.ClassicRelation[0]);
              return true;
            }

            if (gpObject1.DestroyEffect == SelfDestroyEffects.Multicolor && gpObject2.DestroyEffect == SelfDestroyEffects.Multicolor)
            {
              gpObject1.DestroyEffect = SelfDestroyEffects.Simple;
              gpObject2.DestroyEffect = SelfDestroyEffects.Simple;
              CrazzyEffect(gpObject1.Cell, gpObject2.Cell);
              return true;
            }
            
            // A Multicolor paired with a plain element: the rest of the queue is discarded. The
            // plain element's cell leaves the combination, so only the Multicolor cell explodes.
            // multipointDestroyId carries the id of the plain cell's generated element.
            if (gpObject1.DestroyEffect == SelfDestroyEffects.Multicolor)
            {
              if (gpObject2.DestroyEffect == default(SelfDestroyEffects) || gpObject2.DestroyEffect == SelfDestroyEffects.None)
              {
                _combinationsQueue.Clear();
                multipointDestroyId = gpObject2.Cell.Elements.FirstOrDefault(elm=>elm.Generated).InternalId;
                info.Cells.Remove(gpObject2.Cell);
              }
            }

            if (gpObject2.DestroyEffect == SelfDestroyEffects.Multicolor)
            {
              if (gpObject1.DestroyEffect == default(SelfDestroyEffects) || gpObject1.DestroyEffect == SelfDestroyEffects.None)
              {
                _combinationsQueue.Clear();
                multipointDestroyId = gpObject1.Cell.Elements.FirstOrDefault(elm => elm.Generated).InternalId;
                info.Cells.Remove(gpObject1.Cell);
              }
            }
            
          }
        }

        // For each cell, the first element with a real effect is taken (not None, not the enum
        // default, not Destination); cells without one give null, removed on the next line.
        var specCandyList = info.Cells.Select(cls => cls.Elements.FirstOrDefault(elm => elm.DestroyEffect != SelfDestroyEffects.None && elm.DestroyEffect != default(SelfDestroyEffects) && (elm.DestroyEffect != SelfDestroyEffects.Destination))).ToList();

        specCandyList.RemoveAll(elm => elm == null);

        // Adds a flat 200 to the score for each Around form chosen below.
        var bonusMultiplier = 0;

        // The form recognisers and the spawn placement below read info.Cells[0] and info.Cells[i],
        // so sorting has to happen before them.
        info.Sort();


        if (info.Quad)
        {
          // Returns null when no form fits, which leads to the magic-ball branch.
          var formElement = RecognizeFormsQ(info);
          if (formElement != null)
          {

            Addons.Monsters.ActivateRulez(info.Cells[0], formElement.InternalId, MonsterRule.RuleType.OnGetSpecials);

            // Only vertical and crisscross specials are collected; a horizontal line special is
            // not considered when placing the spawn.
            var specCandyLines = specCandyList.Where(elm => elm.DestroyEffect == SelfDestroyEffects.VerticalLine || elm.DestroyEffect == SelfDestroyEffects.CrisCros || elm.DestroyEffect == SelfDestroyEffects.CrisCros3).ToList();

            if (formElement.DestroyEffect == SelfDestroyEffects.Around)
            {
              bonusMultiplier += 200;
            }

            var isSpec = false;

            // If such a special shares IndX with the first cell, the form is placed on a random
            // cell of another IndX; otherwise it goes on the first cell.
            foreach (var specCell in specCandyLines.Select(specCandy => specCandy.Cell))
            {
              if (specCell.IndX == info.Cells[0].IndX)
              {
                var cellsList = info.Cells.Where(cls => cls.IndX != specCell.IndX).ToList();

                if (cellsList.Count != 0)
                {
                  // Chance 100 makes the form spawn whenever this element is destroyed.
                  var spec = RandomHelper.Any(cellsList).Element(FieldLayersType.Gameplay);

                  spec.AfterDestroySpawn = formElement.InternalId;
                  spec.AfterDestroySpawnChance = 100;
                  isSpec = true;
                  break;
                }
              }
            }

            if (!isSpec)
            {
              var elementGameplay = info.Cells[0].Element(FieldLayersType.Gameplay);
              if (elementGameplay != null)
              {
                elementGameplay.AfterDestroySpawn = formElement.InternalId;
                elementGameplay.AfterDestroySpawnChance = 100;
              }
            }
          }
          else
          {
            if (info.Cells.Any())
            {
              // The magic ball is skipped when any element in the combination is marked NotInForm.
              if (!info.Cells.Any(cls => cls.Elements.Any(elm => elm.NotInForm)))
              {
                var elementGameplay = info.Cells[0].Element(FieldLayersType.Gameplay);
                if (elementGameplay != null)
                {
                  // Picks the second or third classic relation at random; a negative id means
                  // there is no ball to send.
                  var magicBallId = RandomHelper.Bool ? elementGameplay.ClassicRelation[1] : elementGameplay.ClassicRelation[2];

                  if (magicBallId >= 0)
                  {
                    // Falls back to the gameplay element of a random combination cell when
                    // FindRandomCellForQuad returns null.
                    var cell = FindRandomCellForQuad(info.Cells,elementGameplay.InternalId) ?? RandomHelper.Any(info.Cells).Element(FieldLayersType.Gameplay);

                    // The ball flies from the first cell's brick position to the target. When
                    // caught, the target cell's gameplay element is destroyed and replaced with
                    // the ball element. This handler runs later, after this combination has
                    // already exploded.
                    SingletonBehaviour<GameGlobals>.Instance.LevelMain
                      .ChaseFruitTo(elementGameplay.Cell.BrickPosition, cell.transform, magicBallId)
                      .OnCatch += (o, transform1) =>
                      {
                        if (transform1 != null)
                        {
                          var element = transform1.GetComponent<MatchElement>();

                          if (element != null)
                          {
                            var elementCell = element.Cell;
                            elementCell.ElementDestroy(FieldLayersType.Gameplay);
                            elementCell.CreateElementImmediately(magicBallId);
                          }
                        }
                      };
                  }
                }
              } 
            }
          }
        }
        else
        {

          var list = new List<MatchCell>();

          foreach (var cls in info.Cells)
          {
            // ElementUp is non-null here because of the RemoveAll at the top of the loop.
            var element = cls.ElementUp;

            if (element.Layer == FieldLayersType.LockedVirus && !element.Unbreak && !element.Ghost)
            {
              list.Add(cls);
            }
          }

          // Null when the combination is outside 4..7 cells, is a quad, has a NotInForm element or
          // has no gameplay element in its first cell.
          var lst = RecognizeForms(info);
          if (lst != null)
            if (lst.Count > 0)
              {

                Addons.Monsters.ActivateRulez(info.Cells[0], lst[0].InternalId, MonsterRule.RuleType.OnGetSpecials);

                var specCandyLines = specCandyList.Where(elm => elm.DestroyEffect == SelfDestroyEffects.VerticalLine   || elm.DestroyEffect == SelfDestroyEffects.CrisCros || elm.DestroyEffect == SelfDestroyEffects.CrisCros3).ToList();

                // Form i is anchored on info.Cells[i]; only the first form checks for a line
                // special in the first cell's IndX, so a second form lands on info.Cells[1].
                for (var i = 0; i < lst.Count; i++)
                {

                  if (lst[i].DestroyEffect == SelfDestroyEffects.Around)
                  {
                    bonusMultiplier += 200;
                  }

                  var isSpec = false;

                  foreach (var specCell in specCandyLines.Select(specCandy => specCandy.Cell))
                  {
                    if (specCell.IndX == info.Cells[0].IndX && i == 0)
                    {
                      var cellsList = info.Cells.Where(cls => cls.IndX != specCell.IndX).ToList();
                      if (cellsList.Count != 0)
                      {
                        var spec = RandomHelper.Any(cellsList).Element(FieldLayersType.Gameplay);
                        spec.AfterDestroySpawn = lst[i].InternalId;
                        spec.AfterDestroySpawnChance = 100;
                        isSpec = true;
                        break;
                      }
                    }
                  }

                  if (!isSpec)
                  {
                    var element = info.Cells[i].Element(FieldLayersType.Gameplay);
                    if (element != null)
                    {
                      element.AfterDestroySpawn = lst[i].InternalId;
                      element.AfterDestroySpawnChance = 100;
                    }
                  }
                }
              }
        }

        // A combination emptied by the earlier removals ends the call without scoring, MatchNumber
        // is not incremented, and any remaining queue is left.
        if (info.Cells.Count == 0) return true;

        // The general OnCombination rule fires for every combination that survives to this point,
        // with the size-specific rule after it.
        Addons.Monsters.ActivateRulez(info.Cells[0], multipointDestroyId, MonsterRule.RuleType.OnCombination);

        switch (info.Count)
        {
          case 3:
            Addons.Monsters.ActivateRulez(info.Cells[0], multipointDestroyId, MonsterRule.RuleType.OnCombination, CombinationTypes.Match3);
            break;

          default:
            if (info.Count > 3)
            {
              // Picks a random cell offset by one from the start for the bigger-combination rule;
              // with 5 cells the argument passed is 3.
              var num = RandomHelper.Int(info.Cells.Count - 2) + 1;
              Addons.Monsters.ActivateRulez(info.Cells[num], multipointDestroyId, MonsterRule.RuleType.OnCombination, CombinationTypes.MatchMore3);
            }
            break;
        }

        info.Cells.ForEach(matchCell =>
            {
              RegisterBeside(matchCell);
            });

        // Combinations larger than three explode with the flag set, and multipointDestroyId is
        // passed through.
        info.Cells.ForEach(matchCell => matchCell.Explode(info.Count > 3, multipointDestroyId));

        ActiveBesides();

        // Base score by cell count: 3 gives 30, 4 gives 60, 5 gives 100, and above 5 it is 50 per
        // cell, for example 6 cells give 300.
        switch (info.Cells.Count)
        {
          case 3:
          score += 30;
          break;

          case 4:
          score += 60;
          break;

          case 5:
          score += 100;
          break;

          default:
          if (info.Cells.Count > 5)
          {
            score += info.Cells.Count * 50;
          }
          break;
        }

        // The chain bonus adds per cell: 10 at MatchNumber 2, 20 at 3 and 30 from 4 up. For
        // example 4 cells at MatchNumber 3 score 60 + 80 = 140 before the Around bonus.
        if (MatchNumber >= 4)
        {
          score += info.Cells.Count * 30;
        }
        else
        {
          if (MatchNumber == 3)
          {
            score += info.Cells.Count * 20;
          }
          else
          {
            if (MatchNumber == 2)
            {
              score += info.Cells.Count * 10;
            }
          }
        }

        score += bonusMultiplier;

        if (info.Count > 0)
        {
          AddScore(info.Cells[0], score);
        }

        // Each scored combination raises MatchNumber, so later combinations in the queue earn the
        // higher chain bonus.
        MatchNumber++;

      }

      return res;
    }

    /// <summary>
    /// Вернуть управляющий элемент по указанной комбинации.  
    /// </summary>
    public List<MatchElement> RecognizeForms(CombinationInfo info)
    {
      // Only non-quad combinations of 4 to 7 cells can form a special here; quads go through
      // RecognizeFormsQ.
      if ((info.Count < 4) || info.Quad || (info.Count > 7)) return null;

      var infoCopy = info.Cells.ToList();

      if (infoCopy.Any(cls => cls.Elements.Any(elm => elm.NotInForm))) return null;
      var gpObject = info.Cells[0].Element(FieldLayersType.Gameplay);

      if (gpObject == null) return null;

      var res = new List<MatchElement>();

      // cx is 1 plus the number of cells repeating an earlier IndX, and cy is the matching count
      // from CountY.
      var cx = CountX(info);
      var cy = CountY(info);

      if (info.Count >= 5)
      {
        // A Five is added when either count reaches 5 and the two differ; it is taken from the
        // pool without the ClassicRelation filter used for the other forms.
        if (cx >= 5 || cy >= 5)
        {
          if (cx != cy)
            res.Add(SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.FirstOrDefault(elm => elm.CreatedForm == ElementSpecials.Five));

        }
      }

      // With exactly 4 cells, cy of 4 selects FourHorizontal and cx of 4 selects FourVertical.
      // Each must list the first cell's gameplay element id in its ClassicRelation, or nothing is
      // added.
      if (info.Count == 4)
      {
        if (cy == 4)
        {
          var gpObject2 = SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.FirstOrDefault(elm => elm.CreatedForm == ElementSpecials.FourHorizontal && elm.ClassicRelation.Contains(gpObject.InternalId));
          if (gpObject2 != null)
          {
            res.Add(gpObject2);
          }
        }

        if (cx == 4)
        {
          var gpObject3 = SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.FirstOrDefault(elm => elm.CreatedForm == ElementSpecials.FourVertical && elm.ClassicRelation.Contains(gpObject.InternalId));
          if (gpObject3 != null)
          {
            res.Add(gpObject3);
          }
        }
      }

      // An Angle can be added next to a Five, so the list may hold two forms. The Five entry from
      // FirstOrDefault may be null.
      if (cx > 2 && cy > 2)
      {
        var gpObject4 = SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.FirstOrDefault(elm => elm.CreatedForm == ElementSpecials.Angle && elm.ClassicRelation.Contains(gpObject.InternalId));
        if (gpObject4 != null)
        {
          res.Add(gpObject4);
        }
      }

      // May be empty when no shape matched; DestroyCombinations checks for that before using it.
      return res;
    }

    public MatchElement RecognizeFormsQ(CombinationInfo info)
    {
      // Checks run in order Five, Angle, FourHorizontal, FourVertical, and the first match is
      // returned.
      if ((info.Count < 4)) return null;

      var infoCopy = info.Cells.ToList();

      if (infoCopy.Any(cls => cls.Elements.Any(elm => elm.NotInForm))) return null;
      var gpObject = info.Cells[0].Element(FieldLayersType.Gameplay);

      if (gpObject == null) return null;

      MatchElement res = null;

      var cx = CountXQ(info);
      var cy = CountYQ(info);

      // cxm and cym decide the Five and Four forms, while cx and cy from the Q counters decide the
      // Angle.
      var cxm = CountXM(info,out var xmi);
      var cym = CountYM(info, out var ymi);


      if (info.Count >= 5)
      {
        if (cxm >= 5 || cym >= 5)
        {
          return SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.FirstOrDefault(elm => elm.CreatedForm == ElementSpecials.Five);
        }
      }

      if (cx > 2 && cy > 2)
      {
        return SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.FirstOrDefault(elm => elm.CreatedForm == ElementSpecials.Angle && elm.ClassicRelation.Contains(gpObject.InternalId));
      }

      if (cym == 4)
      {
        var gpObject2 = SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.FirstOrDefault(elm => elm.CreatedForm == ElementSpecials.FourHorizontal && elm.ClassicRelation.Contains(gpObject.InternalId));
        if (gpObject2 != null)
        {
          // When the first cell's IndY differs from ymi, SortFirst is called so the cell
          // DestroyCombinations uses as the spawn anchor is chosen by ymi.
          if (info.Cells[0].IndY != ymi)
          {
            info.SortFirst(item=>item.IndY == ymi);
          }

          return gpObject2;
        }
      }

      if (cxm == 4)
      {
        var gpObject3 = SingletonBehaviour<GameGlobals>.Instance.Elements.GameplayPool.FirstOrDefault(elm => elm.CreatedForm == ElementSpecials.FourVertical && elm.ClassicRelation.Contains(gpObject.InternalId));
        if (gpObject3 != null)
        {
          // Same reordering by xmi for the vertical four before returning it.
          if (info.Cells[0].IndX != xmi)
          {
            info.SortFirst(item=>item.IndX == xmi);
          }
          return gpObject3;
        }
      }

      return null;
    }

    /// <summary>
    /// Counts cells whose IndX repeats an earlier one, plus one. For IndX values 3, 3, 3, 4 the
    /// second and third 3 fail to add, so the result is 3; distinct values or an empty list give 1.
    /// </summary>
    public static int CountX(CombinationInfo info)
    {
      var hash = new HashSet<int>();
      return 1 + info.Cells.Count(cell => !hash.Add(cell.IndX));
    }
  }
}

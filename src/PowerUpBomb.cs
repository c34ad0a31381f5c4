/*
 * Resolves a tap for the bomb and pineapple power-ups and boosters. CellPress first rejects
 * blocked cells. If the current level's CountMToBoard is positive, it then converts that many
 * usable cross neighbours into random ids from PowerBusterMList, or fails when too few are usable.
 * Next it picks a new id for the tapped cell: the bomb ids take a ClassicRelation id of the cell's
 * element that also appears in the list, and the pineapple ids take any list id. _cell and _cross
 * hold the state of one press and are cleared by Diactivate at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Zenrevik;
using JetBrains.Annotations;
using Match3;
using UnityEngine;

public class PowerUpBomb : Skill
{
    protected MatchCell _cell;
    /// <summary>
    /// Usable orthogonal neighbours of _cell, filled by FindAndCheckCross in Left, Up, Right, Down
    /// order.
    /// </summary>
    protected readonly List<MatchCell> _cross = new List<MatchCell>();

    public PowerUpBomb()
    {
    }

    #region Public methods

    public override bool CellPress(MatchCell cell)
    {
        if (cell == null)
        {
            return false;
        }
               
        _cell = cell;       
        
        if (CheckApplyBlockers(_cell))
        {
            SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;
            SingletonBehaviour<GameGlobals>.Instance.BlockInput = true;
            TimeBomb.Create(null, 0.2f, "powerBoostPause").OnComplete += delegate
            {
                SingletonBehaviour<GameGlobals>.Instance.BlockInput = false;
            };
            return true;
        }

        // Level is 1-based here. Without specific parameters the press is swallowed, with no board
        // change and no charge spent.
        if (Levels[Level-1].SpecificParameters == null)
        {
            return true;
        }
        if (Levels[Level-1].SpecificParameters.CountMToBoard > 0)
        {
            // Example: with CountMToBoard 2 and three usable neighbours, the first two in _cross
            // are converted, each with its own random id. With only one usable neighbour the press
            // fails with the error effect and nothing changes.
            if (FindAndCheckCross() >= Levels[Level-1].SpecificParameters.CountMToBoard)
            {
                for (var i = 0; i < Levels[Level-1].SpecificParameters.CountMToBoard; i++)
                {
                    int _elementSID = Random.Range(0, Levels[Level-1].SpecificParameters.PowerBusterMList.Count);
                    MatchElement _matchElement = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == Levels[Level-1].SpecificParameters.PowerBusterMList[_elementSID]);
                    _cross[i].ElementDestroy(FieldLayersType.Gameplay);                   
                    _cross[i].CreateElementImmediately(_matchElement.InternalId);
                }
            }
            else
            {
                SingletonBehaviour<GameGlobals>.Instance.Skills.EffectError(Id, cell);
                SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;
                SingletonBehaviour<GameGlobals>.Instance.BlockInput = true;
                TimeBomb.Create(null, 0.2f, "powerBoostPause").OnComplete += delegate
                {
                    SingletonBehaviour<GameGlobals>.Instance.BlockInput = false;
                };
                return true;
            }
        }

        List<int> crElements = new List<int>();
        int _elementID = 0;

        if ((Id == "PowerUpBomb" && SkillType == SkillsType.Powerup) || (Id == "BoosterBomb" && SkillType == SkillsType.Booster))
        {
            // The last element in the cell's Elements list supplies the relation ids.
            foreach (var relationId in _cell.Elements[_cell.Elements.Count - 1].ClassicRelation)
            {
                // FirstOrDefault yields 0 when the relation id is absent from the list, and the
                // check below filters that out. For relations {3, 5} and list {5, 7}, only 5 is
                // kept.
                int elementID = Levels[Level - 1].SpecificParameters.PowerBusterMList.FirstOrDefault(el => el == relationId);
                if (elementID > 0)
                    crElements.Add(elementID);
            }
        }
        else if ((Id == "PowerUpPineaple" && SkillType == SkillsType.Powerup) || (Id == "BoosterPineaple" && SkillType == SkillsType.Booster))
        {
            // This assigns the configured list itself, not a copy.
            crElements = Levels[Level - 1].SpecificParameters.PowerBusterMList;
        }

        if (crElements.Count > 0)
        {
            // Random.Range with integers excludes the upper bound, so the index stays within
            // crElements.
            _elementID = Random.Range(0, crElements.Count);

            MatchElement _matchElement = SingletonBehaviour<GameGlobals>.Instance.Elements.Pool.FirstOrDefault(elm => elm.InternalId == crElements[_elementID]);

            // Only the pineapple power-up explodes after the replacement, passing the id the cell
            // held before. The pineapple booster takes the plain replace path.
            if (Id == "PowerUpPineaple" && SkillType == SkillsType.Powerup)
            {
                int oldElementId = _cell.GetElementId(FieldLayersType.Gameplay);

                _cell.ElementDestroy(FieldLayersType.Gameplay);

                _cell.CreateElementImmediately(_matchElement.InternalId);

                _cell.Explode(false, oldElementId);
            }
            else
            {
                _cell.ElementDestroy(FieldLayersType.Gameplay);
                _cell.CreateElementImmediately(_matchElement.InternalId);
            }

            SingletonBehaviour<GameGlobals>.Instance.Skills.DecreaceCount(Id, 1);
            SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;

        }
        else if (Levels[Level-1].SpecificParameters.CountMToBoard > 0)
        {
            // No candidate ids, but the neighbours were converted above: that spends the charge
            // and ends the skill.
            SingletonBehaviour<GameGlobals>.Instance.Skills.DecreaceCount(Id, 1);
            SingletonBehaviour<GameGlobals>.Instance.Skills.ActiveSkill = null;
        }
        else
        {
            // On this path no charge is spent and ActiveSkill stays set.
            SingletonBehaviour<GameGlobals>.Instance.Skills.EffectError(Id, cell);
        }
        SingletonBehaviour<GameGlobals>.Instance.BlockInput = true;
        TimeBomb.Create(null, 0.2f, "powerboostPause").OnComplete += delegate
        {
            SingletonBehaviour<GameGlobals>.Instance.BlockInput = false;
        };
        // Clears _cross and _cell on each path that reaches here.
        Diactivate();
        return true;
    }

    #endregion
    private void Diactivate()
    {
        _cross.Clear();
        _cell = null;
    }
    /// <summary>
    /// Collects the four orthogonal neighbours of _cell and drops any that are missing, disabled,
    /// blocked, unselectable, empty or hit by an apply blocker. It returns how many remain, from 0
    /// to 4.
    /// </summary>
    private int FindAndCheckCross()
    {
        if (_cell == null)
        {
            return 0;
        }

        _cross.Clear();

        _cross.Add(_cell.Neighbors[Directions.Left]);
        _cross.Add(_cell.Neighbors[Directions.Up]);
        _cross.Add(_cell.Neighbors[Directions.Right]);
        _cross.Add(_cell.Neighbors[Directions.Down]);

        for (int i = 0; i < _cross.Count; i++)
        {
            // efError is false, so rejected neighbours show no error effect. The i-- re-checks the
            // item that shifted into the removed slot.
            if (_cross[i] == null || !_cross[i].IsEnabled || _cross[i].IsBlocked || !_cross[i].Selectable || CheckApplyBlockers(_cross[i], false))
            {
                _cross.RemoveAt(i);
                i--;
            }
        }
        if (_cross.Count > 0)
        {
            return _cross.Count;
        }

        return 0;
    }
}

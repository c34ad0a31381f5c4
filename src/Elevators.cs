/*
 * Gathers the Elevator components under the level at initialization, gives each one the level, and
 * has each build its sprites and switcher. It then answers cell-to-node lookups and passes
 * calm-down events on to every elevator.
 */
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;

public class Elevators : Addon
{
    public static readonly int SwitcherID = 90;

    public readonly List<Elevator> ElevatorsList = new List<Elevator>();

    public int Count { get; set; }

    public ElevatorNode GetNode(MatchCell cell)
    {
        // The first elevator, in list order, that returns a non-null node wins; the result is null
        // if none does.
        return ElevatorsList.Select(elevator => elevator.GetNode(cell)).FirstOrDefault(node => node != null);
    }

    public override void Initialize(AddonManager manager, MatchLevel level)
    {
        base.Initialize(manager, level);

        var elevators = Level.GetComponentsInChildren<Elevator>();
        // When there are no elevators, Count keeps its old value.
        if (elevators.Length == 0) return;
        
        Count = elevators.Length;  

        ElevatorsList.AddRange(elevators);
        // Each pass runs over all elevators before the next pass starts, so every elevator has its
        // Level before any sprites are created.
        ElevatorsList.ForEach(el => el.Level = level);
        ElevatorsList.ForEach(el => el.CreateSprites());
        ElevatorsList.ForEach(el => el.CreateSwitcher());
    }

    public void FieldCalmDown()
    {
        ElevatorsList.ForEach(el => el.FieldCalmDown());
        GameGlobals.Instance.CurrentLevel.IsFieldDirty = true;
    }
}

using System;
using Match3;
using UnityEngine;

/// <summary>
/// One stop of an Elevator's ring: the cell it carries pieces through and, once the elevator has
/// built its sprites, the arrow drawn on it.
/// </summary>
[Serializable]
public class ElevatorNode
{
    [SerializeField] public MatchCell Cell;

    [NonSerialized] public Transform Arrow;
}

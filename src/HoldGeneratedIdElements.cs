using System;
using UnityEngine;

/// <summary>
/// An element id that a level holds back from generation while the balance state is Mark.
/// </summary>
[Serializable]
public class HoldGeneratedIdElements
{
    [SerializeField] public int IdElement;
    [SerializeField] public MarkAdjustment Mark = MarkAdjustment.Win;
}

using System;
using UnityEngine;

/// <summary>
/// The weight of one element id in a level's generation pick; ids the level does not list weigh 1.
/// Used only while the level's _set_probability_element is on.
/// </summary>
[Serializable]
public class ProbabilityIdElements
{
    [SerializeField] public int IdElement;
    [SerializeField] public float Probability = 1f;
}

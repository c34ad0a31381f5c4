/*
 * Holds one level target as two flags plus nested key-value pairs: a sprite with an integer, and
 * two integers.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Целевой предмет
/// </summary>
public class LevelTargetItem
{
    public bool GamLayer;
    public bool TargetGroup;
    public KeyValuePair<KeyValuePair<Sprite, int>, KeyValuePair<int, int>> ItemParameters=new KeyValuePair<KeyValuePair<Sprite, int>, KeyValuePair<int, int>>();
}

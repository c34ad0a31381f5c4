/*
 * Loads all assets under Resources "targets/" into a static pool of TargetGroup assets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class TargetGroup : ScriptableObject
{
    public int InternalId;
    public Sprite Image;
    public bool All;
    public List<int> Members = new List<int>();
}

public class TargetGroups
{
    [HideInInspector]
    public static readonly List<TargetGroup> Pool = new List<TargetGroup>();

    public static void Initialize()
    {
        var targets = Resources.LoadAll("targets/");
        // An empty load returns before Clear, so the previous pool stays intact.
        if (targets == null || targets.Length == 0)
            return;
        Pool.Clear();
        foreach(var t in targets)
            Pool.Add(t as TargetGroup);
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The fairies found under fairys/, with which of them are still blocked (kept in the profile as
/// "fairy_blocked" + name; a fairy never saved is blocked unless DefaultActive), and the last one
/// freed.
/// </summary>
public class Fairys
{
    public readonly List<Fairy> Pool = new List<Fairy>();

    public string LeftFairy;

    public void Initialize()
    {
        Pool.Clear();
        foreach (var fairyPrefab in Resources.LoadAll("fairys/").OfType<GameObject>())
        {
            var fairy = fairyPrefab.GetComponent<Fairy>();
            if (fairy == null)
                continue;

            fairy.Blocked = GameGlobals.Instance.Profiles.GetBool("fairy_blocked" + fairy.name, !fairy.DefaultActive);
            Pool.Add(fairy);
        }
    }

    public void Flush()
    {
        foreach (var fairy in Pool)
        {
            GameGlobals.Instance.Profiles.Set("fairy_blocked" + fairy.name, fairy.Blocked);
        }
    }

    /// <summary>
    /// Points each fairy's skills at the live skills of the same id in the game's skill pool, so
    /// that the fairy screens show and change the player's own counts and locks.
    /// </summary>
    public void RebuildSkillsInFairy()
    {
        foreach (var fairy in Pool)
        {
            fairy.Skills = fairy.Skills
                .Select(skill => skill == null ? null : GameGlobals.Instance.Skills.Get(skill.Id))
                .Where(skill => skill != null)
                .ToList();
        }
    }

    public int GetActiveCount()
    {
        return Pool.Count(fairy => !fairy.Blocked);
    }

    public Fairy GetFairyByName(string name)
    {
        return Pool.FirstOrDefault(fairy => fairy.name == name);
    }

    public void ActiveFairyByName(string name)
    {
        var fairy = GetFairyByName(name);
        if (fairy != null)
        {
            fairy.Blocked = false;
            GameGlobals.Instance.isDataDirty = true;
        }
    }
}

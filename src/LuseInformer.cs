using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Why a level was lost: MatchLevel fills it while it judges the finished field and hands it to
/// GameGlobals.FinishLoseMessage for the lose screen. The lists are created when first needed.
/// </summary>
public class LuseInformer
{
    public string Title;
    public string Description;
    public List<Sprite> ListIndexSprite;
    public List<string> IncompleteTasks;
    public List<string> CompleteTasks;

    public void Clear()
    {
        Title = null;
        Description = null;
        ListIndexSprite = null;
        IncompleteTasks = null;
        CompleteTasks = null;
    }
}

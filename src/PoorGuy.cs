/*
 * Places a single poor guy character on one level point of the global map and lets the player
 * donate to it. CalculateIndex must run before points call TryPut, which spawns the guy only on
 * the point whose index matches. A tap shows a bubble until that level is Used, then opens a
 * donation popup. Donating removes the guy for good through a saved profile flag.
 */
using UnityEngine;



public class PoorGuy : TerrainElement
{
	[System.NonSerialized]
	public static PoorGuy Current;

	[System.NonSerialized]
	public static int Index;
	[System.NonSerialized]
	public static LevelPoint Point;

	public static void CalculateIndex()
	{
		Index = -1;
	    if (GameGlobals.Instance.Profiles.GetInt("PoorGuy", 0) == 1)
	        return;

        var allLevels = GameGlobals.Instance.StoryLine.GetAllLevels();
		
		// Each level with a poor guy records its index. The scan stops at the first unpassed level
		// two after it: with the guy at 5 and level 7 unpassed, Index stays 5. If the scan
		// finishes, Index ends at -1.
		foreach (var level in allLevels)
		{
			if (level.PoorGuy != null)
				Index = level.Index;
			else
				if (Index != -1 &&
					level.Index - Index == 2 &&
					!GameGlobals.Instance.LevelsStatistics[level.Name].IsPassed()
					)
					return;
		}
		Index = -1;
	}

	public static PoorGuy TryPut(LevelPoint point)
	{
		if (point.Info.Index != Index)
			return null;
		var ret = Instantiate<PoorGuy>(point.Info.PoorGuy);
		ret.transform.SetParent(point.transform);
		ret.transform.localPosition = new Vector3(0,0,0);
		Current = ret;
		Point = point;
		return ret;
	}

	public void Update()
	{
		transform.rotation = GlobalMapMain.Current.Camera3D.transform.rotation;
	}

	void OnMouseDown()
	{
		FindObjectOfType<TerrainRoll>().OnMouseDown();
	}

	void OnMouseDrag()
	{
		FindObjectOfType<TerrainRoll>().OnMouseDrag();
	}

	void OnMouseUp()
	{
		FindObjectOfType<TerrainRoll>().OnMouseUp();
	}


	public void OnMouseUpAsButton()
	{
		TerrainRoll terRoll = FindObjectOfType<TerrainRoll>();
		if (!terRoll.CanClick())
			return;

		if (GameGlobals.Instance.LevelsStatistics[GameGlobals.Instance.StoryLine.GetAllLevels()[Index].Name].State != LevelPoint.LevelPointStates.Used)
		{
			BubbleMessage.OnPreShow(Point, Current.gameObject.transform.GetChild(0).gameObject);
			return;

		}
		ShowWindow();
	}

	public void ShowWindow()
    {
        // Only one donation popup is shown at a time.
        if (FindObjectOfType<DonatePoUp>() != null)
            return;



        UIManager.WindowScriptPair<DonatePoUp> winData = UIManager.Instance.CreatePopupAndShow<DonatePoUp, INoModel>(null);
        
        winData.winScript.OnDonated += () =>
        {
            Destroy(gameObject);
            GameGlobals.Instance.Profiles.Set("PoorGuy", 1);
            GameGlobals.Instance.isDataDirty = true;
            PoorGuy.Index = -1;
            winData.winScript.OnCloseButton();
        };
    }
}

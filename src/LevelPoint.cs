/*
 * A tappable level marker on the global map whose state, read from and written to the per-level
 * statistics, drives its texture, number label, stars and effects. RestoreState binds the level
 * data and must run before any redraw or state change, since both use Info. It also adds a wall
 * pass or chest, the poor guy and a fairy box. SetStateNow stores a new state, marks data dirty
 * and redraws, opening the fairy box on WallPassed. UpdateBeforeWallPass unlocks levels in story
 * order up to the next unpassed wall.
 */
using UnityEngine;
using System.Collections;using System.Collections.Generic;
using System.Linq;


public class LevelPoint : TerrainElement
{
	public enum LevelPointStates
	{
		LockedGlobal,
		LockedLocal,
		Active,
		Used,
		WallPassed
	}
	[System.NonSerialized]
	public LevelPointStates State;//По умолчанию заблокирован

	[System.NonSerialized]
	public LevelDesc Info;
	[System.NonSerialized]
	public Vector3 BaseRot;

	GameObject Stars;
	GameObject activeEffect;
	FairyBox fairyBox;

	protected override void Awake()
	{
		base.Awake();
		BaseRot = transform.localEulerAngles;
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


	void OnMouseUpAsButton()
	{

		TerrainRoll terRoll = FindObjectOfType<TerrainRoll>();
		if (!terRoll.CanClick())
			return;

		// With UnlockLevels, every earlier active or locked level becomes Used and the pointer
		// travels here, as after a win, to open this point; this tap still returns.
		if (IsLocked() && GameGlobals.Instance.UnlockLevels && Info != null)
		{
			// Only levels with a lower index are changed, so this point itself stays locked.
			foreach (var lvl in FindObjectsOfType<LevelPoint>())
			{
				if (lvl.Info != null && lvl.Info.Index < Info.Index)
					if (lvl.State == LevelPointStates.Active ||
						lvl.IsLocked())
						lvl.SetStateNow(LevelPointStates.Used);
			}
			TerrainRoll roll = FindObjectOfType<TerrainRoll>();
			roll.MoveToLastLevel(0f, true, true);
		}

		if (IsLocked() || Info == null)
			return;
		
		GlobalMapMain.Current.LevelPointPressed(Info.Name, name);
	}

	public void RestoreState(LevelDesc desc)
	{
		var tm = gameObject.GetComponentInChildren<TextMesh>();
		// Labels are one-based: index 0 shows 1.
		tm.text = (desc.Index + 1).ToString();
		Info = desc;
		State = GetState(Info.Name);
		UpdateMaterial();
		var wp = Info.WallPass;
		if (wp != null)
		{
			wp = Instantiate(wp);
			var wpoint = wp.GetComponent<WallPass>(); 
			wpoint.SetPoint(this);

			wp.transform.SetParent(transform);
			wp.transform.localPosition = new Vector3(0.25f, 0, 0.25f);
		}
		else
		{
			if (State != LevelPointStates.WallPassed)
			{
				// A chest is added only when the level's skill resolves to an existing skill and
				// the point is not WallPassed.
				var skill = GameGlobals.Instance.Skills.Get(Info.Skill);
				if (skill)
					Chest.Init(this);
			}
		}
		PoorGuy.TryPut(this);		

		string fairy = Info.Fairy;
		if (State != LevelPointStates.WallPassed)
		{
			// The fairy box goes only on points not yet WallPassed whose fairy name matches an
			// entry in the pool.
			var levelFairy = GameGlobals.Instance.Fairys.Pool.FirstOrDefault(fry => fry.name == fairy);
		
			if (levelFairy != null)
				fairyBox = FairyBox.Init(this, levelFairy);
		}
	}

	public void SetStateNow(LevelPointStates state)
	{
		State = state;
		if (state == LevelPointStates.WallPassed && fairyBox != null)
		{
			fairyBox.Open();
		}
		// The static overload gets update false, so it only writes the statistics instead of
		// searching the scene and calling back here.
		SetStateNow(Info.Name, state, false);
		UpdateMaterial();
	}

	public static LevelPointStates GetState(string name)
	{
		return GameGlobals.Instance.LevelsStatistics[name].State;
	}

	public static void SetStateNow(string LevelName, LevelPointStates state, bool update)
	{
		// With update set, a point in the scene holding this level takes over and records the
		// state itself. If none is found, only the statistics are written.
		if (update)
			foreach(var point in FindObjectsOfType<LevelPoint>())
			{
				if (point.Info != null && point.Info.Name.Equals(LevelName))
				{
					point.SetStateNow(state);
					return;
				}
			}
		GameGlobals.Instance.LevelsStatistics[LevelName].State = state;

		GameGlobals.Instance.isDataDirty = true;
	}

	private void UpdateMaterial()
	{
		TerrainRoll roll = FindObjectOfType<TerrainRoll>();

		// Stars and the active effect are rebuilt on every redraw, so old ones go first.
		if (Stars != null)
		{
			Destroy(Stars);
			Stars = null;
		}
		if (activeEffect != null)
			Destroy(activeEffect);

		var mat = gameObject.transform.FindChild("levelPoint").GetComponent<MeshRenderer>().materials[1];
		var tm = gameObject.GetComponentInChildren<TextMesh>();
		// LockedGlobal points lay the number flatter and larger than the other states do.
		if (State == LevelPointStates.LockedGlobal)
		{
			tm.transform.localPosition = new Vector3(0, 0.075f, 0.04f);
			tm.transform.localEulerAngles = new Vector3(85, 0, 0);
			tm.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);

		} else
		{
			tm.transform.localPosition = new Vector3(0, 0.08f, -0.075f);
			tm.transform.localEulerAngles = new Vector3(45, 0, 0);
			tm.transform.localScale = new Vector3(0.125f, 0.125f, 0.125f);
		}

		switch (State)
		{
			case LevelPointStates.LockedGlobal:
				mat.mainTexture = roll.LevelLockedTexture;				
				break;
			case LevelPointStates.LockedLocal:				
				mat.mainTexture = Info.Icon != null ? Info.IconGray : roll.LevelPointGrayTexture;
				break;
			case LevelPointStates.Active:
				mat.mainTexture = Info.Icon != null ? Info.Icon : roll.LevelPointTexture;
				activeEffect = Instantiate(TerrainRoll.IsFirstScroll ? roll.FirstLevelEffect : roll.ActiveLevelEffect);
				activeEffect.transform.SetParent(transform);
				activeEffect.transform.localPosition = new Vector3(0, 0, 0);
				activeEffect.layer = LayerMask.NameToLayer("GlobalMap");

				// On the first scroll, the active point also gets the start fairy marker.
				if (TerrainRoll.IsFirstScroll)
                    fairyBox = FairyBox.Init(this);

				break;
			case LevelPointStates.Used:
			case LevelPointStates.WallPassed:
				mat.mainTexture = Info.Icon != null ? Info.Icon : roll.LevelPointTexture;

				var starsObj = Resources.Load<GameObject>("chapters/stars");
				if (starsObj == null)
					Debug.Log("Stars NULL");
				Stars = Instantiate(starsObj);
				Stars.transform.SetParent(transform);
				Stars.transform.localPosition = new Vector3(0f, 0, 0);

				int starsCount = GameGlobals.Instance.LevelsStatistics[Info.Name].Stars;
				// Star1 through StarN are switched on for N earned stars, so 2 stars shows Star1
				// and Star2. The Gift child is hidden.
				for (int i=1; i <= starsCount; i++)
				{
					Stars.transform.Find("Star" + i).gameObject.SetActive(true);
				}
				Stars.transform.Find("Gift").gameObject.SetActive(false);
				break;
		}

	}

	public static void UpdateBeforeWallPass(bool update)
	{
		// open is true only for the first level in story order, so only that level can become
		// Active, and every later LockedGlobal level becomes LockedLocal. The loop stops after the
		// first level with a wall pass that is not WallPassed. With A Used, B LockedGlobal with a
		// wall, then C, B becomes LockedLocal and C is untouched.
		bool open = true;
		
		foreach (var level in GameGlobals.Instance.StoryLine.GetAllLevels())
		{
			var val = GetState(level.Name);
			print("TMPFLG Update before Tool Booth " + level.Name + " " + val);
			if (val == LevelPointStates.LockedGlobal)
				SetStateNow(level.Name, open ? LevelPointStates.Active : LevelPointStates.LockedLocal, update);
			open = false;
			if (level.WallPass != null && val != LevelPointStates.WallPassed)
				break;
		}
		GameGlobals.Instance.isDataDirty = true;
	}

	public bool IsLocked()
	{
		return (State == LevelPointStates.LockedGlobal || State == LevelPointStates.LockedLocal);
	}
}

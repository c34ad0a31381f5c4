/*
 * Represents a toll barrier on the level map that guards progress past PrevPoint. Once SetPoint
 * assigns that point, Update moves an open fraction between 0 and 1: toward open while the point
 * is WallPassed, toward closed otherwise. The fraction rotates the barrier and sign, and the
 * monster is hidden past the halfway mark. A click shows an explanation of the lock, the
 * under-construction popup for the last gate, or the pass popup. Open marks the point passed,
 * moves the map roll to the last level and reports analytics.
 */
using System;
using Zenrevik;
using UnityEngine;
using UnityEngine.UI;

public class WallPass : TerrainElement
{
	public static WallPass Current;
	public int PassFriends, PassPrice, PassTime;
	public string GiftText;
	public int GiftCount;
	[NonSerialized]
	public LevelPoint PrevPoint;
	Transform Barrier;
	Transform Sign;
	[NonSerialized]
	public GameObject Monster;
	float Percent;
	/// <summary>
	/// A gate with no friend, price or time requirement counts as the last one.
	/// </summary>
	public bool IsLast { get { return PassFriends==0 && PassPrice==0 && PassTime==0; } }
	protected override void Awake()
	{
		base.Awake();
		// Update uses Barrier without a null check, so a child named barrier must exist; the sign
		// is optional.
		Barrier=transform.Find("barrier");
		Sign=transform.Find("booth 1/sign");
		var animation=GetComponentInChildren<SkeletonAnimation>();
		if (animation != null) Monster=animation.gameObject;
	}
	public void SetPoint(LevelPoint point)
	{
		PrevPoint=point;
		// Advancing five seconds at once snaps the gate to its end position: opening adds 2.5 and
		// closing subtracts 10, clamped to 1 or 0, so nothing visibly animates on setup.
		Update(5);
		if (IsActive)
		{
			Current=this;
			if (SingletonBehaviour<GameGlobals>.Instance.WallPassTime == DateTime.MinValue)
			{
				// MinValue is what Open writes, so 0.1 s after setup the roll is moved to the last
				// level again.
				TimeBomb.Create(gameObject, 0.1f, "WallPass fix").OnComplete += a => {
					FindObjectOfType<TerrainRoll>().MoveToLastLevel(0, true, true);
				};
			}
		}
	}
	void Update()
	{
		Update(Time.deltaTime);
	}
	void Update(float time)
	{
		// Opens at 0.5 per second, so a full opening takes 2 s and tilts the barrier to -80
		// degrees; closing runs at 2 per second and takes 0.5 s.
		Percent=Mathf.Max(0, Math.Min(1, Percent+time*(IsOpened ? 0.5f : -2f)));
		Barrier.localEulerAngles=new Vector3(-Percent*80, 0, 0);
		if (Sign!=null)
		{
			Sign.localEulerAngles=new Vector3(0, Percent*180, 0);
		}
		if (Monster!=null) Monster.SetActive(Percent<0.5f);
	}
	void OnMouseDown()
	{
		// Press, drag and release on the gate's collider are passed on to the TerrainRoll.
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
		var roll=FindObjectOfType<TerrainRoll>();
		if (!roll.CanClick()) return;
		if (!IsActive)
		{
			if (PrevPoint.State != LevelPoint.LevelPointStates.WallPassed) BubbleMessage.OnPreShow(PrevPoint, gameObject);
		}
		else if (IsLast)
		{
			SingletonBehaviour<GameGlobals>.Instance.WallPassTime=DateTime.MaxValue;
			SingletonBehaviour<GameGlobals>.Instance.isDataDirty=true;
			UIManager.Instance.CreateWindowAndShow<UnderConstructionPopUp, INoModel>("popups/UnderConstructionPopUp");
		}
		else
		{
			WallPassPopUp.CheckAndShow();
		}
	}
	public bool IsOpened { get { return PrevPoint!=null && PrevPoint.State==LevelPoint.LevelPointStates.WallPassed; } }
	/// <summary>
	/// Reads PrevPoint without a null check, so SetPoint must run before clicks or Open.
	/// </summary>
	public bool IsActive { get { return PrevPoint.State==LevelPoint.LevelPointStates.Used; } }
	public bool Open(WallPassReason reason)
	{
		// Only an active gate opens, and the return value tells whether it did.
		if (!IsActive) return false;
		PrevPoint.SetStateNow(LevelPoint.LevelPointStates.WallPassed);
		SingletonBehaviour<GameGlobals>.Instance.WallPassTime=DateTime.MinValue;
		LevelPoint.UpdateBeforeWallPass(true);
		var roll=FindObjectOfType<TerrainRoll>();
		roll.MoveToLastLevel(0, true, true);
		var popup=FindObjectOfType<WallPassPopUp>();
		if (popup != null)
		{
			popup.CloseButtonClick();
		}
		BubbleMessage.Reset();
		int index=SingletonBehaviour<GameGlobals>.Instance.StoryLine.FindLevelIndex(PrevPoint.Info.Name);
		AnalyticsController.Instance.EventTollBoothPassed(index, reason);	
		return true;
	}
	public override Vector3 PointerPosition()
	{
		return new Vector3(0, 0.35f, 0);
	}
	public override Vector3 FlatPos()
	{
		return PrevPoint.FlatPos();
	}
}

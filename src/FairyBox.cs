/*
 * Places a camera-facing marker on a global map level point: either the plain start marker or a
 * box holding a fairy animation. After its point reaches WallPassed, the box flies toward the
 * camera and is destroyed. Presses and drags go to the terrain roller, and taps show the point's
 * bubble message. Open plays the fairy's happy animation and adds an ice effect.
 */
using UnityEngine;

public class FairyBox : MonoBehaviour
{
	GameObject obj;
	LevelPoint point;
	public static FairyBox Init(LevelPoint point, Fairy fairy = null)
	{
		// Without a fairy, the start marker is built and point stays null, so Update never flies
		// it away and a tap is blocked only by a locked panel.
		if (fairy == null)
		{
			var origObj = Resources.Load<FairyBox>("chapters/StartFairy");
			var ret = Instantiate(origObj);
			ret.transform.SetParent(point.transform);

			ret.transform.localPosition = new Vector3(0, 0, -0.5f);
			return ret;
		}
		else
		{
			TerrainRoll terRoll = FindObjectOfType<TerrainRoll>();
			var origObj = terRoll.FairyBox;
			var ret = Instantiate(origObj);
			ret.point = point;
			ret.transform.SetParent(point.transform);

			ret.transform.localPosition = new Vector3(0, 0.15f, 0.25f);
			var fairyObj = Resources.Load<GameObject>("fairyanimation/F" + fairy.name);
			ret.obj = Instantiate(fairyObj);
			var anim = ret.obj.GetComponent<SkeletonAnimation>();
			// If playing the sad animation throws, the fairy falls back to idle.
			try
			{
				SkeletalAnimationTools.PlayAnimation(anim, "sad", true);
			}
			catch
			{
				SkeletalAnimationTools.PlayAnimation(anim, "idle", true);
			}
			ret.obj.transform.SetParent(ret.transform);
			ret.obj.transform.localPosition = new Vector3(0, -0.15f, 0);
			ret.obj.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
			ret.obj.layer = LayerMask.NameToLayer("GlobalMap");
			return ret;
		}
	}

	public void Update()
	{
		transform.rotation = GlobalMapMain.Current.Camera3D.transform.rotation;
		if (point != null && point.State == LevelPoint.LevelPointStates.WallPassed)
		{
			var dir = (GlobalMapMain.Current.Camera3D.transform.position + new Vector3(0f, 0.5f, 0.1f) - transform.position);
			// This gives the fraction of the remaining way covered by a 2 units per second step.
			// At deltaTime 0.02 and distance 4, dist is 0.01 and the box moves 0.04 units. Once
			// less than one step remains, dist reaches 1 and the box is destroyed.
			var dist = 2 * Time.deltaTime / dir.magnitude;
			if (dist < 1)
				transform.position = dir * dist + transform.position;
			else
				Destroy(gameObject);
		}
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
		if (AnimatedPanel.LockPanel != null || (point!= null && point.State == LevelPoint.LevelPointStates.WallPassed))
			return;
		BubbleMessage.OnPreShow(point, gameObject);
	}

	public void Open()
	{
		var animObj = obj.GetComponent<SkeletonAnimation>();
		animObj.Initialize(true);
		SkeletalAnimationTools.PlayAnimation(animObj, "happy", true);
		BubbleMessage.Reset();

		TerrainRoll terRoll = FindObjectOfType<TerrainRoll>();
		var fx = Instantiate(terRoll.FairyIceEffect);
		fx.transform.SetParent(obj.transform);
		fx.transform.localPosition = new Vector3(0f, 0f, 0f);
		fx.transform.rotation = obj.transform.rotation;
		fx.layer = obj.layer;
	}
}

/*
 * Scrolls a map of story chapters along the z axis, keeping at most three chapter instances loaded
 * in a sliding window and bending their level points onto a drum. Mouse down, drag and up set a
 * shared delta. Update then applies either an eased smooth scroll toward a target or a decaying
 * inertial scroll. Every movement goes through MovePlane, which clamps the move, shifts the
 * chapter window (destroying one chapter and loading another), re-lays the level points and
 * updates GlobalScroll, sky, fog and clouds. Initialize must run first, because it fills the
 * chapters, clouds, sky material and intro base position that MovePlane uses. A player pointer is
 * animated from the last reached level to the next; when it arrives, that level is activated and
 * the game is saved.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class TerrainRoll : MonoBehaviour {

	/// <summary>
	/// Sliding window of loaded chapter instances: slot 0 holds startChapter, slot 1 the next
	/// chapter and slot 2 the one after. A slot is null past the story's end or before its load
	/// finishes; readonly only fixes the array reference.
	/// </summary>
	public readonly GameObject[] Chapters = new GameObject[3];
	/// <summary>
	/// Filled in Initialize by looking up objects named Clouds1 to Clouds6; UpdateSky repositions
	/// every entry on each MovePlane call.
	/// </summary>
	public readonly GameObject[] Clouds = new GameObject[6];

	/// <summary>
	/// World-space mouse positions for this drag frame and the previous one; their y difference
	/// becomes delta.
	/// </summary>
	private Vector3 current;
	private Vector3 pre;
	/// <summary>
	/// Shared by three modes: the per-frame drag distance, the decaying inertial speed, and the
	/// distance still left in a smooth scroll.
	/// </summary>
	private float delta;
	private bool underInertia;
	/// <summary>
	/// In a smooth scroll this is the easing parameter, running from 0 to 2; during inertia it
	/// accumulates clamped frame seconds.
	/// </summary>
	private float time;

	/// <summary>
	/// MovePlane clamps positive moves so GlobalScroll does not rise above this value.
	/// </summary>
	private float MinGlobalScroll = -1.0f;
	public float SmoothTime;
	public float speed;
	
	public Texture2D LevelPointGrayTexture;
	public Texture2D LevelPointTexture;
	public Texture2D LevelLockedTexture;

	public GameObject ActiveLevelEffect;
	public GameObject FirstLevelEffect;
	public GameObject FairyIceEffect;

	public GameObject IntroButton;
	public FairyBox FairyBox;
	public Chest Chest;

	private float _globalScroll = 0;
	/// <summary>
	/// The setter also moves the intro button by 400 units per scroll unit, measured from -1. At -1
	/// the button sits at its base position; at -4 it sits 1200 below it.
	/// </summary>
	private float GlobalScroll { 
		get { return _globalScroll; }
		set {
			_globalScroll = value;
			IntroButton.transform.localPosition = new Vector3(0.0f, BaseIntroPosition + (GlobalScroll - MinGlobalScroll) * 400.0f, 0.0f);
		}
	}

	private float BaseIntroPosition;

	/// <summary>
	/// Holds GlobalScroll from before the last MovePlane call, so OnMouseDrag can tell whether a
	/// drag frame actually moved the map.
	/// </summary>
	private float OldGlobalScroll {
		get;
		set;
	}

	/// <summary>
	/// Cleared on mouse down and set once a drag frame moves more than WasRolledMinDelta, so
	/// CanClick can reject the release of a drag.
	/// </summary>
	public bool WasRolled {
		get;
		protected set;
	}

	//when user clicked, time when first click was began
	private float doubleClickTime = 0.0f;
	//max delta of scroll becouse of ability to rotate if making fast
	private float maxDeltaOnDrag = 1.0f;

	/// <summary>
	/// Z spacing between neighbouring chapter instances; Initialize starts GlobalScroll at -3 per
	/// chapter, for example -6 for chapter 2.
	/// </summary>
	private static float ChapterOffset = 3.0f; 
	/// <summary>
	/// Slot that an asynchronous load is filling, or -1 when no load is pending. MovePlane refuses
	/// to shift the window while it is set.
	/// </summary>
	private int LoadArrayIndex = -1;
	private bool IsSmoothScroll = false;
	/// <summary>
	/// NaN means there is no lower scroll bound. OnMouseDown sets it from LastPosition, and it
	/// returns to NaN when a smooth scroll finishes.
	/// </summary>
	private float maxScroll = float.NaN;

	private Material SkyMaterial;
	private GameObject PlayerPointer;
	private Vector3 PlayerPointerBase;
	private Vector3 PlayerPointerTarget;
	/// <summary>
	/// Falls from 1 to 0 while the pointer travels from PlayerPointerBase to PlayerPointerTarget.
	/// </summary>
	private float PlayerPointerPercent;

	/// <summary>
	/// Static, so once it is cleared it stays false for later instances of this component.
	/// </summary>
	public static bool IsFirstScroll = true;

	//номер первой главы в очереди записанных в Chapters[]
	private int startChapter;
	/// <summary>
	/// When true, the pointer's arrival also opens the level it reached.
	/// </summary>
	[NonSerialized]
	public bool StartNextLevel = false;

	/// <summary>
	/// The order matters: level states are fixed, GlobalScroll is set, and then up to three
	/// chapters load synchronously into slots 0 to 2, each only if the previous one succeeded.
	/// Clouds and sky come next; MovePlane(-1) then lays out the points, and only after that does
	/// the map jump to the last level.
	/// </summary>
	public void Initialize(bool levelPassed) {
		if (!levelPassed) {
			FixLevelStates();
		}
		IsFirstScroll = IsFirstScroll && SingletonBehaviour<GameGlobals>.Instance.IsFirstStart;
		if (IsFirstScroll) {
			LevelPoint.UpdateBeforeWallPass(false);
		}
		PoorGuy.CalculateIndex();

		startChapter = SingletonBehaviour<GameGlobals>.Instance.CurrentChapter;
		BaseIntroPosition = IntroButton.transform.localPosition.y;
		GlobalScroll = -ChapterOffset * startChapter;
		//loading first chapter asset imediatly
		if (LoadChapterNow(startChapter, 0) && LoadChapterNow(startChapter + 1, 1))
			LoadChapterNow(startChapter + 2, 2);

		for (int i = 0; i < Clouds.Length; i++) {
			Clouds [i] = GameObject.Find ("Clouds" + (i + 1));
		}
		MeshRenderer meshRenderer = GameObject.Find("SkyPlane").GetComponent<MeshRenderer>();
		// Uses a private copy of the sky material, so the colour changes in UpdateSky do not alter
		// the shared asset.
		SkyMaterial = UnityEngine.Object.Instantiate(meshRenderer.sharedMaterials[0]);
		meshRenderer.material = SkyMaterial;

		// Moving by -1 runs UpdateLevelPoint on every loaded point, bending them onto the drum
		// before positions are read.
		MovePlane(-1.0f);
		// On the first run the map is placed 10 units away from the last level, so the first
		// release in OnMouseUp can smooth-scroll to it.
		if (IsFirstScroll) {
			MoveToLastLevel(-10.0f, false, false);
		}else {
			MoveToLastLevel(0.0f, false, levelPassed);
		}

		Integration.Instance.Facebook.OnFBUnlogined += HideFriends;
		Integration.Instance.Facebook.OnUpdateSocial += () => {FBUpdateData();};
		RenderSettings.fog = true;
		RenderSettings.fogMode = FogMode.Linear;

		// Forces a garbage collection after the synchronous chapter loads.
		GC.Collect();
	}
	
	void Update(){
		if (IsSmoothScroll){
			// Quadratic ease-in-out over time 0 to 2: the factor is t² below 1 and 2-(2-t)² after,
			// halved and applied to the remaining distance. For example, with delta 4 and time 0.5
			// the map moves 4·0.25·0.5 = 0.5, leaving 3.5.
			float nextDelta = delta * (time < 1.0f ? Mathf.Pow(time, 2f) : 2.0f - Mathf.Pow(2f-time, 2f)) * 0.5f;
			MovePlane(nextDelta);
			delta -= nextDelta;

			time += Time.smoothDeltaTime;
			// The first-run fairy window appears only after the first smooth scroll ends.
			if (time >= 2.0f) {
				if (IsFirstScroll) {
					object[] param = new object[0];
					UIManager.Instance.CreateWindowAndShow<StartFairyWindow, INoModel>("gui/StartFairyWindow", null, param);
					IsFirstScroll = false;
				}
				IsSmoothScroll = false;
				maxScroll = float.NaN;
				time = 0.0f;
			}
		}else if (underInertia && time <= SmoothTime) {
			//scroll back if out of bound
			if (!float.IsNaN(maxScroll) && GlobalScroll + ScrollOffset - maxScroll < 0.0f) {
				MoveToPosition(GlobalScroll - maxScroll, true);
			} else {
				MovePlaneSpeed(delta);
				// As time grows, the lerp removes a growing share of delta. Once time reaches 1,
				// delta becomes exactly 0 and inertia stops, unless SmoothTime ends it first.
				delta = Mathf.Lerp(delta, 0, time);
				time += getLimitedDelta();
				if (delta == 0)
					underInertia = false;
			}
		}else {
			underInertia = false;
			time = 0.0f;
		}
		
		if (AnimatedPanel.LockPanel != null)
			return;

		if (PlayerPointer != null) {
			bool isMoving = IsPlayerMoving();
			// The pointer moves at 1/(1+|Δy|) per second, so a hop with a vertical gap of 1 takes
			// 2 seconds.
			PlayerPointerPercent = Math.Max(0f, PlayerPointerPercent - Time.deltaTime / (1f + Math.Abs(PlayerPointerBase.y - PlayerPointerTarget.y)));
			// Adds a hop of 0.5·p·(1−p) to the straight lerp, peaking at 0.125 when p is 0.5.
			PlayerPointer.transform.localPosition = Vector3.Lerp(PlayerPointerTarget, PlayerPointerBase, PlayerPointerPercent) + new Vector3(0f, 0.5f * PlayerPointerPercent * (1f - PlayerPointerPercent), 0f);
			// True only on the frame when the percent drops below the 0.001 threshold.
			if (isMoving && !IsPlayerMoving()) {
				//pointer had been moved to next level
				LevelPoint lvl = PlayerPointer.transform.parent.GetComponent<LevelPoint>();
				if (lvl != null) {
					lvl.SetStateNow(LevelPoint.LevelPointStates.Active);
					print("TMPFLG Pointer moved to next active level " + lvl.Info.Name);
					SingletonBehaviour<GameGlobals>.Instance.Save();
					if (StartNextLevel) {
						GlobalMapMain.Current.LevelPointPressed(lvl.Info.Name, lvl.name);
						StartNextLevel = false;
					}
				} else {
					WallPass.Current.OnMouseUpAsButton();
				}
			}
		}
	}
	
	/// <summary>
	/// maxScroll is set before the lock check, so ignored presses still set the bound. With
	/// UnlockLevels, LastPosition is float.MaxValue and the bound becomes effectively unlimited.
	/// </summary>
	public void OnMouseDown() {
		if (float.IsNaN(maxScroll)) {
			maxScroll = GlobalScroll - LastPosition();
		}
		if (AnimatedPanel.LockPanel != null || IsFirstScroll)
			return;
		
		// Both positions start at the press point, so the first drag frame measures from the
		// press.
		current = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		pre = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		IsSmoothScroll = false;
		underInertia = false;
		WasRolled = false;
	}
	
	public void OnMouseDrag() {
		if (AnimatedPanel.LockPanel != null || IsFirstScroll)
			return;
		
		pre = current;
		current = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		
		// Limits drag to ±1 world unit per frame; MovePlaneSpeed then scales it by speed and the
		// clamped frame time.
		delta = (current.y - pre.y);
		if (Math.Abs(delta) > maxDeltaOnDrag)
			delta = maxDeltaOnDrag * Math.Sign(delta);
		MovePlaneSpeed(delta);
		if (Math.Abs(OldGlobalScroll - GlobalScroll) > WasRolledMinDelta)
			WasRolled = true;
	}

	/// <summary>
	/// Ignored during a smooth scroll. Two releases within 0.25 s count as a double click.
	/// </summary>
	public void OnMouseUp() {
		if (AnimatedPanel.LockPanel != null || IsSmoothScroll)
			return;
		if (IsFirstScroll) {
			MoveToLastLevel(0f, true, false);
		}
		underInertia = true;
		if (Time.time - doubleClickTime <= 0.25f) {
			DoubleClick();
		}
		doubleClickTime = Time.time;
	}

	/// <summary>
	/// cur is the last reached element and locked is the next one. Without levelPassed both are
	/// cur, so the pointer sits still at percent 0. With it, the pointer is reparented to the next
	/// element, keeps its old world position, and gets percent 1 so Update animates the hop.
	/// </summary>
	public void MoveToLastLevel(float delta, bool smooth, bool levelPassed) {
		TerrainElement cur;
		TerrainElement locked;
		if (GetLastLevels(out cur, out locked)) {
			if (!levelPassed) {
				locked = cur;
			}
			Vector3 levelPos = locked.FlatPos();
			MoveToPosition(levelPos.z + delta, smooth);
			if (PlayerPointer != null) {
				PlayerPointer.transform.SetParent(locked.transform);
				// The world position is set from cur before localPosition is read, so
				// PlayerPointerBase is the old spot expressed in the new parent's frame.
				PlayerPointer.transform.position = cur.transform.TransformPoint(cur.PointerPosition());
				PlayerPointerBase = PlayerPointer.transform.localPosition;
				PlayerPointerTarget = locked.PointerPosition();
				PlayerPointerPercent = levelPassed ? 1f : 0f;
			}
		}
	}
	
	/// <summary>
	/// Adds ScrollOffset to the target. A smooth move only records the distance for Update to
	/// cover; otherwise the map moves at once.
	/// </summary>
	public void MoveToPosition(float value, bool smooth) {
		value += ScrollOffset;
		if (smooth) {
			time = 0.0f;
			delta = -value;
			underInertia = false;
			IsSmoothScroll = true;
		} else {
			MovePlane(-value);
		}
	}

	/// <summary>
	/// The frame time is capped at 0.02 s, so a slow frame does not make the map jump.
	/// </summary>
	private void MovePlaneSpeed(float delta) {
		MovePlane(delta * speed * getLimitedDelta());
	}

	/// <summary>
	/// First clamps the move above by MinGlobalScroll and below by maxScroll-4. With maxScroll -5,
	/// GlobalScroll -8 and delta -2, the move is cut to -1, ending at -9.
	/// </summary>
	private void MovePlane(float delta) {
		if (delta > 0 && GlobalScroll + delta >= MinGlobalScroll)
			delta = MinGlobalScroll - GlobalScroll;
		if (!float.IsNaN(maxScroll) && GlobalScroll + delta - maxScroll < -4.0f)
			delta = maxScroll - GlobalScroll - 4.0f;
	
		// Moving forward, once slot 0 would pass z -1.2 the window steps back one chapter. The
		// early returns leave the whole call without moving anything.
		if (delta > 0) {
			if (Chapters[0] == null)
				return;
			if (LoadArrayIndex != -1)
				return;
			Vector3 c = Chapters[0].transform.position;
			if (c.z + delta > -1.2f) {
				
				// At the first chapter there is nothing earlier to load, so the call returns
				// before any movement.
				int chapterToLoad = this.startChapter - 1;

				if (chapterToLoad < 0)
					return;

				//Move all chapters one item right, first - to last
				GameObject droppedChapter = Chapters[2];
				Chapters [2] = Chapters [1];
				Chapters [1] = Chapters [0];
				Chapters [0] = null;
				
				Destroy(droppedChapter);

				LoadChapter (chapterToLoad, 0);
				this.startChapter--;
			}
		}
		// Moving back, once slot 1 would pass z -0.9 the window advances. The old startChapter+3
		// is the new window's third chapter, loaded only if the story has it.
		if (delta < 0) {
			if (Chapters[1] == null)
				return;
			if (LoadArrayIndex != -1)
				return;
			Vector3 c = Chapters[1].transform.position;
			if (c.z + delta < -0.9f) {
				int chapterToLoad = this.startChapter + 3;
				GameObject droppedChapter = Chapters [0];

				//Move all chapters one item left, first - to last
				Chapters[0] = Chapters[1];
				Chapters[1] = Chapters[2];
				Chapters[2] = null;
				
				Destroy(droppedChapter);

				this.startChapter++;

				if (chapterToLoad < SingletonBehaviour<GameGlobals>.Instance.StoryLine.Chapters.Count) {
					LoadChapter (chapterToLoad, 2);
				}
			}
		}
		

		// Shifts every loaded chapter on z, then re-bends each of its level points for the new
		// position.
		for (int i = 0; i < Chapters.Length; i++) {
			if (Chapters[i] == null)
				continue;
			Chapters[i].transform.position = new Vector3(
				Chapters[i].transform.position.x,
				Chapters[i].transform.position.y,
				Chapters[i].transform.position.z + delta);
            
			LevelPoint[] points = Chapters[i].GetComponentsInChildren<LevelPoint>();
			if (points != null)
				foreach (var point in points) {
					UpdateLevelPoint(point);
				}
		}
		if (PlayerPointer != null) {
			PlayerPointer.transform.rotation = GlobalMapMain.Current.Camera3D.transform.rotation;
		}

		OldGlobalScroll = GlobalScroll;
		GlobalScroll += delta;
		UpdateSky();
	}

	/// <summary>
	/// Setting LoadArrayIndex blocks further window shifts until the coroutine finishes.
	/// </summary>
	private void LoadChapter(int chapterIndex, int arrayIndex) {

		string pathName = "chapters/" + SingletonBehaviour<GameGlobals>.Instance.StoryLine.Chapters [chapterIndex].Name;

		LoadArrayIndex = arrayIndex;
		StartCoroutine(LoadChapter(pathName));
	}
	
	/// <summary>
	/// The new instance is placed one ChapterOffset after or before slot 1, so slot 1 must be
	/// filled. MovePlane(0) then lays out its points and refreshes the sky.
	/// </summary>
	private IEnumerator LoadChapter(string fileName) {
		ResourceRequest rr = Resources.LoadAsync(fileName, typeof(GameObject));

		yield return rr;
		GameObject obj = UnityEngine.Object.Instantiate(rr.asset) as GameObject;
		
		if (LoadArrayIndex == 2)
			obj.transform.position = Chapters [1].transform.position + new Vector3 (0.0f, 0.0f, ChapterOffset);
		if (LoadArrayIndex == 0)
			obj.transform.position = Chapters [1].transform.position + new Vector3 (0.0f, 0.0f, -ChapterOffset);
		
		Chapters[LoadArrayIndex] = obj;

		InitializeWayPoints(obj);
		MovePlane(0);

		LoadArrayIndex = -1;
	}

	/// <summary>
	/// Loads synchronously and places the chapter at z = 3·slot, independent of GlobalScroll.
	/// Returns false if the index is past the story's end or the resource is missing.
	/// </summary>
	private bool LoadChapterNow(int chapterIndex, int arrayIndex) {

		if (chapterIndex > SingletonBehaviour<GameGlobals>.Instance.StoryLine.Chapters.Count - 1) {
			Debug.Log("Chapter not found " + chapterIndex);
			return false;
		}

		string fileName = "chapters/" + SingletonBehaviour<GameGlobals>.Instance.StoryLine.Chapters [chapterIndex].Name;
		GameObject loaded = Resources.Load<GameObject> (fileName);
		if (loaded == null) {
			Debug.Log("Can`t load chapter " + chapterIndex);
			return false;
		}
		
		GameObject obj = UnityEngine.Object.Instantiate (loaded);
		obj.transform.position = new Vector3(0, 0, ChapterOffset * arrayIndex);
		
		Chapters[arrayIndex] = obj;

		InitializeWayPoints(obj);

		return true;
}

	/// <summary>
	/// Calls result only when the bundle request was created.
	/// </summary>
	private IEnumerator LoadObject(string assetName, Action<GameObject> result) {
		AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync("sample-bundle", assetName, typeof(GameObject));
		if (request == null)
		{
			yield break;
		}
		yield return StartCoroutine(request);
		
		result (request.GetAsset<GameObject> ());
	}

	/// <summary>
	/// Matches level points to story levels in order, by chapter name with "(Clone)" removed. With
	/// 10 points and 8 levels, only the first 8 points are restored.
	/// </summary>
	private void InitializeWayPoints(GameObject chapter) {
		
		ReplaceShaders (chapter);

		LevelPoint[] points = chapter.GetComponentsInChildren<LevelPoint>();
		if (points != null && points.Length != 0) {
			String chapterName = chapter.name.Replace ("(Clone)", System.String.Empty);
			var chapterInfo = SingletonBehaviour<GameGlobals>.Instance.StoryLine.Chapters.FirstOrDefault(ch => ch.Name == chapterName);
			
			if (chapterInfo == null) {
				return;
			}

			int count = Mathf.Min(points.Length, chapterInfo.Levels.Count);
			for (int i = 0; i < count; ++i) {
				LevelPoint point = points [i];
				point.RestoreState (chapterInfo.Levels[i]);
			}
			
			ShowFriends(chapter);
		}
		if (PlayerPointer == null) {
			ShowPlayerPointer();
		}
	}

	public void DestroyObject(GameObject ob) {
		Destroy (ob);	
	}

	public const float ScrollOffset = 0.8f;

	/// <summary>
	/// Reloads the player photo and runs ShowFriends again on each loaded chapter.
	/// </summary>
	public void FBUpdateData() {
		ReplacePlayerPointer ();
		for (int i = 0; i < Chapters.Length; i++) {
			if (Chapters[i] != null)
				ShowFriends(Chapters[i]);
		}
	}

	/// <summary>
	/// Recurses through the hierarchy, but leaves LevelPoint and WallPass objects and their
	/// children unchanged. Reading renderer.materials gives this renderer its own material copies.
	/// </summary>
	private void ReplaceShaders (GameObject obj) {
		MeshRenderer renderer = obj.transform.GetComponent<MeshRenderer> ();

		Transform parent = obj.transform;

		if (parent.GetComponent<LevelPoint>() != null || 
			parent.GetComponent<WallPass>() !=null)
			return;

						
		if (renderer != null) {
			foreach(Material material in renderer.materials) {
				if (material.shader.name.Equals ("Unlit/Transparent")) {
					material.shader = Shader.Find("M3/TransparentRound");
				}else{
					material.shader = Shader.Find("M3/GlobalMapRound");
					material.SetColor("_Color", Color.white);
				}
			}
		}

		
			
		for (int i=0;i<obj.transform.childCount;++i) {
			GameObject child = obj.transform.GetChild (i).gameObject;
			ReplaceShaders (child);
		}

	}

	/// <summary>
	/// The friend prefab becomes the pointer: its "Several" child is removed and it is attached to
	/// cur.
	/// </summary>
	private void ShowPlayerPointer() {
		// Destroy will be called only at the end of frame, so wee need to do it for sure
		if (PlayerPointer != null) {
			Destroy(PlayerPointer);
		}

		TerrainElement cur, locked;
		// levels are not loaded also
		if (GetLastLevels(out cur, out locked)) {
			GameObject go = Resources.Load<GameObject> ("chapters/fbfriend");
			
			PlayerPointer = Instantiate (go);
			PlayerPointer.name = "pointer";
			PlayerPointer.transform.SetParent (cur.transform);
			PlayerPointer.transform.localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
			GameObject frame = PlayerPointer.transform.FindChild ("Several").gameObject;
			Destroy (frame);
			ReplacePlayerPointer ();
		}
	}

	/// <summary>
	/// The photo is assigned later, inside the icon callback.
	/// </summary>
	private void ReplacePlayerPointer() {
		if (PlayerPointer != null && Integration.Instance.Facebook.Player != null) {
			Transform photoTransform =  PlayerPointer.transform.FindChild ("Panel/Photo");

			RawImage renderer = photoTransform.GetComponent<RawImage>();
			Integration.Instance.Facebook.Player.LoadIcon((Texture texture)=>{
				renderer.texture = texture;
			});
			
		}
	}

	private void HideFriends() {

		for (int i = 0; i < Chapters.Length; i++) {
			if (Chapters[i] != null) {
				LevelPoint[] points = Chapters[i].GetComponentsInChildren<LevelPoint>();
				if (points != null)
					foreach (var point in points) {
						Transform frame = point.transform.FindChild("fbfriend");
						if (frame != null) {
							// Destroy is deferred, so detaching first means later
							// FindChild("fbfriend") calls in the same frame no longer find the
							// frame.
							frame.parent = null;
							Destroy(frame.gameObject);
						}
					}
			}
		}

	}

	private void ShowFriends(GameObject chapter) {
	}

	/// <summary>
	/// chapter1 is the last chapter with z below 0 (or the first one loaded), and chapter2 is the
	/// next one. For z values -4, -1 and 2 it picks -1 and 2, giving percent = -1/(-3) ≈ 0.33
	/// toward chapter2.
	/// </summary>
	private void UpdateSky() {
		Chapter chapter1 = null, chapter2 = null;
		float z1 = 0f, z2 = 0f;
		for (int i = 0; i < Chapters.Length; i++) {
			if (Chapters [i] == null)
				continue;
			float cz = Chapters [i].transform.position.z;
			if (cz < 0 || chapter1 == null) {
				chapter1 = Chapters [i].GetComponent <Chapter> ();
				z1 = cz;
			} else if (chapter2 == null) {
				chapter2 = Chapters [i].GetComponent <Chapter> ();
				z2 = cz;
			}
		}

		if ((chapter1 != null) && (chapter2 != null)) {

			var percent = z1 / (z1 - z2);
			SkyMaterial.SetColor ("_UpColor", Color.Lerp (chapter1.SkyUpColor, chapter2.SkyUpColor, percent));
			SkyMaterial.SetColor ("_DownColor", Color.Lerp (chapter1.SkyDownColor, chapter2.SkyDownColor, percent));

			RenderSettings.fogStartDistance = Mathf.Lerp (chapter1.FogStartDistance, chapter2.FogStartDistance, percent) * 0.1f;
			RenderSettings.fogEndDistance = Mathf.Lerp (chapter1.FogEndDistance, chapter2.FogEndDistance, percent) * 0.1f;
			RenderSettings.fogColor = Color.Lerp (chapter1.SkyDownColor, chapter2.SkyDownColor, percent); 
		}
		const float CloudStep = 0.25f;
		const float CloudRange = 1.5f;
		const float CloudStart = 2.0f;
		const float CloudRadius = 4.0f;

		for (int i = 0; i < Clouds.Length; i++) {
			// C# % keeps the sign of the dividend, so k stays between 0.5 and 3.5. For
			// GlobalScroll -6 and i = 1: -1.75 % 1.5 = -0.25, so k = 1.75, a point on a circle of
			// radius 4 centred at y -2.
			float k = (GlobalScroll * CloudStep - i * CloudStep) % CloudRange + CloudStart;
			Clouds [i].transform.position = new Vector3 (Clouds[i].transform.position.x , 
			                                             Mathf.Cos(k) * CloudRadius - 2, 
			                                             Mathf.Sin(k) * CloudRadius);
			
		}
	}


	private void UpdateLevelPoint(LevelPoint point) {

		Vector3 pt = point.FlatPos ();
		Vector3 spt = spherify(pt);

		point.transform.position = spt;
		// z·90/π degrees equals the z·0.5 radians spherify uses, so each point tilts to match its
		// spot on the drum before BaseRot is added.
		point.transform.eulerAngles = new Vector3 (pt.z * 90 / Mathf.PI, 0, 0);
		point.transform.Rotate (point.BaseRot);

		Transform friend = point.transform.FindChild ("fbfriend");
		if (friend != null) {
						friend.transform.position = spt;
						friend.transform.rotation = GlobalMapMain.Current.Camera3D.transform.rotation;
				}
	}

	/// <summary>
	/// Works in the y-z plane, skipping locked points and those 5 or more units away. It picks the
	/// point whose direction best matches the click ray. No smooth move happens unless some point
	/// has a positive dot product.
	/// </summary>
	private void DoubleClick() {
		Camera cam = GlobalMapMain.Current.Camera3D;
		Ray clickRay = cam.ScreenPointToRay (Input.mousePosition);

		float maxDot = 0;
		float desired = 0;
		foreach (GameObject chapter in Chapters) {
			if (chapter != null) {
				LevelPoint[] points = chapter.GetComponentsInChildren<LevelPoint>();
				if (points != null)
					foreach (var point in points) {
						
						var dir = point.transform.position - clickRay.origin;
						dir.x = 0;
						
						if (dir.magnitude < 5.0f && !point.IsLocked()) {
							dir.Normalize();
							
							float pointDir = Vector3.Dot(clickRay.direction, dir);
							
							// Picks the point closest in direction to the click ray. maxDot starts
							// at 0, so points behind the ray never win.
							if (maxDot < pointDir) {
								maxDot = pointDir;
								desired = point.FlatPos().z;
							}
						}
					}
			}
		}
		if (maxDot != 0)
			MoveToPosition(desired, true);
	}


	/// <summary>
	/// Wraps flat coordinates onto a cylinder around the x axis at y -2, with radius y+2 and angle
	/// z/2. A flat (0,0,π) maps to (0,-2,2).
	/// </summary>
	static Vector3 spherify(Vector3 pt) {
		float radius = pt.y + 2f;
		float alpha = pt.z * 0.5f;
		
		return new Vector3 (pt.x, Mathf.Cos(alpha) * radius - 2f, Mathf.Sin(alpha) * radius);
	}

	/// <summary>
	/// Returns the largest flat z among unlocked points in loaded chapters, or -5 if there are
	/// none.
	/// </summary>
	private float LastPosition() {

		if (SingletonBehaviour<GameGlobals>.Instance.UnlockLevels) {
			return float.MaxValue;
		}

		float maxNotLocked = -5.0f;
		foreach (GameObject chapter in Chapters) {
			if (chapter != null) {
				LevelPoint[] points = chapter.GetComponentsInChildren<LevelPoint>();
				if (points != null)
					foreach (var point in points) {
						if (!point.IsLocked()) {
							maxNotLocked = Math.Max(maxNotLocked, point.FlatPos().z);
						}
					}
			}
		}
		return maxNotLocked;
	}

	/// <summary>
	/// Scans the slots in order. cur is the last unlocked point before the first locked one, and
	/// locked is that locked point. A wall pass can replace either one.
	/// </summary>
	private bool GetLastLevels(out TerrainElement cur, out TerrainElement locked) {
		cur = null;
		locked = null;
		int passed = 0;
		for (int i = 0; i < Chapters.Length; i++) {
			if (Chapters[i] == null)
				continue;
			LevelPoint[] points = Chapters[i].GetComponentsInChildren<LevelPoint>();
			if (points == null) {
				passed = 0;
				continue;
			}
			passed = points.Length;
			foreach (LevelPoint point in points) {
				if (point.IsLocked()) {
					// For example, with startChapter 3 and the locked point found in slot 2, this
					// is at least 4.
					int curChapter = Math.Max(SingletonBehaviour<GameGlobals>.Instance.CurrentChapter, startChapter + i - 1);
					if (cur != null && SingletonBehaviour<GameGlobals>.Instance.CurrentChapter != curChapter) {
						SingletonBehaviour<GameGlobals>.Instance.CurrentChapter = curChapter;
					}
					locked = point;
					if (WallPass.Current != null) {
						if (WallPass.Current.PrevPoint.State == LevelPoint.LevelPointStates.Used) {
							if (SingletonBehaviour<GameGlobals>.Instance.WallPassTime == DateTime.MinValue) {
								locked = WallPass.Current;
							} else {
								cur = WallPass.Current;
							}
						} else if (WallPass.Current.PrevPoint.State == LevelPoint.LevelPointStates.WallPassed) {
							cur = WallPass.Current;
						}
					}
					return (cur != null);
				}
				cur = point;
			}
		}
		
		if (cur != null) {
			// && binds tighter than ||, so this reads as (wall follows cur and is last) or the
			// last scanned chapter had zero points.
			if (WallPass.Current != null && WallPass.Current.PrevPoint == cur && WallPass.Current.IsLast || passed == 0) {
				if (WallPass.Current != null && SingletonBehaviour<GameGlobals>.Instance.WallPassTime != DateTime.MinValue) {
					cur = WallPass.Current;
				}
				locked = WallPass.Current ?? cur;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Walks every level in story order. A LockedLocal level after a passed one becomes Active and
	/// pays its reward; a locked level followed by a passed one becomes Active.
	/// </summary>
	private void FixLevelStates() {
		// prev carries across chapter boundaries, so each chapter's first level is compared with
		// the previous chapter's last. Every story level needs an entry in LevelsStatistics.
		LevelStatistics prev = null;
		foreach (var ch in SingletonBehaviour<GameGlobals>.Instance.StoryLine.Chapters) {
			foreach (var point in ch.Levels) {
				LevelStatistics stat = SingletonBehaviour<GameGlobals>.Instance.LevelsStatistics [point.Name];
				if (prev != null) {
					if (prev.IsPassed() && stat.State == LevelPoint.LevelPointStates.LockedLocal) {
						stat.State = LevelPoint.LevelPointStates.Active;
						var reward = GlobalMapMain.Current.GetPassedLevelRewards();
						if (reward == GlobalMapMain.RewardType.NewFairy) {
							GlobalMapMain.Current.OnGetNewFairy();
						} else if (reward == GlobalMapMain.RewardType.NewSkill) {
							GlobalMapMain.Current.OnOpenSkillChest();
						}
					}
					if (prev.IsLocked() && stat.IsPassed()) {
						prev.State = LevelPoint.LevelPointStates.Active;
					}
				}
				prev = stat;
			}
		}
	}

	/// <summary>
	/// Caps the step at 0.02 s, one frame at 50 fps.
	/// </summary>
	private float getLimitedDelta() {
		return Math.Min(0.02f, Time.smoothDeltaTime);
	}

	public bool IsPlayerMoving() {
		return PlayerPointer != null && PlayerPointerPercent >= 0.001f;
	}

	public void ShowIntro() {
		// Stores 0 under "PlayIntroOnece", then reloads scene index 0 with the starting loading
		// screen.
		PlayerPrefs.SetInt("PlayIntroOnece", 0);
		SingletonBehaviour<GameGlobals>.Instance.LoadingSceenType = LoadingScreenType.Starting;
		SceneManager.LoadScene(0);
	}

	/// <summary>
	/// Clicks are refused while a panel is locked, after a real drag, while the pointer hops, and
	/// during the first scroll.
	/// </summary>
	public bool CanClick() {
		return !(AnimatedPanel.LockPanel != null || WasRolled || IsPlayerMoving() || IsFirstScroll);
	}

	/// <summary>
	/// Per-frame scroll change above which a press counts as a drag rather than a click.
	/// </summary>
	private const float WasRolledMinDelta = 0.015f;
}

using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = System.Object;


/// <summary>
/// Splits one params array by type while keeping the original order. ShowWindow uses it to separate
/// init params from action params for the transition.
/// </summary>
public class UIManagerParamsUtils
{
	/// <summary>
	/// Returns object[] so the result can be passed straight to a params object[] method. Input
	/// with no matching items gives an empty array.
	/// </summary>
	public static object[] GetParamsByType<T>(object[] prms) where T: class
	{
		var result = new List<T>();

		foreach (var prm in prms)
		{
			var res = prm as T;
			if (res != null)
			{
				result.Add(res);
			}
		}

		return result.ToArray();
	}
}

public class UIManager: MonoBehaviour
{
	/// <summary>
	/// Returned by the create methods. winID is the key that ShowWindow, HideWindow and WinScript
	/// take.
	/// </summary>
	public class WindowScriptPair<W>
	{
		public int winID;
		public W winScript;
	};

	// Attribute protected inspector assigned members

	public bool LockTap = false;
	// Attribute protected inspector assigned members

	[SerializeField]
	public GameObject Hud;

	// Attribute protected test

	public WindowsSubstrate WindowsSubScript;
    // Attribute private static
    private static WeakReference instance;

    // End Attribute private static

	// Attribute private constant
	private const int MaximumWindows = 16;
	/// <summary>
	/// Base sibling index for the backdrop and the windows. See UpdateSiblingIndexes for how the
	/// slots above it are assigned.
	/// </summary>
	private const int DefaultSiblingBase = 32;

	public const int UnknownWindowID = -1;

	// End Attribute private constant

	// Attribute private 
	private List<WindowData> Windows;

	private List<GameObject> PopUpsPrototypes = new List<GameObject>();

	/// <summary>
	/// Incremented for each added window and never reused, so IDs stay unique for the manager's
	/// lifetime even after windows close.
	/// </summary>
	private int CurrentWinID = -1;
	/// <summary>
	/// Used only to name the resource in error messages.
	/// </summary>
	private string lastResourceName = string.Empty;

	//Params for lock operation
	private int LockPanelCounter;
	/// <summary>
	/// Reference count of shown windows and the AnimatedPanel created as AnimatedPanel.LockPanel
	/// while that count is above zero.
	/// </summary>
	private AnimatedPanel fakePanel;

	// Attribute static public properties

	public static bool IsAlive { get { return instance != null && instance.IsAlive; } }

	/// <summary>
	/// Check IsAlive first. Before Awake, instance is null and this getter throws. Once the target
	/// is collected, it returns null.
	/// </summary>
	public static UIManager Instance

	{
		get
		{
			return (UIManager)instance.Target;
		}
	}

	private void Awake()
    {
        // Setup static members
        instance = new WeakReference(this);
		
		// Initialize Window collection
		Windows = new List<WindowData>(MaximumWindows);
		// All assets under Resources/popups are loaded once. The Cast throws if any of them is not
		// a GameObject.
		PopUpsPrototypes.AddRange(Resources.LoadAll("popups/").Cast<GameObject>().ToList());

		// ! SubstrateScript !

		// Get main substrate object
		var windowSubsObj = GameObject.Find("WindowsSubstrate");
		
		// If Object is found we move it to some position
		if (windowSubsObj != null)
		{
			windowSubsObj.transform.SetSiblingIndex(DefaultSiblingBase);
			WindowsSubScript = windowSubsObj.GetComponent<WindowsSubstrate>();
		}
		else
		{
			// No luck, substrate not found
			Debug.LogError("UIManager: Start: Error: Substrate object not found!");
		}
            
    }

	/// <summary>
	/// The tap listener is hooked here, after every Awake has run. It needs the substrate that
	/// Awake found.
	/// </summary>
	private void Start()
    {
		// Init substrate
		InitializeSubstrate();
    }

    /***
     * Attribute methods (private)
     */

    #region initializers

	/// <summary>
	/// Initializes substrate object
	/// </summary>
	private void InitializeSubstrate()
    {
        // Add listener OnClick on a tap on window substrate it becomes clickable with reference to method OnWindowSubstrateTap
        WindowsSubScript.xButton.onClick.AddListener(OnWindowSubstrateTap);
	}

	#endregion

	/// <summary>
	/// First show creates the lock panel and the last matching hide destroys it. The counter is
	/// clamped at 0 so that extra releases cannot push it negative.
	/// </summary>
	private void RefreshLockPanel(bool onWindowShow)
	{
		if (onWindowShow)
		{
			LockPanelCounter++;
			if (LockPanelCounter == 1)
			{
				this.fakePanel = gameObject.AddComponent<AnimatedPanel>();
				AnimatedPanel.LockPanel = fakePanel;
			}
		}
		else
		{
			LockPanelCounter--;
			if (LockPanelCounter <= 0)
			{
				LockPanelCounter = 0;
				// The static slot is cleared only if it still holds this manager's panel, so a
				// panel set by other code stays in place.
				if (AnimatedPanel.LockPanel == fakePanel)
				{
					AnimatedPanel.LockPanel = null;
				}
				Destroy(fakePanel);
			}
		}
	}

	#region Window collection managment methods

	/// <summary>
	/// Adds window to UIManager's windows collection.
    /// Pre manage window instantiated object by creating
    /// <WindowData> object to windows collection, you need
    /// to manually call <UpdateSiblingIndexes> for reorder
    /// collection.
	/// </summary>
	/// <returns>Window it.</returns>
	/// <param name="winObject">Window object.</param>
	/// <param name="winScript">Window script.</param>
	private int AddWindow (GameObject winObject, IManagedWindow winScript)
	{		
		// Capacity is MaximumWindows. At the limit this returns UnknownWindowID and the caller
		// destroys the new instance.
		if (Windows.Count == MaximumWindows)
			return UnknownWindowID;

		// Throw index away
		++CurrentWinID;

		// Create window Sibling collection info data object
		WindowData wData = new WindowData();
		wData.windowID = CurrentWinID;
		wData.windowObject = winObject;
		wData.windowScript = winScript;

		// New windows are appended. List order is stacking order, and the last entry is the top
		// window.
		Windows.Add(wData);

		return CurrentWinID;
	}

	/// <summary>
	/// Removes window from UIManager's windows collection.
	/// If there is no such <winID> return false
	/// </summary>
	/// <returns><c>true</c>, window object removed successfully, <c>false</c> otherwise.</returns>
	/// <param name="winID">Window object ID.</param>
	private bool RemoveWindow(int winID)
	{	
		// IDs are unique, so at most one entry is removed.
		return Windows.RemoveAll(wd => wd.windowID == winID) > 0;			
	}

	/// <summary>
	/// Return window index in the collection by windowID.
    /// Be accurate! Not the same as windowID.
	/// </summary>
	/// <returns>Index of window object int the manager collection.</returns>
	/// <param name="winID">Window object ID.</param>
	private int GetWindowIndex(int winID)
	{
		// Returns -1 when the ID is absent, the same value as UnknownWindowID, which callers
		// compare against.
		return Windows.FindIndex(wd => wd.windowID == winID);
	}

    /// <summary>
    /// Return top windows in collection ID.
	/// If there is no any window <c>UnknownWindowID</c> = -1 constant returns.
	/// </summary>
	/// <returns>Window ID that residing on top in collection.</returns>
	private int GetTopWindowsID()
	{
		// No windows - no luck
		if (Windows.Count == 0)
			return UnknownWindowID;

		// Top window in collection
		var count = Windows.Count;

		return Windows[count - 1].windowID;
	}

	/// <summary>
	/// Return window under window with such window ID.
	/// If there is no such window <c>null</c> returns.
	/// </summary>
	/// <returns>Window object under window with such ID.</returns>
	/// <param name="winID">Window object ID.</param>
	private WindowData GetWindowUnder(int winID)
	{
		// Returns null both for the bottom window and for an unknown ID.
		WindowData prev = null;

		foreach (var wd in Windows)
		{
			if (wd.windowID == winID)
			{
				return prev;
			}
			prev = wd;
		}

		return null;
	}

	/// <summary>
	/// Updates scene siblings indexes to cursent sibling list.
	/// from the top of the screen to bottom.
	/// </summary>
	private void UpdateSiblingIndexes()
	{
		// List order maps to sibling slots. With 3 windows the first two get 32 and 33, the
		// backdrop gets 34 and the top window 35, so the backdrop sits between the top window and
		// the rest.
		int winsCount = Windows.Count;

		// If we don't have any windows on screen
		if (winsCount == 0)
		{
			// With no windows, the backdrop goes back to the base slot.
			WindowsSubScript.gameObject.transform.SetSiblingIndex(DefaultSiblingBase);
			return;
		}

		for (int i = 0; i < winsCount; ++i)
		{
			// Hard base + "for" index shift
			var winIndex = DefaultSiblingBase + i;

			if (i == winsCount - 1)
			{
				// Its a top window
				WindowsSubScript.gameObject.transform.SetSiblingIndex(winIndex);
				Windows[i].windowObject.transform.SetSiblingIndex(winIndex + 1);
			}
			else
			{
				// Its all window
				Windows[i].windowObject.transform.SetSiblingIndex(winIndex);
			}
		}
	}


	/// <summary>
	/// The default value means a window was just added. Otherwise closesWinID is the window that is
	/// leaving, and it must still be in the list.
	/// </summary>
	private void UpdateFocus(int closesWinID = UnknownWindowID)
	{
		// How much elements we have in collection
		int collectionLength = Windows.Count;
		
		// No windows - no luck
		if (collectionLength == 0)
			return;

		bool newWindow = closesWinID == UnknownWindowID;		

		if (newWindow)
		{
			// Top window in collection
			WindowData topWindow = Windows[collectionLength-1];
			// Iterate over collection and find top window which have focused state
			foreach (var wd in Windows)
			{
				// Check not the same ID, to prevent forbidden recursion
				// And check for current focus state
				if (wd.windowID != topWindow.windowID && wd.windowFocused)
				{
					// Window id not same and has focus state
					// we change focused to false and send window to OutOfFocus event
					wd.windowFocused = false;
					// Covered windows get an OutFocus tween. The new top window gets only OnFocus
					// below, because its own Show tween plays instead.
					wd.windowScript.OnOutOfFocus();
					wd.windowScript.GetTransition().DOTransition(WinTransitionBase.TransitionType.OutFocus);
				}
			}
			
			// Main window, we use it if list is not empty
			// Change focus and set it as Focused one
			if (topWindow.windowFocused == false)
			{
				// Now its in focus
				topWindow.windowFocused = true;
				topWindow.windowScript.OnFocus();
			}
		}
		else
		{
			// Window just closes, so we find next focus on
			int curWindIndex = GetWindowIndex(closesWinID);

			// Called before RemoveWindow, so the closing window is still in the list. An ID that
			// is not listed would give index -1 here.
			WindowData wdToClose = Windows[curWindIndex];

			if (wdToClose.windowFocused)
			{
				// Set window to out of focus state
				wdToClose.windowFocused = false;
				wdToClose.windowScript.OnOutOfFocus();
				
				// Now serch window which hase focus on
				// But from the end or our collection

				for (var i = collectionLength-1; i >= 0; --i)
				{
					var wd = Windows[i];

					// Searches from the top down, skipping the closing window, and gives focus to
					// the highest window that is not already focused.
					if (wd.windowID != wdToClose.windowID && wd.windowFocused == false)
					{
						// Window found
						// Change focus and set it as Focused one
						wd.windowFocused = true;
						wd.windowScript.OnFocus();
						wd.windowScript.GetTransition().DOTransition(WinTransitionBase.TransitionType.Focus);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Takes focus from every window. ExternalFocusRelease gives it back to the top window only.
	/// </summary>
	public void ExternalFocusCapture()
	{
		foreach (var wd in Windows)
		{
			if (wd.windowFocused)
			{
				// Set window to out of focus state
				wd.windowFocused = false;
				wd.windowScript.OnOutOfFocus();
				wd.windowScript.GetTransition().DOTransition(WinTransitionBase.TransitionType.OutFocus);
			}
		}
	}

	public void ExternalFocusRelease()
	{
		// Top window in collection
		int topIndex = Windows.Count - 1;

		if (topIndex >= 0 && Windows[topIndex].windowFocused == false)
		{
			WindowData wd = Windows[topIndex];
			// Change focus and set it as Focused one
			wd.windowFocused = true;
			wd.windowScript.OnFocus();
			wd.windowScript.GetTransition().DOTransition(WinTransitionBase.TransitionType.Focus);
		}
	}

    /// <summary>
    /// Class used to store windows info in collection
    /// </summary>
    private class WindowData
	{
		public int windowID;
		public GameObject windowObject;
		public IManagedWindow windowScript;
		public bool windowFocused;
	};


	/// <summary>
    /// Return script component for window with winID
    /// </summary>
    /// <returns>The window script.</returns>
    /// <param name="winID">Window Identifier.</param>
    public T WinScript<T>(int winID)
	{
		// Make comfortable window script getter
		var wd = Windows.Find(c => c.windowID == winID);

		// Find returns null for an unknown ID, so the dereference throws. A T that the script is
		// not throws InvalidCastException.
		return (T)wd.windowScript;
	}

	#endregion

	#region Pop-up methods

	/// <summary>
	/// Creates pop-up window from prototypes defined in assembly and shows it.
	/// </summary>
	/// <returns>tuple of win ID and component script instance.</returns>
	/// <param name="modalEventsObject">Modal events object.</param>
	/// <param name="prms">Optional window show parameters.</param>
	public UIManager.WindowScriptPair<W> CreatePopupAndShow<W, M>(M modalEventsObject, params object[] prms)
		where W: MonoBehaviour, IManagedWindow
	{	
		// The first prototype that carries a W component wins, in load order.
		var proto = PopUpsPrototypes.FirstOrDefault(pu => pu.GetComponent<W>() != null);
		if (proto == null) {
			Debug.LogError ("UIManager: CreatePopupAndShow: Error: no popup carries " + typeof(W).Name);
			return null;
		}
		return CreateWindowByProtAndShow<W, M>(proto, modalEventsObject, prms);
	}

	#endregion

	#region Window create and show methods

	/// <summary>
	/// Loads window prefab from resources.
	/// </summary>
	/// <returns>tuple of win ID and component script instance.</returns>
	/// <param name="resourcePath">Resource path to prefab.</param>
	/// <param name="modalEventsObject">optional events for all windows.</param>
	/// <param name="prms">Optional window show parameters.</param>
	public WindowScriptPair<W> CreateWindowAndShow<W, M>(string resourcePath, M modalEventsObject = default(M), params object[] prms) where W:MonoBehaviour, IManagedWindow
	{
		// Kept only so that error messages can name the resource path.
		lastResourceName = resourcePath;
		var prefab = Resources.Load (resourcePath);
		if (prefab == null) {
			Debug.LogError ("UIManager: CreateWindowAndShow: Error: resource cannot load from: " + lastResourceName);
			return null;
		}

		return CreateWindowByProtAndShow<W, M>(prefab, modalEventsObject, prms);
	}

	/// <summary>
	/// Instantiates window prefab by prototype, initialize it and show.
	/// </summary> 
	/// <returns>tuple of win ID and component script instance.</returns>
	/// <param name="prototype">Prototype object</param>
	/// <param name="modalEventsObject">optional events for all windows</param>
	/// <param name="prms">Optional window show parameters.</param>
	public WindowScriptPair<W> CreateWindowByProtAndShow<W, M>(UnityEngine.Object prototype, M modalEventsObject, params object[] prms) where W:MonoBehaviour, IManagedWindow
	{
		if (string.IsNullOrEmpty(lastResourceName))
			lastResourceName = prototype.ToString();

		// Try load object from resources
		var obj = Instantiate (prototype) as GameObject;
		if (obj == null) {
			Debug.LogError ("UIManager: CreateWindowAndShow: Error: Cannot instantiate GameObject resource is: " + lastResourceName);
			return null;
		}

		IManagedWindow script = obj.GetComponent<W>();
		if (script == null) {
			Debug.LogError ("UIManager: CreateWindowAndShow: Error: Assigned script must implement IManagedWindow. Res: " + lastResourceName);
			Destroy (obj);
			return null;
		}

		// Hide it until we properly position it on the screen
		obj.SetActive (false);
		
		// Add window to the manager collection and its ID to object
		int winID = AddWindow (obj, script);
		
		// Check if we reach window maximum
		if (winID == UnknownWindowID) {
			// We cannot add window to collection, so delete it ;)
			Debug.Log("UIManager: CreateWindowAndShow: Error: Maximum windows count reached!");
			// The instance is destroyed before Initialize, so no window callbacks have run on it.
			Destroy (obj);
			return null;
		}

		// Initialize script from windows components and get his IManagedWindow component
		script.Initialize(obj, Hud, this, modalEventsObject, winID, prms);

		// Show it it in not deferred window case
		if ((script is IDeferredShow) == false) {
			// A window that implements IDeferredShow is registered and initialized but stays
			// inactive until the caller passes this ID to ShowWindow.
			ShowWindow(winID, prms);
		}

		return new WindowScriptPair<W> {
			winID = winID,
			winScript = (W)script
		};
	}

	#endregion

	#region Window show and hide methods

	/// <summary>
    /// Shows window instance with winID.
    /// </summary>
    /// <returns><c>true</c>, if window shown, <c>false</c> otherwise.</returns>
    /// <param name="winID">Window instance ID</param>
    public bool ShowWindow (int winID, params object[] prms) {
		
		// Get window index
		int winIndex = GetWindowIndex (winID);
		// FindIndex gives -1 for a missing ID, the same value as UnknownWindowID.
		if (winIndex == UnknownWindowID) {
			Debug.LogError ("UIManager: ShowWindow: Error: windows with ID (  ) not found!");
			return false;
		}

		// Take window from current window collection
		GameObject winObject = Windows[winIndex].windowObject;
		IManagedWindow winScript = Windows[winIndex].windowScript;

		// Set lock panel
		RefreshLockPanel(true);
		// Every show fades the backdrop toward 0.5. Only the hide of the last window fades it back
		// to 0. Siblings and the transition Init are set before activation, so the first rendered
		// frame already has the right slot and start pose.
		WindowsSubScript.SetTargetAlpha(0.5f);

		// Pre-show EventHandler
		winScript.OnPreShow(prms);

		// Before we show window, we have to re arrange siblings
		UpdateSiblingIndexes();

		// Initialize Transition component after all
		winScript.GetTransition().Init(UIManagerParamsUtils.GetParamsByType<WinTransitionBase.ParamForInit>(prms));

		// Activate window, it will be showed but will not eat clicks cause place hehind WindowSubstrate
		winObject.SetActive (true);

		// Event handler OnShow 
		winScript.OnShow ();

		// Update focus cause new window appears
		UpdateFocus();

		// Call Show transiton
		winScript.GetTransition ()
			.DOTransition (WinTransitionBase.TransitionType.Show, UIManagerParamsUtils.GetParamsByType<WinTransitionBase.ParamForAction>(prms))
			.OnKill(() => {
				// OnShowComplete runs when the show tween is killed, whether it finished or was
				// killed early. Exceptions are logged so they do not escape the DOTween callback.
				try{
                    winScript.OnShowComplete();                    
                }catch (Exception e){
                    Debug.LogErrorFormat("Error in UIManager TransitionShow: {0}; {1}", e.Message, "Please look your callback OnShowComplete()");
                }
			});

		//   sound
		SoundManager.Instance.PlaySoundByID("uiOpenClose");

        return true;
	}

	/// <summary>
    /// Hides <UserInterfaceWindow> instance by his ID
    /// </summary>
    /// <returns><c>true</c>, if window was hidden, <c>false</c> otherwise.</returns>
    /// <param name="winID">Window instance ID</param>
    public bool HideWindow (int winID) {
	
		// Get window index
		int winIndex = GetWindowIndex (winID);
		if (winIndex == UnknownWindowID) {
			Debug.LogError ("UIManager: HideWindow: Error: window with ID ( " +  winID + " ) not found!");
			return false;
		}

		// Take window from current window collection
		GameObject winObject = Windows[winIndex].windowObject;
		IManagedWindow winScript = Windows[winIndex].windowScript;

		// A window can veto its own hiding. Nothing else in this call happens then.
		if (!winScript.OnAboutToHide())
		{
			return false;
		}

		// Event handler OnHide 
		winScript.OnHide ();

		// Do not call UpdateFocus here!

		// Handle callback after all transitioning done
		winScript.GetTransition ()
			.DOTransition (WinTransitionBase.TransitionType.Hide)
			.OnKill(() => {
				// Order matters: UpdateFocus needs the entry still in the list, and RemoveWindow
				// must come before UpdateSiblingIndexes so that the remaining windows take the
				// freed slots.
				try{
					// Intsance could be deleted by a script which fires this callbacks 
					int curWinIndex = GetWindowIndex (winID);
					// The window may already be gone, for example after a second HideWindow call
					// for the same ID. Its tween kill then finds nothing to do.
					if (curWinIndex == UnknownWindowID || WindowsSubScript == null || winObject == null) {
						return;
					}

						// Count still includes this window, so 1 means it is the last one and the
						// backdrop fades out.
						if (Windows.Count == 1)
						{
							WindowsSubScript.SetTargetAlpha(0f);
						}

					// A deferred window that was never shown is still inactive and holds no lock.
					bool shown = winObject.activeSelf;
					// Deactivate window, hey, its not visible yet. Just component will not be updated.
					winObject.SetActive (false);
					// And update focus now
					UpdateFocus (winID);

					// Again an Event handler OnHideComplete
					winScript.OnHideComplete ();

					// Removing the entry any earlier would make GetWindowIndex inside UpdateFocus
					// return -1.
					RemoveWindow (winID);

					winScript.Destroy();

					// Destroy window object after we done with trasitions (whete all transitions should be done, honestly):
					UnityEngine.Object.Destroy(winObject);

					// Update sibling indexes after window deletion
					UpdateSiblingIndexes();

					// Pairs with RefreshLockPanel(true) in ShowWindow.
					if (shown) RefreshLockPanel(false);
				}catch (Exception e){
					Debug.LogErrorFormat("Error in UIManager TransitionHide: {0}; {1}", e.Message, "Please look your callbacks: OnHideComplete(), OnFocus(), OnOutOfFocus()");
				}
			});
		
		//   sound
		SoundManager.Instance.PlaySoundByID("uiOpenClose");

        // True means the hide has started, not that the window is gone. Removal happens when the
        // tween is killed.
        return true;
	}

	/// <summary>
	/// Hides all open windows.
	/// </summary>
	public void HideAllWindows()
	{
		// Copy data
		var wds = Windows.ToList();

		// Get the tallest = first in array on top
		foreach (var wd in wds.AsEnumerable().Reverse())
		{
			// And call hide method cause ahead all
			HideWindow(wd.windowID);
		}
	}

	/// <summary>
	/// Raises the window substrate tap event.
	/// </summary>
	public void OnWindowSubstrateTap()
	{
		// Check window CA_FadeTime 
		// If its more then FadeInTime + some little (neutralize bug when you tap to close window and reopen it before it hidden and subsrate still available)
		// we are able to close some window 
		if (WindowsSubScript.FadeTime < 0.5f || LockTap)
			return;

		// Get top window ID
		int topWindowID = GetTopWindowsID();
		// Check top exist
		if (topWindowID == UnknownWindowID)
			return;

		// Taps are ignored for 0.5 s after each backdrop fade starts. LockTap then blocks further
		// taps until some window's OnOutOfFocus clears it, so one tap closes one window.
		LockTap = true;
		HideWindow (topWindowID);
	}

	#endregion

	#region Native Unity Callbacks

	void Update()
	{
		// This loop runs over a copy, so a window's Update may create or close windows. The engine
		// itself calls Update on a window that is active and enabled, so only the others get it here.
		foreach (var wd in Windows.ToList())
		{
			if (!((MonoBehaviour)wd.windowScript).isActiveAndEnabled)
				wd.windowScript.Update();
		}
	}

    #endregion
}

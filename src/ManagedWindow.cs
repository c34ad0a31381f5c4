using System;
using UnityEngine;

public interface IManagedWindow {
	
	void Initialize(GameObject ownerObj, GameObject hudObject, UIManager manager, object modalEvents, int winID, params object[] prms);

	void OnPreShow(params object[] prms);

	void OnShow();
	
	void OnShowComplete();

	bool OnAboutToHide();

	void OnHide();

	void OnHideComplete();

	void OnFocus();

	void OnOutOfFocus();

	void Destroy();
	
	void Update();

	Type GetTransitionType();

	WinTransitionBase GetTransition();
}


/// <summary>
/// Base for windows driven by UIManager. TMEvents is the caller's events type, cast from the same
/// object that is passed to Initialize.
/// </summary>
[RequireComponent (typeof (WinTransitionBase))]
public class ManagedWindow<TMEvents> : MonoBehaviour, IManagedWindow
{
	// Attribute public members
	public event Action OnShowEvent;
	public event Action OnShowCompleteEvent;
    public event Action OnHideEvent;
    public event Action OnHideCompleteEvent;
    public event Action OnFocusEvent;
    public event Action OnOutOfFocusEvent;
   
    // Attribute properties (public)
    protected int Me { get { return thisWindowID;} }
    protected UIManager Manager { get { return uiManager; } }
    protected GameObject OwnerObject { get { return ownerObject; } }
    /// <summary>
    /// True only between OnShowComplete and OnHideComplete. It stays false while the show tween is
    /// still playing.
    /// </summary>
    public bool Visible { get { return visible; } }
    // Attribute virtual	
	public virtual Type GetTransitionType()
	{
		// Override this to pick another transition. The type must derive from WinTransitionBase,
		// or the 'as' cast in Initialize leaves transitionScript null.
		return typeof(TransitionDefault);
	}

	public WinTransitionBase GetTransition()
	{
		return transitionScript;
	}	

	/**
	 * Attribute methods (public)
	 */	
	
	// This methods initialize base stuff, we use it after instantiate window prefab
	public virtual void Initialize(GameObject ownerObj, GameObject hudObject, UIManager manager, object objModalEvents, int winID, params object[] prms)
	{		
		// First set Owner object
		ownerObject = ownerObj;
		// Set this window object as child of mainHUD layer
		ownerObject.transform.SetParent(hudObject.transform);
		// Reset scale due to LayerGroupPropagationFix
		ownerObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// Get reference to WindowTransition object
		transitionScript = ownerObject.AddComponent(GetTransitionType()) as WinTransitionBase;
		// Set this window object ID
		thisWindowID = winID;
		// Set managed value
		uiManager = manager;
		// Set Inheritor subclass WindowModalEvents instance to variable
		CustomModelEvents = (TMEvents)objModalEvents; // this is optional
		// Set WindowModalEvents used protocol 
		DefaultModelEvents = (IWindowModalEventsDefault)objModalEvents;
	}


	/// <summary>
	/// Runs with the prms given to ShowWindow, before the sibling reorder, the transition Init and
	/// activation.
	/// </summary>
	public virtual void OnPreShow (params object[] prms) {}
    /// <summary>
    /// Called when window is going to Show but not Shown yet
    /// </summary> 
	public virtual void OnShow()
	{
		// Check for correct Default Model
		if (DefaultModelEvents != null)
		{
			// Call CallBack
			DefaultModelEvents.OnShow();
		}

        // Check Action EventHandler is empty
        if (OnShowEvent != null)
        {
            OnShowEvent();
        }
	}

    /// <summary>
    /// Called when window shown
    /// </summary>
	public virtual void OnShowComplete()
	{
		// Check for correct Default Model
		if (DefaultModelEvents != null)
		{
			// Call CallBack
			DefaultModelEvents.OnShowComplete();
		}

        // Check Action EventHandler is empty
        if (OnShowCompleteEvent != null)
        {
            // Visible becomes true only once the show tween has been killed, not when OnShow
            // fires.
            OnShowCompleteEvent();
        }

        // Set window status
        visible = true;
	}
		
    /// <summary>
    /// Called when window is going to Hide but not Hidden yet
    /// </summary>
	public virtual bool OnAboutToHide()
	{
		// Returning false makes HideWindow stop before OnHide, so the window stays open.
		return true;
    }

    /// <summary>
    /// Called when window is going to Hide but not Hidden yet
    /// </summary>
    public virtual void OnHide()
    {
        // Check for correct Default Model
        if (DefaultModelEvents != null)
        {
            // Call CallBack
            DefaultModelEvents.OnHide();
        }

        // Check Action EventHandler is empty
        if (OnHideEvent != null)
        {
            OnHideEvent();
        }
    }

    /// <summary>
    /// Called when window become Hidden
    /// </summary>
	public virtual void OnHideComplete()
	{
		// Cleared before the callbacks run, so handlers already see the window as hidden.
		visible = false;

		// Check for correct Default Model
		if (DefaultModelEvents != null)
		{
			// Call CallBack
			DefaultModelEvents.OnHideComplete();
		}

        // Check Action EventHandler is empty
        if (OnHideCompleteEvent != null)
        {
            OnHideCompleteEvent();
        }
    }
	
    /// <summary>
    /// Here we handle window gets focus
    /// </summary>
	public virtual void OnFocus()
	{
		// Check for correct Default Model
		if (DefaultModelEvents != null)
		{
			// Call CallBack
			DefaultModelEvents.OnFocus();
		}

        // Check Action EventHandler is empty
        if (OnFocusEvent != null)
        {
            OnFocusEvent();
        }
    }

    /// <summary>
    /// Here we handle window outs of focus
    /// </summary>
    public virtual void OnOutOfFocus()
    {
		// Check for correct Default Model
		if (DefaultModelEvents != null)
		{
			// Call CallBack
			DefaultModelEvents.OnOutOfFocus();
		}

        // Check Action EventHandler is empty
        if (OnOutOfFocusEvent != null)
        {
            // After the handlers run, the tap lock set by OnWindowSubstrateTap is released, so any
            // loss of focus lets the backdrop take taps again.
            OnOutOfFocusEvent();
        }

		// Release external lock
		Manager.LockTap = false;
    }

    /// <summary>
    /// UIManager calls this after OnHideComplete and after the window is removed from its list,
    /// just before the GameObject is destroyed.
    /// </summary>
    public virtual void Destroy()
    {

    }

    /// <summary>
    /// Runs once every frame for each window in UIManager's list: the engine calls it while the
    /// window is active and enabled, UIManager.Update while it is not.
    /// </summary>
    public virtual void Update()
    {

    }

    /***
     * Attribute fields
     */   
    // Attribute private members
	private int thisWindowID = -1;
	private UIManager uiManager;
	/// <summary>
	/// Stays null when Initialize gets a null events object. The hard cast there throws if the
	/// object does not implement IWindowModalEventsDefault.
	/// </summary>
	private IWindowModalEventsDefault DefaultModelEvents;
	protected TMEvents CustomModelEvents;
	private GameObject ownerObject;
	private bool visible = false;
	private WinTransitionBase transitionScript;     
}

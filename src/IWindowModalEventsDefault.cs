/*
 * Callback contract that ManagedWindow casts its modal events object to, then forwards show, hide
 * and focus stages to; NullWindowEventsInheritor gives empty virtual stubs to override.
 */
using UnityEngine;

public interface IWindowModalEventsDefault
{
    void OnShow();

    void OnShowComplete();

    void OnHide();

    void OnHideComplete();

    void OnFocus();

    void OnOutOfFocus();
}

#region Null Inheritor

public class NullWindowEventsInheritor: IWindowModalEventsDefault
{
	public virtual void OnShow()
    {}

	public virtual void OnShowComplete()
    {}

	public virtual void OnHide()
    {}

	public virtual void OnHideComplete()
    {}

	public virtual void OnFocus()
    {}	

	public virtual void OnOutOfFocus()
    {}	
}

#endregion

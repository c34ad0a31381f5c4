using DG.Tweening;
using UnityEngine;

/// <summary>
/// The tween a managed window shows, hides and changes focus with. This base cuts: each transition
/// ends at once, so UIManager's callbacks on its kill still run. UIManager passes the ShowWindow
/// params of type ParamForInit to Init and those of type ParamForAction to the Show transition.
/// </summary>
public class WinTransitionBase : MonoBehaviour
{
	public enum TransitionType
	{
		Show,
		Hide,
		Focus,
		OutFocus
	}

	public class Param
	{
		public bool boolValue;
		public float floatValue;
	}

	public class ParamForInit : Param
	{
	}

	public class ParamForAction : Param
	{
	}

	public virtual void Init(params object[] prms)
	{
	}

	public virtual Tweener DOTransition(TransitionType trType, params object[] prms)
	{
		return transform.DOScale(transform.localScale, 0f).Play();
	}
}

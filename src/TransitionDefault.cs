/*
 * Scale-based window transition: Init collapses the window to zero scale at the local origin, Show
 * grows it to full size with an overshooting ease, and Hide shrinks it linearly, each over 0.4
 * seconds.
 */
using UnityEngine;
using DG.Tweening;


public class TransitionDefault : TransitionFocus
{
    private bool _needFocus = true;

	public bool needFocus {
		get { return this._needFocus; }
		set { this._needFocus = value; }
	}

	public override void Init(params object[] prms)
    {
		gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
        gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
		base.Init(prms);
        // An optional first init parameter sets needFocus; when it is false, focus-type
        // transitions return null instead of a tween.
        if (prms.Length>0)
        {
			needFocus = ((WinTransitionBase.Param) prms[0]).boolValue; 
        }
    }

    public override Tweener DOTransition(TransitionType trType, params object[] prms)
    {
        switch (trType)
        {
            case TransitionType.Show:
				return gameObject.transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.OutBack).Play();
            case TransitionType.Hide:
				return gameObject.transform.DOScale(new Vector3(0f, 0f, 0f), 0.4f).SetEase(Ease.Linear).Play();
            default:
                return needFocus ? base.DOTransition(trType, prms) : null;
        }
    }
}

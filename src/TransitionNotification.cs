/*
 * Slides a notification window horizontally. Init keeps full scale and sets y from an optional
 * first parameter. Show jumps the window sideways by a 1000-unit offset and eases it back to x =
 * 0. Hide carries it to the opposite side.
 */
using UnityEngine;
using DG.Tweening;

public class TransitionNotification : TransitionFocus
{
    private const float winOffset = 1000f;
    private float proposedOffest = winOffset;

	public override void Init(params object[] prms)
    {
		base.Init(prms);

        // A true second parameter flips the offset: the window then enters from x - 1000 and
        // leaves to +1000 instead of entering from +1000 and leaving to -1000.
        if (prms.Length == 2 && ((WinTransitionBase.Param) prms[1]).boolValue)
            proposedOffest = -winOffset;

        // With no parameters, a one-element array holding floatValue 0 is substituted, so y
        // defaults to 0.
        if (prms.Length == 0)
        {
            System.Array.Resize(ref prms, 1);
            prms[0] = new WinTransitionBase.ParamForInit(){ floatValue = 0f };
        }

        gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, ((WinTransitionBase.Param) prms[0]).floatValue, gameObject.transform.localPosition.z);

        gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    public override Tweener DOTransition(TransitionType trType, params object[] prms)
    {
        switch (trType)
        {
            case TransitionType.Show:
                transform.localPosition = new Vector3(transform.localPosition.x + proposedOffest, transform.localPosition.y, transform.localPosition.z);
                return transform.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutBack).Play();
            case TransitionType.Hide:
                return transform.DOLocalMoveX(-proposedOffest, 0.5f).SetEase(Ease.InBack).Play();
            default:
                return base.DOTransition(trType, prms);
        }
    }
}

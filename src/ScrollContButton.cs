/*
 * A selectable button with an integer id: ONButton and OFFButton show or hide the ButtonOn
 * highlight through its CanvasRenderer alpha, and a click passes the id to the stored callback
 * only while the highlight is hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ScrollContButton : MonoBehaviour
{
    public Image ButtonOn;

    private int _id;
    private Action<int> _clickAction;

    public int Id
    {
        get { return _id; }
        set
        {
            if (value != _id)
                _id = value;
        }

    }

    public Action<int> ClickAction
    {
        get { return _clickAction; }
    }

    private void Start()
    {

    }
    public void ONButton()
    {
        ButtonOn.GetComponent<CanvasRenderer>().SetAlpha(1);
    }

    public void OFFButton()
    {
        ButtonOn.GetComponent<CanvasRenderer>().SetAlpha(0);
    }
    public void ClickCountButton()
    {
        if (_clickAction != null && ButtonOn.GetComponent<CanvasRenderer>().GetAlpha() == 0)
            _clickAction(_id);
    }
}

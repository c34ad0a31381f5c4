using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Sits on a paged ScrollRect whose content holds one page of width Cell per child, centred on its
/// anchor. When a drag ends it reports the page now nearest the middle of the view.
/// </summary>
public class ScrollPage : MonoBehaviour, IEndDragHandler
{
    public float Cell;

    public event Action<int> OnEndDragEvent;

    public void OnEndDrag(PointerEventData eventData)
    {
        Transform content = GetComponent<ScrollRect>().content;
        int pages = content.childCount;
        // Page i has its centre at x - width/2 + Cell*(i + 0.5); the page at the view's middle
        // (0) is the one reported.
        int page = Mathf.RoundToInt((pages * Cell * 0.5f - content.localPosition.x) / Cell - 0.5f);
        page = Mathf.Clamp(page, 0, pages - 1);

        if (OnEndDragEvent != null)
            OnEndDragEvent(page);
    }
}

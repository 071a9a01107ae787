using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Raises onDrag while its object is dragged and onEndDrag when the drag is released, e.g. for a
/// list's pull-to-refresh.
/// </summary>
public class DragBehavior : MonoBehaviour, IDragHandler, IEndDragHandler
{
    public event Action onDrag;
    public event Action onEndDrag;

    public void OnDrag(PointerEventData eventData)
    {
        onDrag?.Invoke();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        onEndDrag?.Invoke();
    }
}

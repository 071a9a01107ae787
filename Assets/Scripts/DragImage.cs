/*
 * Lets a UI image be dragged with the pointer. Pressing records where the pointer grabbed it,
 * dragging moves it by that grab point, and releasing makes it receive raycasts again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class DragImage : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    private Image image;
    private RectTransform rectTransform;
    /// <summary>
    /// Pointer position minus anchored position at press time. For example, a press at (300,200) on
    /// an image anchored at (250,150) stores (50,50), so moving the pointer to (400,200) places it
    /// at (350,150).
    /// </summary>
    private Vector2 offset;

    void Start()
    {
        image = GetComponent<Image>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Turned off for the duration of the drag so the image does not block raycasts to whatever
        // lies beneath it. OnPointerUp turns it back on.
        image.raycastTarget = false;
        offset = eventData.position - rectTransform.anchoredPosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        rectTransform.anchoredPosition = eventData.position - offset;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        image.raycastTarget = true;
    }


}

/*
 * Makes a sensor icon draggable and hands placement decisions to UIBodyManager. While dragging,
 * the icon is lifted out of any mask under the manager's root. On release, the manager either
 * snaps it to a body slot through SetRT or returns it through BackToInitRT.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class UISensorController : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    private Image image;
    private RectTransform rectTransform;
    private Vector3 offset;
    public string address;
    public BodyPos currentBodyPos;
    public RectTransform initRT;

    void Start()
    {
        currentBodyPos = BodyPos.None;
        image = GetComponent<Image>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        image.raycastTarget = false;
        image.maskable = false;
        // Reparenting to the shared root lets the icon move freely across containers. Together
        // with turning off maskable, this keeps it from being clipped.
        rectTransform.SetParent(UIBodyManager.Instance.root);
        // The offset is in world space, taken from the raycast hit, so the icon keeps its grab
        // point while OnDrag moves it.
        offset = eventData.pointerCurrentRaycast.worldPosition - this.transform.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        this.transform.position = eventData.pointerCurrentRaycast.worldPosition - offset;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        image.raycastTarget = true;
        // Snapping or unbinding is decided by the manager, using this RectTransform's final
        // position.
        UIBodyManager.Instance.CalcSensorPosition(rectTransform);
    }

    public void AutoBinding()
    {
        
        image.raycastTarget = true;
        // Restores raycasting in case a drag left it off, then lets the manager choose a default
        // slot.
        UIBodyManager.Instance.AutoBinding(rectTransform);
    }

    public void BackToInitRT()
    {
        // Masking is restored only on return home; an icon bound to a slot stays unmasked.
        image.maskable = true;
        SetRT(initRT, BodyPos.None);
    }
    public void SetRT(RectTransform rt, BodyPos bodyPos)
    {
        rectTransform.position = rt.position;
        // The icon becomes a sibling of the target, not its child. SetParent's default keeps the
        // world position that was just copied.
        rectTransform.SetParent(rt.parent);
        currentBodyPos = bodyPos;
    }
}

/*
 * Every frame, copies the content RectTransform's anchored position onto this object's own, axis
 * by axis, except fixed axes, which keep their current value.
 */
using UnityEngine;

public class HeaderScrollViewController : MonoBehaviour
{
    [SerializeField] private bool fixX;

    [SerializeField] private bool fixY;

    [SerializeField] private RectTransform content;
    private RectTransform _rTrans;

    private void Start()
    {
        _rTrans = transform.GetComponent<RectTransform>();
    }

    private void Update()
    {
        // A fixed axis reads back its own value, so it never moves.
        var x = fixX ? _rTrans.anchoredPosition.x : content.anchoredPosition.x;
        var y = fixY ? _rTrans.anchoredPosition.y : content.anchoredPosition.y;
        _rTrans.anchoredPosition = new Vector2(x, y);
    }
}

// Stand-in for Unity's UI (UnityEngine.UI) and its events (UnityEngine.Events): headless widgets that
// keep their values and fire their events as in Unity; no layout or drawing.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }

    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> call in listeners.ToArray())
            {
                call(arg0, arg1, arg2);
            }
        }
    }
}

namespace UnityEngine
{
    public class Font : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Animator : Behaviour
    {
        public string lastTrigger;

        /// <summary>
        /// In this stub a trigger only records its name in lastTrigger, unlike Unity, which sets
        /// the trigger parameter on the animator controller so a transition can fire.
        /// </summary>
        public void SetTrigger(string name)
        {
            lastTrigger = name;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f);

        public bool raycastTarget { get; set; } = true;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";

        public Font font { get; set; }

        internal override string Shown => text;
    }

    public class Image : Graphic
    {
        public bool maskable { get; set; } = true;

        /// <summary>
        /// In this stub any value is kept as given, unlike Unity, which clamps fillAmount to the
        /// range 0 to 1.
        /// </summary>
        public float fillAmount { get; set; } = 1f;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public bool IsInteractable()
        {
            return interactable && enabled;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>
        /// A user's click: it reaches onClick only on an active, interactable button.
        /// </summary>
        public void Press()
        {
            if (gameObject.activeInHierarchy && IsInteractable())
            {
                onClick.Invoke();
            }
        }

        internal override string Shown => interactable ? null : "(disabled)";
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            on = value;
        }

        internal override string Shown => (on ? "on" : "off") + (interactable ? "" : " (disabled)");
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string value = "";

        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; } = new SubmitEvent();

        public string text
        {
            get { return value; }
            set
            {
                string text = value ?? "";
                if (this.value != text)
                {
                    this.value = text;
                    onValueChanged.Invoke(text);
                }
            }
        }

        public void SetTextWithoutNotify(string text)
        {
            value = text ?? "";
        }

        /// <summary>
        /// A user's typing: the text changes, then editing ends.
        /// </summary>
        public void Type(string text)
        {
            if (gameObject.activeInHierarchy && IsInteractable())
            {
                this.text = text;
                onEndEdit.Invoke(this.text);
            }
        }

        internal override string Shown => "[" + value + "]";
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// In this stub the value is a plain field with no bounds and no onValueChanged event,
        /// unlike Unity's Slider, which clamps the value to its minimum and maximum and fires
        /// onValueChanged.
        /// </summary>
        public float value { get; set; }

        internal override string Shown => value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Both layout groups here are empty and arrange nothing, unlike Unity, which positions and
    /// sizes the children of the group.
    /// </summary>
    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// An empty body in this stub, unlike Unity, which recalculates the layout under layoutRoot
        /// at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public Vector3 worldPosition;
    }

    public class PointerEventData
    {
        public Vector2 position;
        public RaycastResult pointerCurrentRaycast;
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

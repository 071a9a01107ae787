// Stand-in for TextMesh Pro's UI widgets (TMPro): text and a dropdown that keep their values and
// fire their events as in Unity; no text rendering.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
    }

    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = "";

        public TMP_FontAsset font { get; set; }

        internal override string Shown => text;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int current;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        public int value
        {
            get { return current; }
            set
            {
                if (current != value)
                {
                    current = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            current = input;
        }

        public void AddOptions(List<string> texts)
        {
            options.AddRange(texts.Select(t => new OptionData(t)));
        }

        /// <summary>
        /// Opens the list: a "Dropdown List" child holding one toggle an option, as long as it is open.
        /// </summary>
        public void Show()
        {
            if (transform.Find("Dropdown List") != null)
            {
                return;
            }
            var list = new GameObject("Dropdown List");
            list.transform.SetParent(transform);
            for (int i = 0; i < options.Count; i++)
            {
                var item = new GameObject("Item " + i + ": " + options[i].text);
                item.transform.SetParent(list.transform);
                item.AddComponent<Toggle>().SetIsOnWithoutNotify(i == current);
            }
        }

        public void Hide()
        {
            Transform list = transform.Find("Dropdown List");
            if (list != null)
            {
                // Gone at the frame's end, as Unity's list stays up while it fades out.
                Object.Destroy(list.gameObject);
            }
        }

        /// <summary>
        /// A user's pick in the open list: only an interactable item is taken; the list closes.
        /// </summary>
        public void Pick(int index)
        {
            Transform list = transform.Find("Dropdown List");
            Toggle[] items = list != null ? list.GetComponentsInChildren<Toggle>(true) : new Toggle[0];
            if (index >= 0 && index < items.Length && items[index].IsInteractable())
            {
                value = index;
            }
            Hide();
        }

        internal override string Shown => (current >= 0 && current < options.Count ? options[current].text : current.ToString()) + (interactable ? "" : " (disabled)");
    }
}

// Stand-in for Unity's UI layout components: there is no layout to compute headless.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}

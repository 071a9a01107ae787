// Stand-in for the Unity UI Extensions plug-in's UILineRenderer: the pelvic trails of the cycling
// dashboard set its points, which are kept, with no drawing. Written from that caller.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MonoBehaviour
    {
        public Vector2[] Points { get; set; } = new Vector2[0];

        /// <summary>
        /// The point count and the last point; null when there are no points.
        /// </summary>
        internal override string Shown
        {
            get
            {
                if (Points == null || Points.Length == 0)
                {
                    return null;
                }
                return $"{Points.Length} pts, last {Points[Points.Length - 1]}";
            }
        }
    }
}

// Stand-in for the XCharts plug-in: the chart data model that the trial panel and the cycling
// dashboard use (series kept by name, data points with a cap, symbol and line styles, the legend,
// the Y axis and the legend click), with no drawing. Written from those callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XCharts.Runtime
{
    /// <summary>
    /// A chart component: its series in the order they were added, and its one legend and Y axis.
    /// </summary>
    public abstract class BaseChart : MonoBehaviour
    {
        private readonly Dictionary<Type, object> chartComponents = new Dictionary<Type, object>();

        public List<Serie> series { get; } = new List<Serie>();

        /// <summary>
        /// Called on a legend click with the legend, the entry's index and name, and whether the
        /// entry's serie is now shown.
        /// </summary>
        public Action<Legend, int, string, bool> onLegendClick;

        /// <summary>
        /// The first serie of that name; null when absent.
        /// </summary>
        public Serie GetSerie(string serieName)
        {
            return series.FirstOrDefault(s => s.name == serieName);
        }

        public T AddSerie<T>(string serieName) where T : Serie, new()
        {
            var serie = new T { name = serieName };
            series.Add(serie);
            return serie;
        }

        public void RemoveSerie(int index)
        {
            series.RemoveAt(index);
        }

        /// <summary>
        /// The chart's one component of that type (Legend, YAxis), made on first ask.
        /// </summary>
        public T GetChartComponent<T>() where T : class, new()
        {
            if (!chartComponents.TryGetValue(typeof(T), out object component))
            {
                component = new T();
                chartComponents[typeof(T)] = component;
            }
            return (T)component;
        }

        /// <summary>
        /// Appends the point (x, y) to the named serie; null when there is no such serie.
        /// </summary>
        public SerieData AddData(string serieName, double x, double y)
        {
            return GetSerie(serieName)?.Add(new List<double> { x, y });
        }

        /// <summary>
        /// Appends a point with these values to the named serie; null when there is no such serie.
        /// </summary>
        public SerieData AddData(string serieName, List<double> values)
        {
            return GetSerie(serieName)?.Add(new List<double>(values));
        }

        /// <summary>
        /// A click on the legend's entry at index, as a user would make it: the serie of that name
        /// is shown or hidden in turn, and onLegendClick is told the new state.
        /// </summary>
        internal void ClickLegend(int index)
        {
            Legend legend = GetChartComponent<Legend>();
            string legendName = legend.data[index];
            Serie serie = GetSerie(legendName);
            bool show = serie == null || !serie.show;
            if (serie != null)
            {
                serie.show = show;
            }
            onLegendClick?.Invoke(legend, index, legendName, show);
        }

        /// <summary>
        /// Each serie's name, point count and last point, e.g. "Right: 120 pts, last (35.0, 12.5)".
        /// </summary>
        internal override string Shown
        {
            get
            {
                if (series.Count == 0)
                {
                    return null;
                }
                return string.Join("; ", series.Select(s => s.Summary()));
            }
        }
    }

    public class LineChart : BaseChart
    {
    }

    public class PolarChart : BaseChart
    {
    }

    public class Serie
    {
        internal string name;
        private int cache;

        public bool show { get; set; } = true;

        public List<SerieData> data { get; } = new List<SerieData>();

        /// <summary>
        /// When above 0, the most points kept: the oldest go first.
        /// </summary>
        public int maxCache
        {
            get { return cache; }
            set
            {
                cache = value;
                Trim();
            }
        }

        public SerieSymbol symbol { get; } = new SerieSymbol();

        public LineStyle lineStyle { get; } = new LineStyle();

        public AnimationStyle animation { get; } = new AnimationStyle();

        public bool clip { get; set; }

        public string coordSystem { get; set; }

        public void ClearData()
        {
            data.Clear();
        }

        public SerieData GetSerieData(int index)
        {
            return data[index];
        }

        public SerieData AddXYData(double x, double y)
        {
            return Add(new List<double> { x, y });
        }

        internal SerieData Add(List<double> values)
        {
            var point = new SerieData(values);
            data.Add(point);
            Trim();
            return point;
        }

        internal string Summary()
        {
            string text = $"{name}: {data.Count} pts";
            if (data.Count > 0)
            {
                text += $", last ({string.Join(", ", data[data.Count - 1].values.Select(v => v.ToString("F1")))})";
            }
            return show ? text : text + " (hidden)";
        }

        private void Trim()
        {
            if (cache > 0 && data.Count > cache)
            {
                data.RemoveRange(0, data.Count - cache);
            }
        }
    }

    public class Line : Serie
    {
    }

    public class SerieData
    {
        internal readonly List<double> values;
        private readonly Dictionary<Type, object> components = new Dictionary<Type, object>();

        internal SerieData(List<double> values)
        {
            this.values = values;
        }

        public double GetData(int index)
        {
            return values[index];
        }

        /// <summary>
        /// The point's own component of that type (its symbol), made on first ask.
        /// </summary>
        public T EnsureComponent<T>() where T : class, new()
        {
            if (!components.TryGetValue(typeof(T), out object component))
            {
                component = new T();
                components[typeof(T)] = component;
            }
            return (T)component;
        }
    }

    public class SymbolStyle
    {
        public bool show { get; set; }

        public SymbolType type { get; set; }

        public float size { get; set; }
    }

    /// <summary>
    /// A serie's symbols, or one point's (SerieData.EnsureComponent).
    /// </summary>
    public class SerieSymbol : SymbolStyle
    {
        public int startIndex { get; set; }

        public int interval { get; set; }
    }

    public enum SymbolType
    {
        Arrow,
        EmptyArrow,
        EmptyCircle,
        EmptyRect,
        EmptyTriangle
    }

    public class LineStyle
    {
        public enum Type
        {
            Solid,
            Dashed
        }

        public Type type { get; set; }

        public Color color { get; set; }
    }

    public class AnimationStyle
    {
        public bool enable { get; set; } = true;
    }

    public class Legend
    {
        /// <summary>
        /// The entries' names; a serie without an entry has no legend item.
        /// </summary>
        public List<string> data { get; } = new List<string>();

        public List<Color> colors { get; } = new List<Color>();

        public bool show { get; set; } = true;
    }

    public class YAxis
    {
        public double interval { get; set; }

        public double max { get; set; }

        public double min { get; set; }

        public AxisLabel axisLabel { get; } = new AxisLabel();
    }

    public class AxisLabel
    {
        public bool showStartLabel { get; set; } = true;

        public bool showEndLabel { get; set; } = true;
    }
}

/*
 * Turns a series of timestamps and values into a Plotly.NET scatter chart with lines, markers and
 * a dark theme. The constructor stores the caller's lists. The properties expose the title and the
 * axis data, with timestamps given as strings. GetChart builds the figure by passing the scatter
 * through a chain of with* styling functions, each returning a new chart, and then sets the hover
 * template on its trace.
 */
using Plotly.NET;
using Plotly.NET.LayoutObjects;
using Recursos;
using System;
using System.Collections.Generic;
using System.Linq;

using Plotly.NET.TraceObjects;
using Plotly.NET.ConfigObjects;
using Color = Plotly.NET.Color;

namespace IoT_Web.Charts
{
    public class CadenciaPaletitzadorChart
    {
        /// <summary>
        /// Stored as given. Its chartTitle supplies both Titol and the trace name shown in the
        /// legend.
        /// </summary>
        private ChartInfo chartInfo;
        private List<DateTime> xAxis;
        private List<double> yAxis;

        public string Titol {
            get {
                return chartInfo.chartTitle;
            }
        }

        public List<string> XAxis {
            get {
                // Formats each timestamp with DateTime.ToString() under the current culture, so
                // the strings follow the thread's culture. A new list is built on every read.
                return xAxis.Select(x => x.ToString()).ToList();
            }
        }

        public List<double> YAxis {
            get {
                // Returns the stored list itself, so changes made through it show up in any chart
                // built afterwards.
                return yAxis;
            }
        }

        /// <summary>
        /// Keeps references to both lists without copying them. xAxis and yAxis are paired by index
        /// when plotted.
        /// </summary>
        public CadenciaPaletitzadorChart(ChartInfo chartInfo, List<DateTime> xAxis, List<double> yAxis)
        {
            this.chartInfo = chartInfo;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
        }

        public GenericChart GetChart()
        {
            // Used below as the legend group title, separate from the chart title that withTitle
            // sets.
            Plotly.NET.Title title1 = Plotly.NET.Title.init(Recursos.Idioma.Paletitzador, null, null, null, null, null, null, null, null, null, null, null);
            // Only Responsive is set, so the plot resizes with its container.
            var config = Plotly.NET.Config.init(null, null, null, null, null, null, null, Responsive: true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            var chart = Chart2D_Scatter.Chart.Scatter<DateTime, double, string>(
                x: xAxis,
                y: yAxis,
                mode: Plotly.NET.StyleParam.Mode.Lines_Markers, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null
            );
            // The chart title comes from a resource string, not from chartInfo.chartTitle, which
            // names the trace instead.
            chart = Chart.withTitle(Recursos.Idioma.Cadencies, null).Invoke(chart);
            chart = Chart.withSize(1080.0, 600.0).Invoke(chart);
            // Paper and plot area share the dark background, and the font colour is white.
            chart = Chart.withLayout(Plotly.NET.Layout.init<IConvertible>(null, null, null, null, null, null,
                Font: Plotly.NET.Font.init(null, null, Color: Color.fromHex("#ffffff")), null, null,
                PaperBGColor: Plotly.NET.Color.fromHex("#353c48"),
                PlotBGColor: Plotly.NET.Color.fromHex("#353c48"), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null
            )).Invoke(chart);
            chart = Chart.withTraceInfo(Name: chartInfo.chartTitle, null, ShowLegend: true, null, null, LegendGroupTitle: title1).Invoke(chart);
            // The X axis draws its line without grid lines, while the Y axis below keeps both.
            chart = Chart.withXAxisStyle<IConvertible, IConvertible, IConvertible>(null, null, null, null, null, null, null, null, null, null, null, ShowLine: true, null, ShowGrid: false, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null).Invoke(chart);
            chart = Chart.withYAxisStyle<IConvertible, IConvertible, IConvertible>(null, null, null, null, null, null, null, null, null, null, null, ShowLine: true, null, ShowGrid: true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null).Invoke(chart);
            chart = Chart.withConfig(config).Invoke(chart);

            // Hover shows x as a 12-hour time (%I:%M:%S) and y rounded to two decimals, so
            // 14:05:09 and 3.456 display as 02:05:09 and 3.46. The empty extra tag hides Plotly's
            // side box with the trace name.
            string hoverTemplate = "<b>" + Recursos.Idioma.Hora+ ":</b> %{x|%I:%M:%S}<br><b>" + Recursos.Idioma.Cadencia + ":</b> %{y:.2f}<br><extra></extra>";
            // mapTrace applies the style function to the chart's trace, adding the hover template
            // on top of the settings made above.
            return GenericChart.mapTrace(
                Trace2DStyle.Scatter<string, string, string, string, string, string, string, string, string, string, string, string, string, string, Plotly.NET.Trace>(
                    null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, HoverTemplate: hoverTemplate, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null
                ),
                chart
            );
        }

    }
}

/*
 * Builds a Plotly.NET line-and-marker chart of values over time from a ChartInfo and two
 * index-paired lists of timestamps and doubles. The constructor keeps the lists as given, and the
 * properties expose the title, the timestamps as strings and the values. GetChart then applies a
 * title, fixed size, dark theme, axis styles, trace name, responsive config and hover template to
 * one scatter trace.
 */
using Plotly.NET;
using Plotly.NET.LayoutObjects;
using Plotly.NET.TraceObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace IoT_Web.Charts
{
    public class CadenciaLiniaChart
    {
        private ChartInfo chartInfo;
        /// <summary>
        /// Paired with yAxis by index; both lists are kept by reference, so later changes by the
        /// caller show up in the properties and in GetChart.
        /// </summary>
        private List<DateTime> xAxis;
        private List<double> yAxis;

        public string Titol
        {
            get
            {
                return this.chartInfo.chartTitle;
            }
        }

        public List<string> XAxis
        {
            get
            {
                // Each read builds a new list using DateTime.ToString() with the current culture's
                // format.
                return this.xAxis.Select(x => x.ToString()).ToList();
            }
        }

        public List<double> YAxis
        {
            get
            {
                // Returns the stored list itself, not a copy.
                return this.yAxis;
            }
        }

        public CadenciaLiniaChart(ChartInfo chartInfo, List<DateTime> xAxis, List<double> yAxis)
        {
            this.chartInfo = chartInfo;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
        }

        public Plotly.NET.GenericChart GetChart()
        {
            // Used only as the legend group title.
            Title title = Title.init(Recursos.Idioma.Linies, null, null, null, null, null, null, null, null, null, null, null);

            // Responsive lets the chart resize with its container.
            Config chartConfig = Config.init(null, null, null, null, null, null, null, Responsive: true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

            // DateTime x values give Plotly a date axis.
            var chart = Chart2D_Scatter.Chart.Scatter<DateTime, double, string>(this.xAxis, this.yAxis, StyleParam.Mode.Lines_Markers, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            // The chart title is the Cadencies resource text, while chartInfo.chartTitle names the
            // trace.
            chart = Chart.withTitle(Recursos.Idioma.Cadencies, null).Invoke(chart);
            // Width 1080 and height 600 pixels.
            chart = Chart.withSize(1080.0, 600.0).Invoke(chart);
            // White text on the same dark colour for page and plot area.
            chart = Chart.withLayout(Layout.init<IConvertible>(null, null, null, null, null, null,
                    Font: Font.init(Color: Color.fromHex("#ffffff"), Size: null, Family: null), null, null,
                    PaperBGColor: Color.fromHex("#353c48"),
                    PlotBGColor: Color.fromHex("#353c48"), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)).Invoke(chart);
            chart = Chart.withTraceInfo(Name: this.chartInfo.chartTitle, null, ShowLegend: true, null, null, LegendGroupTitle: title).Invoke(chart);
            chart = Chart.withXAxisStyle<IConvertible, IConvertible, IConvertible>(null, null, null, null, null, null, null, null, null, null, null, ShowLine: true, null, ShowGrid: false, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null).Invoke(chart);
            // Only the y axis draws grid lines; both axes draw their line.
            chart = Chart.withYAxisStyle<IConvertible, IConvertible, IConvertible>(null, null, null, null, null, null, null, null, null, null, null, ShowLine: true, null, ShowGrid: true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null).Invoke(chart);
            chart = Chart.withConfig(chartConfig).Invoke(chart);

            // Doubled braces yield %{x|%I:%M:%S}, a 12-hour clock without AM/PM, so 14:05:09 shows
            // 02:05:09; y is rounded to two decimals, 3.456 to 3.46. The empty extra tag hides the
            // trace-name box.
            string hoverTemplate = $"<b>{Recursos.Idioma.Hora}:</b> %{{x|%I:%M:%S}}<br><b>{Recursos.Idioma.Cadencia}:</b> %{{y:.2f}}<br><extra></extra>";

            // mapTrace applies the hover template to the chart's traces after all other styling.
            return GenericChart.mapTrace(
                Trace2DStyle.Scatter<string, string, string, string, string, string, string, string, string, string, string, string, string, string, Trace>(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, HoverTemplate: hoverTemplate, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null),
                chart);
        }
    }
}

/*
 * Carries the titles for one chart and is copied on each assignment.
 */
using Plotly.NET.LayoutObjects;

namespace IoT_Web.Charts
{
    public struct ChartInfo
    {
        public string chartTitle { get; set; }
        public string legendTitle { get; set; }
    }
}

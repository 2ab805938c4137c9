/*
 * Plain data holders for the PDF reports: time intervals, line-chart series, and the rows of the
 * product, warning, alarm and SKU lists. Each row has a count and a colour, and every row type
 * except the SKU one also has a percentage.
 */
using System;
using System.Collections.Generic;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        public class DateTimePair
        {
            public DateTime FromDateTime { get; set; }
            public DateTime ToDateTime { get; set; }
        }

        /// <summary>
        /// One point of a line chart. Via fills it from a cadence reading or a state, casting the
        /// cadence value to int.
        /// </summary>
        public class DadesLinechart
        {
            public DateTime Inici { get; set; }
            public DateTime Final { get; set; }
            public TimeSpan Duracio { get; set; }
            public int Valor { get; set; }
        }

        /// <summary>
        /// A titled series. Via draws each one with AddLinechart on its own chart.
        /// </summary>
        public class Linechart
        {
            public string TitolGrafica { get; set; }
            public List<DadesLinechart> LlistaLinechart { get; set; }
        }

        /// <summary>
        /// The index-row types share the same shape and differ only in the key: a product name, a
        /// warning id or an alarm id.
        /// </summary>
        public class LlistaProductesIndex
        {
            public string NomProducte { get; set; }
            public int Quantitat { get; set; }
            public double Percentatge { get; set; }
            public string Color { get; set; }
        }

        public class LlistaWarningsIndex
        {
            public int WarningId { get; set; }
            public int Quantitat { get; set; }
            public double Percentatge { get; set; }
            public string Color { get; set; }
        }

        public class LlistaAlarmesIndex
        {
            public int AlarmaId { get; set; }
            public int Quantitat { get; set; }
            public double Percentatge { get; set; }
            public string Color { get; set; }
        }

        public class LlistaSKUIndex
        {
            public string NomProducte { get; set; }
            public int Quantitat { get; set; }
            public string Color { get; set; }
        }
    }
}

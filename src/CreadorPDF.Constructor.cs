/*
 * Builds PDF report content for a client from machine states, alarms, per-state and per-alarm
 * statistics, a duration text and general data held on the instance. The full constructor takes
 * all of these. The short one takes only grouped state statistics and supplies general data with
 * an empty product dictionary. Helpers add a blank line or a bold link to another page.
 */
using IoT_Web.Maquines;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using static IoT_Web.Maquines.Maquina;
using Bitmap = System.Drawing.Bitmap;
using iTextSharp.text;
using System.Web.UI;

namespace IoT_Web
{
    public partial class CreadorPDF
    {
        public CreadorPDF(List<EstatMaquina> _LlistaEstats, List<Alarma> _LlistaAlarmes, List<EstadistiquesEstat> _LlistaGrupEstats, List<EstadistiquesAlarma> _LlistaAlarmesFreq, String _Client, string _DurationString, DadesGenerals _DadesGenerals)
        {
            this.LlistaEstats = _LlistaEstats;
            this.LlistaAlarmes = _LlistaAlarmes;
            this.LlistaGrupEstats = _LlistaGrupEstats;
            this.LlistaAlarmesFreq = _LlistaAlarmesFreq;
            this.Client = _Client;
            this.DurationString = _DurationString;
            this.DadesGenerals = _DadesGenerals;
        }
        /// <summary>
        /// Leaves the state, alarm and alarm-frequency lists unassigned.
        /// </summary>
        public CreadorPDF(List<EstadistiquesEstat> _LlistaGrupEstats, String _Client, string _DurationString)
        {
            this.LlistaGrupEstats = _LlistaGrupEstats;
            this.Client = _Client;
            this.DurationString = _DurationString;
            // Reading ProductesFabricats then finds no entries instead of null.
            this.DadesGenerals = new DadesGenerals { ProductesFabricats = new Dictionary<string, InformacioProducte>() };
        }
        public void AfegirSaltLinia(Document doc)
        {
            doc.Add(new Paragraph("\n"));
        }


        public void AfegirReferenciaPagina(Document doc, String Pagina, int numPagina, iTextSharp.text.pdf.PdfWriter writer)
        {

            // The bold Arial 10 chunk becomes a link to page numPagina of the document that writer
            // is producing.
            iTextSharp.text.Chunk chunk = new iTextSharp.text.Chunk(Pagina, iTextSharp.text.FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD))
                .SetAction(iTextSharp.text.pdf.PdfAction.GotoLocalPage(numPagina, new iTextSharp.text.pdf.PdfDestination(iTextSharp.text.pdf.PdfDestination.XYZ), writer));
            iTextSharp.text.Paragraph paragraph = new iTextSharp.text.Paragraph(chunk);
            // A 370-point first-line indent pushes a one-line link toward the right side.
            paragraph.FirstLineIndent = 370;
            paragraph.IndentationLeft = 30f;
            paragraph.IndentationRight = 50f;
            doc.Add(paragraph);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using IoT_Web;
using IoT_Web.Maquines;

public class Tancadora : IoT_Web.Maquines.Maquina
{

    /// <summary>
    /// Funció que obté tota la informació necessaria d'una màquina, genera els JSON corresponents i obté les estadístiques
    /// que necessitarem a una web.
    /// </summary>
    /// <param name="torn">Torn de treball del qual volem treure l'informació</param>
    public void ObtenirInfoMaquina(int torn)
    {
        // Runs before the query, because the row reader looks names and colours up in InfosEstats,
        // InfosDescripcions, InfosAlarmes and InfosProductes.
        this.ObtenirInformacioGenericaNew("Tancadores");

        // Relleno manualmente y limpiamente la lista de estados
        this.ObtenirLlistaEstatsBD(this.CrearQuery(torn));

        // With no rows, nothing below runs and the JSON properties keep whatever they held before.
        // The steps below call First, Last and Max on Estats, and those throw on an empty list.
        if (this.Estats.Count > 0)
        {
            // Corregimos los estados cortados al principio y final si estos no tienen la hora de inicio o fin de máquina
            CorregirEstatsTallats();

            // Obtenemos los colores de los productos que utiliza la máquina
            this.ObtenirColorProductes();

            // Relenamos manualmente las alarmas
            this.ObtenirAlarmes();

            // Relleno manualmente las cadencias
            this.ObtenirLlistaCadencia();

            // se extrae un resumen de estados
            this.ObtenirEstatsFrequents();

            // Se extrae un resumen de las alarmas
            this.ObtenirAlarmesFrequents();

            // Calculamos los datos generales para la generación de pdfs
            this.CalcularDadesGenerals(Estats.ConvertAll(x => (IoT_Web.Maquines.Maquina.EstatMaquina)x), EstatsFrequents.ConvertAll(x => (IoT_Web.Maquines.Maquina.EstadistiquesEstat)x), Estats.Last().CaixesTotals, Cadencies.ConvertAll(x => (Cadencia)x));

            // Runs last among the calculations, because both OEE inputs read the clipped states,
            // the adjusted box totals and the merged alarm count.
            this.ObtenirOEE();

            // Pasamos los datos a json para guardarlos como atributo de la clase
            this.EstatsJson = Newtonsoft.Json.JsonConvert.SerializeObject(this.Estats);
            this.AlarmesJson = Newtonsoft.Json.JsonConvert.SerializeObject(this.Alarmes);
            this.CadenciesJson = Newtonsoft.Json.JsonConvert.SerializeObject(this.Cadencies);
        }
    }

    /// <summary>
    /// Obtiene los valores de OEEGeneral y OEEIntern
    /// </summary>
    public void ObtenirOEE()
    {
        // Both results come from separate CalculOEE instances held in the same field. Each
        // Resultats value is copied out before the field is replaced.
        this._calculOEE = new IoT_Web.OEE.CalculOEE(ObtenirDadesOEE());
        this._calculOEE.CalcularOEE();
        this.OeeGeneral = this._calculOEE.Resultats;

        this._calculOEE = new IoT_Web.OEE.CalculOEE(ObtenirDadesOEEIntern());
        this._calculOEE.CalcularOEEIntern();
        this.OeeIntern = this._calculOEE.Resultats;
    }

    /// <summary>
    /// Función que obtiene los datos para calcular la eficiencia de una máquina (OEE)
    /// </summary>
    /// <returns></returns>
    public IoT_Web.OEE.DadesCalculOEE ObtenirDadesOEE()
    {
        IoT_Web.OEE.DadesCalculOEE resultats = new IoT_Web.OEE.DadesCalculOEE();

        resultats.DuracioTotal = (Final - Inici).TotalSeconds;
        // TempsDisponible is summed in seconds, while TempsExecute on the next line is summed in
        // minutes.
        resultats.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds); // TOTAL TIME QUE "ENGANXA", LA MÀQUINA HAURIA D'ESTAR FUNCIONANT
        resultats.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        resultats.NAlarmes = Alarmes.Count();
        // This is the maximum of the rebased counter, so it counts boxes since the first row
        // rather than the raw machine reading.
        resultats.ProductesTotals = Estats.Max(e => e.CaixesTotals);
        resultats.ProductesRebutjats = 0;
        resultats.CapaitatProductiva = this.CapacitatProductiva;

        return resultats;
    }

    /// <summary>
    /// Función que obtiene los datos para calcular la eficiencia de una máquina (OEE) intern
    /// </summary>
    /// <returns></returns>
    public IoT_Web.OEE.DadesCalculOEE ObtenirDadesOEEIntern()
    {
        IoT_Web.OEE.DadesCalculOEE resultats = new IoT_Web.OEE.DadesCalculOEE();

        resultats.DuracioTotal = (Final - Inici).TotalSeconds;
        // The available time here is the whole window minus the time spent in state 6. For
        // example, an 8 h window with 30 min in state 6 gives 27000 s.
        resultats.TempsDisponible = resultats.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds); // TOTAL TIME QUE "ENGANXA", LA MÀQUINA HAURIA D'ESTAR FUNCIONANT
        resultats.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        resultats.NAlarmes = Alarmes.Count();
        resultats.ProductesTotals = Estats.Max(e => e.CaixesTotals);
        resultats.ProductesRebutjats = 0;
        resultats.CapaitatProductiva = this.CapacitatProductiva;

        return resultats;
    }

    /// <summary>
    /// Funció que genera un PDF amb els resultats obtinguts d'una màquina en transmetinho el resultat en un document pdf en un array
    /// de bytes
    /// </summary>
    /// <returns>Retorna un array de bytes amb el document en pdf amb els resultats</returns>
    public byte[] GenerarPDFAPI()
    {
        //obtenim la informació de la fàbrica al qual pertany l'usuari que ha fet la petició d'obtenir el pdf
        IoT_Web.Controllers.Settings.SettingsController settings = new IoT_Web.Controllers.Settings.SettingsController();

        // Creació d'un document pdf en memòria
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        iTextSharp.text.Document doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
        iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, memoryStream);

        // Temps que ha estat la màquina operativa en la finestra de temps donada
        TimeSpan tempsOperatiu = this.Final - this.Inici;
        // This renders the window length as days and remaining hours, minutes and seconds. For
        // example, 26 h 5 min 7 s becomes "1d 2h 5m 7s".
        string tempsDureParada = tempsOperatiu.Days.ToString() + "d " + tempsOperatiu.Hours.ToString() + "h " + tempsOperatiu.Minutes.ToString() + "m " + tempsOperatiu.Seconds.ToString() + "s";

        // Creem el creador de pdfs amb els resultats obtinguts amb els càlculs i esdeveniments de la màquina sel·leccionada
        CreadorPDF = new IoT_Web.CreadorPDF(Estats.ConvertAll(x => (IoT_Web.Maquines.Maquina.EstatMaquina)x), Alarmes.ConvertAll(x => (IoT_Web.Maquines.Maquina.Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), tempsDureParada, DadesGeneriques);

        List<IoT_Web.CreadorPDF.Linechart> listalinechart = new List<IoT_Web.CreadorPDF.Linechart>();
        // Cadence values are truncated to int for the chart. For example, 12.8 is drawn as 12.
        listalinechart.Add(new IoT_Web.CreadorPDF.Linechart() { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = this.Cadencies.Select(e => new IoT_Web.CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });
        listalinechart.Add(new IoT_Web.CreadorPDF.Linechart() { TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = this.Estats.Select(e => new IoT_Web.CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals }).ToList() });

        // Obrim el document
        doc.Open();
        doc.AddAuthor("Drabetec");

        iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;

        // Creem la pàgina de portada amb les dades obtingudes
        this.CreadorPDF.CrearPortadaPDF(doc, cb, this.NomTraduit, Inici.ToString(), Final.ToString(), tempsDureParada, settings.ObtenirFabrica());

        // Creem l'index amb el contingut del pdf
        CrearIndex(doc, cb, writer);

        // Creem des del document el pdf amb les dades que hem calculat anteriorment
        this.CreadorPDF.AddLogoText(doc, Inici, Final, tempsDureParada, cb, writer);

        double durada = tempsOperatiu.TotalMilliseconds;
        // hPos is passed by reference through every section, and each call continues from where
        // the previous one left it. If sections are reordered or added, CrearIndex must be updated
        // to match.
        float hPos = 700;

        // Definim el color i tipografia del encabezat de la pàgina
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

        // Creem el encabezat de la pàgina amb el nom de la pàgina corresponent
        cb.BeginText();
        // Alignment 1 centres the title at x 290, about the middle of an A4 page, which is 595
        // points wide.
        cb.ShowTextAligned(1, this.NomTraduit, 290, 730, 0);
        cb.EndText();

        List<IoT_Web.CreadorPDF.DateTimePair> linies = IoT_Web.CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        CreadorPDF.AddDadesTable(doc, Inici, Final, ref hPos, cb, tempsDureParada,
        Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().CaixesTotals, Estats.Count(e => e.EstatId == 5),
        Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

        //// Afegim el diagrama de barras amb els estats de la màquina
        CreadorPDF.AddBarchart(this.Estats.Select(e => new IoT_Web.Maquines.Maquina.EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(),
                                doc, Inici, Final, tempsDureParada, durada, ref hPos, linies, cb, Recursos.Idioma.Producte, writer);

        foreach (var item in listalinechart)
	    {
            // Creem l'apartat del gràfic de línea de cada variable i busquem l'horari de la màquina corresponent
            CreadorPDF.AddLinechart(doc, item.LlistaLinechart, Inici, Final, tempsDureParada, true, false, false, durada, ref hPos, linies, cb, item.TitolGrafica, writer);
	    }

        // Creem l'apartat del diagrama de barres amb els estats de la màquina
        CreadorPDF.AddBarchart(doc, Inici, Final, tempsDureParada, durada, ref hPos, linies, cb, Recursos.Idioma.MaquinaEstats, writer);

        //// Creem la pàgina del diagrama de pastís amb els estats de la màquina
        CreadorPDF.AddPiechart(this.EstatsFrequents.Select(e => new IoT_Web.Maquines.Maquina.EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge}).ToList(), doc, Inici, Final, tempsDureParada, ref hPos, cb, Recursos.Idioma.PercentatgeEstats, writer);
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, tempsDureParada, ref hPos, cb, writer);

        //// Afegim el diagrama de barres temporal amb les alarmes de la màquina i busquem l'horari corresponent
        CreadorPDF.AddAlarmeschart(doc, Inici, Final, durada, ref hPos, linies, cb, tempsDureParada, Recursos.Idioma.GraficaAlarmes, writer);

        //// Creem l'apartat del diagrama de pastís de la freqüència de les alarmes
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new IoT_Web.Maquines.Maquina.EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, Inici, Final, tempsDureParada, ref hPos, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

        //// Afegim la llista de les alarmes de la màquina
        CreadorPDF.AddAlarmesTablePnP(doc, Inici, Final, ref hPos, cb, tempsDureParada, Recursos.Idioma.LlistatAlarmes, writer);

        // The document must be closed before ToArray so that the writer has flushed the whole PDF.
        // MemoryStream.ToArray still works after the stream is closed.
        doc.Close();

        byte[] resultado = memoryStream.ToArray();

        return resultado;
    }

    /// <summary>
    /// Assignem els colors que han d'utilitzar els estats de la màquina segons el seu producte
    /// </summary>
    private void ObtenirColorProductes()
    {
        this.AssignarColorProducte(Estats.GroupBy(estat => estat.ProducteId).Select(g => g.Key).ToList());
        foreach (var estat in Estats)
        {
            // This relies on InfosProductes holding an entry for every ProducteId collected above,
            // including "-".
            estat.ColorProducte = this.InfosProductes[estat.ProducteId].Color;
        }
    }

    /// <summary>
    /// Funció que crea la  query per l'obtenció del temps d'operació de la màquina
    /// </summary>
    /// <param name="torn">Variable usada pel torn de treball pel cual es extraure la informació</param>
    /// <returns>Retornarà una query en format string amb els estats</returns>
    private string CrearQuery(int torn)
    {
        if (torn == 0)
        {
            // The WHERE clause also keeps rows that only partly overlap [Inici, Final], so the
            // first and last rows can extend outside the window. CorregirEstatsTallats clips them
            // afterwards. Dates are written as "yyyy-MM-dd HH:mm:ss", which is the layout that
            // CONVERT style 120 parses, with a 24-hour clock.
            return "SELECT * FROM " + NomTaula(this.Nom) + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) ORDER BY Inici";
        }
        else
        {
            TimeSpan MinTorn;
            TimeSpan MaxTorn;

            MinTorn = sessio.IntervalTorn(torn, out MaxTorn);

            // A shift that ends later in the day than it starts (MinTorn <= MaxTorn) keeps rows
            // whose start time is between both bounds, so the bounds are joined with AND. A shift
            // that wraps past midnight is joined with OR instead. For example, MinTorn 22:00:00
            // and MaxTorn 06:00:00 keep rows starting at or after 22:00 or at or before 06:00.
            // Only the time of day of Inici is tested, so a row that starts just before the shift
            // and runs into it is dropped.
            return "WITH CTE AS (SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, CaixesTotals, CaixaId, cast(Inici as time)[temps] " +
                "FROM " + NomTaula(this.Nom) + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) " +
                "AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))) " +
                "SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, CaixesTotals, CaixaId, cast(Inici as time)[temps] FROM CTE " +
                "WHERE [temps] >= '" + MinTorn.ToString() + "' " + (MinTorn <= MaxTorn ? "AND" : "OR") + " [temps] <= '" + MaxTorn.ToString() + "' ORDER BY Inici";
        }
    }

    /// <summary>
    /// Retorna el nom de la taula delimitat com a identificador de SQL Server
    /// </summary>
    /// <param name="nom">Nom de la taula de la màquina</param>
    /// <returns>El nom entre claudàtors</returns>
    private static string NomTaula(string nom)
    {
        // Each closing bracket is doubled so the name stays one bracketed SQL Server identifier.
        // For example, a]b becomes [a]]b]. A null name is treated as an empty one.
        return "[" + (nom ?? string.Empty).Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Funció que obté la llista dels estats de la màquina
    /// </summary>
    /// <param name="query">És la query per l'obtenció d'estats de la màquina</param>
    private void ObtenirLlistaEstatsBD(string query)
    {
        bool SumCaixesTotals = false;
        int caixesTotals = 0;
        // Ens connectem a la base de dades i ejecutem la query demanada
        using (System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(this.ConexioStr))
        {
            using (System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand(query, sqlConnection))
            {
                sqlConnection.Open();
                System.Data.SqlClient.SqlDataReader dataReader = sqlCommand.ExecuteReader();

                while (dataReader.Read()) // Llegim la informació obtinguda
                {
                    // Unboxing needs the exact column types: tinyint for EstatId, smallint for
                    // InfoId and AlarmaId, int for CaixesTotals, time for Duracio. Any other SQL
                    // type throws InvalidCastException.
                    EstatTancadora estat = new EstatTancadora
                    {
                        Inici = (DateTime)dataReader["Inici"],
                        Duracio = (TimeSpan)dataReader["Duracio"],
                        Final = (DateTime)dataReader["Final"],
                        EstatId = (byte)dataReader["EstatId"],
                        InfoId = (Int16)dataReader["InfoId"],
                        CaixesTotals = (int)dataReader["CaixesTotals"],
                        AlarmaId = (Int16)dataReader["AlarmaId"],
                        Visible = true
                    };
                    // The video link opens 30 seconds before the state starts. The timestamp is
                    // formatted with semicolons between the fields.
                    estat.EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

                    if (InfosEstats.ContainsKey(estat.EstatId))
                    {
                        estat.Estat = InfosEstats[estat.EstatId].Nom;
                        estat.Color = InfosEstats[estat.EstatId].Color;
                    }
                    if (InfosDescripcions.ContainsKey(estat.InfoId))
                    {
                        estat.Info = InfosDescripcions[estat.InfoId].Descripcio;
                    }
                    if (InfosAlarmes.ContainsKey(estat.AlarmaId))
                    {
                        estat.Alarma = InfosAlarmes[estat.AlarmaId].Nom;
                    }

                    // "-" is the product id when CaixaId is NULL or of a type other than int,
                    // smallint or string. Ids that InfosProductes does not know are shown with
                    // their raw id and orange. ObtenirColorProductes later overwrites these
                    // colours.
                    estat.ProducteId = "-";
                    if (dataReader["CaixaId"] != DBNull.Value)
                    {
                        string CaixaId = "-";

                        if (dataReader["CaixaId"] is int)
                        {
                            CaixaId = ((int)dataReader["CaixaId"]).ToString();
                        }
                        else if (dataReader["CaixaId"] is Int16)
                        {
                            CaixaId = ((Int16)dataReader["CaixaId"]).ToString();
                        }
                        else if (dataReader["CaixaId"] is string)
                        {
                            CaixaId = (string)dataReader["CaixaId"];
                        }

                        estat.ProducteId = CaixaId;

                        if (InfosProductes.ContainsKey(estat.ProducteId))
                        {
                            estat.Producte = InfosProductes[estat.ProducteId].Nom;
                            estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
                        }
                        else
                        {
                            estat.Producte = estat.ProducteId;
                            estat.ColorProducte = "orange";
                        }
                    }

                    // Corregim el valor amb que han d'anar les caixes totals
                    if (this.Estats.Count() > 0)
                    {
                        // Si no estem donant la volta a valor considerem que hem seguit comptant caixes
                        if (!estat.EstatId.Equals(0))
                        {
                            // Rows with EstatId 0 do not advance the counter; they repeat the
                            // previous total and add 0 fabricated boxes. Otherwise
                            // ProductesFabricatsEstat is the increase over the previous row's
                            // adjusted total. For example, previous 120 and adjusted 135 give 15.
                            estat.CaixesTotals = this.CalcularProductesTotals(this.Estats.Last().CaixesTotals, estat.CaixesTotals, ref SumCaixesTotals, ref caixesTotals);
                            // Guardem el augment de caixes totals
                            estat.ProductesFabricatsEstat = estat.CaixesTotals - this.Estats.Last().CaixesTotals;
                        }
                        else
                        {
                            estat.ProductesFabricatsEstat = 0;
                            estat.CaixesTotals = this.Estats.Last().CaixesTotals;
                        }
                    }
                    else
                    {
                        // The first row read becomes the zero baseline, so every later
                        // CaixesTotals counts boxes since the start of the window. Its raw reading
                        // is kept in caixesTotals, and the flag is set only when that reading is
                        // positive. Both are handed by reference to every CalcularProductesTotals
                        // call.
                        if (estat.CaixesTotals > 0)
                        {
                            SumCaixesTotals = true;
                            caixesTotals = estat.CaixesTotals;
                        }

                        estat.ProductesFabricatsEstat = 0;
                        estat.CaixesTotals = 0;
                    }

                    this.Estats.Add(estat);
                }
            }
        }
    }

    /// <summary>
    /// Funció que retalla el primer i l'últim estat perquè no surtin de la finestra de temps demanada
    /// </summary>
    private void CorregirEstatsTallats()
    {
        // Only the first and last rows can cross the window, because the rows are ordered by
        // Inici. Duracio is recomputed from the clipped bounds. For example, 07:50–08:20 with the
        // window starting at 08:00 becomes 08:00–08:20, which is 20 minutes.
        if (this.Estats.First().Inici < Inici)
        {
            this.Estats.First().Inici = Inici;
            this.Estats.First().Duracio = this.Estats.First().Final - this.Estats.First().Inici;
        }

        if (this.Estats.Last().Final > Final)
        {
            this.Estats.Last().Final = Final;
            this.Estats.Last().Duracio = this.Estats.Last().Final - this.Estats.Last().Inici;
        }
    }

    /// <summary>
    /// Funció que obté els estats frequents i el seu percentatge d'aparició
    /// </summary>
    private void ObtenirEstatsFrequents()
    {
        // Duració total entre l'inici del primer estat i el final de l'últim
        TimeSpan Duracio = this.Estats.Max(e => e.Final) - this.Estats.Min(e => e.Inici);

        // Agrupem per estat per anar comptant quant de temps han estat en cada estat
        var estatsAgrupats = this.Estats.GroupBy(e => e.EstatId);
        // Percentages are relative to the span from the earliest start to the latest end, not to
        // the requested window. If that span is zero, the double division gives NaN.
        foreach (var group in estatsAgrupats)
        {
            Maquina.EstadistiquesEstat estat = new Maquina.EstadistiquesEstat() { Duracio = TimeSpan.FromSeconds(group.Sum(e => e.Duracio.TotalSeconds)), EstatId = group.Key };

            if (InfosEstats.ContainsKey(estat.EstatId))
            {
                estat.Estat = InfosEstats[estat.EstatId].Nom;
                estat.Color = InfosEstats[estat.EstatId].Color;
            }
            else
            {
                estat.Estat = "";
            }

            // Comprovem quin percentatge de temps hem passat en aquest estat
            estat.Percentatge = (estat.Duracio.TotalMilliseconds / Duracio.TotalMilliseconds) * 100;
            estat.Percentatge = Math.Round(estat.Percentatge, 2);

            this.EstatsFrequents.Add(estat);
        }

        // Only the six longest states are kept, and unlike alarms they get no remainder entry. The
        // kept percentages can therefore add up to less than 100.
        this.EstatsFrequents = this.EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
    }

    /// <summary>
    /// Funció que extreu les alarmes de la màquina a partir dels estats, ajuntant les alarmes iguals consecutives
    /// </summary>
    private void ObtenirAlarmes()
    {
        // Obtenim les alarmes que han provocat que passi a l'estat
        var alarmes = this.Estats.Where(e => e.AlarmaId != 0);

        int AlarmaId = 0;
        foreach (var a in alarmes)
        {
            AlarmaTancadora breakungAlarma = new AlarmaTancadora
            {
                AlarmaId = a.AlarmaId,
                Descripcio = a.Alarma,
                Inici = a.Inici,
                Duracio = a.Duracio,
                Final = a.Final,
                EnllacVideo = EnllacAxxonBase + a.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss"),
                ProducteId = a.ProducteId,
                Producte = a.Producte,
                Visible = true
            };

            // Consecutive rows with the same alarm merge into one entry only when the previous
            // entry ends exactly where this one starts. AlarmaId starts at 0 and the rows here all
            // have a non-zero AlarmaId, so the first row always takes the else branch.
            // Alarmes.Last() is therefore reached only after at least one entry has been added.
            if(breakungAlarma.AlarmaId == AlarmaId && Alarmes.Last().Final == breakungAlarma.Inici)
            {
                Alarmes.Last().Final = breakungAlarma.Final;
                Alarmes.Last().Duracio = Alarmes.Last().Duracio + breakungAlarma .Duracio;
            }
            else
            {
                AlarmaId = breakungAlarma.AlarmaId;
                if (InfosAlarmes.ContainsKey(breakungAlarma.AlarmaId))
                {
                    breakungAlarma.Descripcio = InfosAlarmes[breakungAlarma.AlarmaId].Nom; 
                }
                if (InfosAlarmes.ContainsKey(breakungAlarma.AlarmaId)) 
                { 
                    breakungAlarma.Component = InfosAlarmes[breakungAlarma.AlarmaId].Component; 
                }

                this.Alarmes.Add(breakungAlarma);
            }
           
        }
    }

    /// <summary>
    /// Funció que obté les alarmes que més s'han repetit en el temps d'execució de la màquina i les guarda en un array per ser emprada per a guardar-les en un fitxer pdf més enllà
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        // Agrupem per alarma per anar comptant quantes vegades s'ha repetit cada una
        var estatsAgrupats = this.Alarmes.GroupBy(a => a.AlarmaId);
        foreach (var group in estatsAgrupats)
        {
            var EstatsAlarmesGrup = group.ToList();
            EstadistiquesAlarma alarma = new EstadistiquesAlarma() { AlarmaId = group.Key };

            if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
            {
                alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                alarma.Estat = InfosAlarmes[alarma.AlarmaId].Component;
            }
            alarma.Quantitat = EstatsAlarmesGrup.Count;

            // Occurrences are counted after merging, so a run of back-to-back rows counts once.
            // For example, 3 of 8 merged alarms gives 37.5.
            alarma.Percentatge = Math.Round((alarma.Quantitat / (double)this.Alarmes.Count()) * 100, 2);

            this.AlarmesFrequents.Add(alarma);
        }

        if (this.AlarmesFrequents.Count() > 0)
        {
            this.AlarmesFrequents = this.AlarmesFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();

            for (int i = 0; i < this.AlarmesFrequents.Count(); i++)
            {
                // Needs at least six colours in LlistaColorsAlarmes, one for each kept alarm, in
                // rank order.
                this.AlarmesFrequents[i].Color = IoT_Web.Constants.LlistaColorsAlarmes[i];
            }

            // Busquem si hi han més de 6 alarmes diferents
            if (estatsAgrupats.Count() > 6)
            {
                EstadistiquesAlarma alarma = new EstadistiquesAlarma
                {
                    AlarmaId = 0,
                    Descripcio = "*" + Recursos.Idioma.Altres,
                    Estat = "Altres",
                    Color = "red",
                    Quantitat = this.Alarmes.Count() - this.AlarmesFrequents.Sum(e => e.Quantitat),
                    Percentatge = Math.Round(100 - this.AlarmesFrequents.Sum(e => e.Percentatge), 2)
                };
                this.AlarmesFrequents.Add(alarma);
            }
        }
    }

    /// <summary>
    /// Funció que genera un PDF amb els resultats obtinguts en l'execució de la màquina i guarda el document en fitxer
    /// </summary>
    public void GenerarPDF()
    {
        //obtenim la informació de la fàbrica al qual pertany l'usuari que ha fet la petició d'obtenir el pdf
        IoT_Web.Controllers.Settings.SettingsController settings = new IoT_Web.Controllers.Settings.SettingsController();

        // Creació d'un document pdf en memòria
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        iTextSharp.text.Document doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
        iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, memoryStream);

        // Temps que ha estat la màquina operativa en la finestra de temps donada
        TimeSpan tempsOperatiu = this.Final - this.Inici;
        string tempsDureParada = tempsOperatiu.Days.ToString() + "d " + tempsOperatiu.Hours.ToString() + "h " + tempsOperatiu.Minutes.ToString() + "m " + tempsOperatiu.Seconds.ToString() + "s";

        // Creem el creador de pdfs amb els resultats obtinguts amb els càlculs i esdeveniments de la màquina sel·leccionada
        CreadorPDF = new IoT_Web.CreadorPDF(Estats.ConvertAll(x => (IoT_Web.Maquines.Maquina.EstatMaquina)x), Alarmes.ConvertAll(x => (IoT_Web.Maquines.Maquina.Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), tempsDureParada, DadesGeneriques);

        List<IoT_Web.CreadorPDF.Linechart> listalinechart = new List<IoT_Web.CreadorPDF.Linechart>();
        listalinechart.Add(new IoT_Web.CreadorPDF.Linechart() { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = this.Cadencies.Select(e => new IoT_Web.CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });
        listalinechart.Add(new IoT_Web.CreadorPDF.Linechart() { TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = this.Estats.Select(e => new IoT_Web.CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals }).ToList() });

        // Obrim el document
        doc.Open();
        doc.AddAuthor("Drabetec");

        iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;

        // Creem la pàgina de portada amb les dades obtingudes
        this.CreadorPDF.CrearPortadaPDF(doc, cb, this.NomTraduit, Inici.ToString(), Final.ToString(), tempsDureParada, settings.ObtenirFabrica());

        // Creem l'index amb el contingut del pdf
        CrearIndex(doc, cb, writer);

        // Creem des del document el pdf amb les dades que hem calculat anteriorment
        this.CreadorPDF.AddLogoText(doc, Inici, Final, tempsDureParada, cb, writer);

        double durada = tempsOperatiu.TotalMilliseconds;
        float hPos = 700;

        // Definim el color i tipografia del encabezat de la pàgina
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

        // Creem el encabezat de la pàgina amb el nom de la pàgina corresponent
        cb.BeginText();
        cb.ShowTextAligned(1, this.NomTraduit, 290, 730, 0);
        cb.EndText();

        List<IoT_Web.CreadorPDF.DateTimePair> linies = IoT_Web.CreadorPDF.GetDateTimePairs(Inici, Final, 10);

        CreadorPDF.AddDadesTable(doc, Inici, Final, ref hPos, cb, tempsDureParada,
        Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().CaixesTotals, Estats.Count(e => e.EstatId == 5),
        Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

        //// Afegim el diagrama de barras amb els estats de la màquina
        CreadorPDF.AddBarchart(this.Estats.Select(e => new IoT_Web.Maquines.Maquina.EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(),
                                doc, Inici, Final, tempsDureParada, durada, ref hPos, linies, cb, Recursos.Idioma.Producte, writer);

        // Here only the first series, cadence, is drawn as a line chart, and the rest are drawn
        // with AddBarChart. GenerarPDFAPI draws every series as a line chart.
        bool first = true;
        foreach (var item in listalinechart)
        {
            if (first)
            {
                // Creem l'apartat del gràfic de línea amb la cadencia i busquem l'horari de la màquina corresponent
                CreadorPDF.AddLinechart(doc, item.LlistaLinechart, Inici, Final, tempsDureParada, true, false, false, durada, ref hPos, linies, cb, item.TitolGrafica, writer);
                first = false;
            }
            else
            {
                // Afegim els altres barcharts de les variables que tinguin dades
                CreadorPDF.AddBarChart(doc, item.LlistaLinechart, Inici, Final, tempsDureParada, true, false, false, durada, ref hPos, linies, cb, item.TitolGrafica, writer);
            }


        }

        // Creem l'apartat del diagrama de barres amb els estats de la màquina
        CreadorPDF.AddBarchart(doc, Inici, Final, tempsDureParada, durada, ref hPos, linies, cb, Recursos.Idioma.MaquinaEstats, writer);

        //// Creem la pàgina del diagrama de pastís amb els estats de la màquina
        CreadorPDF.AddPiechart(this.EstatsFrequents.Select(e => new IoT_Web.Maquines.Maquina.EstadistiquesEstat { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, Inici, Final, tempsDureParada, ref hPos, cb, Recursos.Idioma.PercentatgeEstats, writer);
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, tempsDureParada, ref hPos, cb, writer);

        //// Afegim el diagrama de barres temporal amb les alarmes de la màquina i busquem l'horari corresponent
        CreadorPDF.AddAlarmeschart(doc, Inici, Final, durada, ref hPos, linies, cb, tempsDureParada, Recursos.Idioma.GraficaAlarmes, writer);

        //// Creem l'apartat del diagrama de pastís de la freqüència de les alarmes
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new IoT_Web.Maquines.Maquina.EstadistiquesAlarma { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, Inici, Final, tempsDureParada, ref hPos, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

        //// Afegim la llista de les alarmes de la màquina
        CreadorPDF.AddAlarmesTablePnP(doc, Inici, Final, ref hPos, cb, tempsDureParada, Recursos.Idioma.LlistatAlarmes, writer);

        doc.Close();

        byte[] resultado = memoryStream.ToArray();

        // Creem i guardem el document
        CreadorPDF.GuardarPDF(resultado, this.NomTraduit, Inici.ToString(), Final.ToString());
    }

    /// <summary>
    /// Método que crea un índice y lo añade al documento PDF.
    /// </summary>
    /// <param name="doc">Indica el documento PDF.</param>
    /// <param name="cb">Indica el objeto PdfContentByte utilizado para agregar contenido al PDF.</param>
    /// <param name="writer">Indica el objeto PdfWriter utilizado para escribir el PDF.</param>
    private void CrearIndex(iTextSharp.text.Document doc, iTextSharp.text.pdf.PdfContentByte cb, iTextSharp.text.pdf.PdfWriter writer)
    {
        //contador de páginas
        int pageNumber = 3;
        //agregamos el título del índice al PDF
        CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index,
                            250, 720, 0);

        float pos = 645;

        // Eight blank lines push the flowing content below the index title, which is drawn at a
        // fixed position.
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }
        
        //agregamos los contenidos del índice al PDF
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref pos, pageNumber, writer);
        // The page numbers follow the section order of the PDF methods. The production summary is
        // on page 3; product, cadence and box totals on 4; states, state percentages and OEE on 5;
        // alarm chart, percentages and list on 6.
        pageNumber++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref pos, pageNumber, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref pos, pageNumber, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref pos, pageNumber, writer);
        pageNumber++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref pos, pageNumber, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref pos, pageNumber, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref pos, pageNumber, writer);
        pageNumber++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref pos, pageNumber, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref pos, pageNumber, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref pos, pageNumber, writer);

        //añadimos una nueva página al documento
        doc.NewPage();
    }

    /// <summary>
    /// Obtiene información de la máquina correspondiente de las últimas 24 horas.
    /// </summary>
    /// <param name="nomMaquina">Indica el nombre de la máquina.</param>
    /// <param name="idMaquina">Indica el identificador de la máquina.</param>
    /// <returns>Devuelve un objeto "IoT_Web.Models.HomeModel.InformacioMaquina24Hores" que contiene la información recopilada.</returns>
    public IoT_Web.Models.HomeModel.InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
        // Crear una instancia de la máquina con la información necesaria
        Tancadora m = new Tancadora()
        {
            Nom = nomMaquina,
            IniciStr = DateTime.Now.AddDays(-1).ToString(),
            FinalStr = DateTime.Now.ToString(),
            IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
            FinalAnteriorStr = DateTime.Now.ToString(),
            TipusMaquina = "Tancadora",
            IdMaquina = idMaquina
        };

        IoT_Web.Models.HomeModel.InformacioMaquina24Hores informacioMaquina = new IoT_Web.Models.HomeModel.InformacioMaquina24Hores()
        {
            Nom = m.Nom,
            Cadencia = 0,
            ProductesTotals = 0,
            HoraActualitzacio = "",
            ProducteActual = "",
            Desconegut = false,
            Esperant = false,
            Aturat = false,
            Restablint = false,
            Funcionament = false,
            CanviDeFormat = false,
            Interromput = false,
            Retingut = false,
            Estat = ""
        };

        m.ObtenirIntervalDB();

        // Comprobar si el registro en la base de datos es reciente
        if (m.DataMaxima > DateTime.Now.AddDays(-1))
        {
            // Shift 0 queries the whole window with no time-of-day filter.
            m.ObtenirInfoMaquina(0);

            if(m.Estats.Count() > 0)
            {
                // Obtener los datos de las últimas 24 horas
                informacioMaquina = new IoT_Web.Models.HomeModel.InformacioMaquina24Hores()
                {
                    Nom = m.Nom,
                    ProductesTotals = m.Estats.Max(e => e.CaixesTotals),
                    HoraActualitzacio = m.Estats.Last().Final.ToString(),
                    ProducteActual = m.Estats.Last().Producte,
                    Desconegut = m.Estats.Last().EstatId == 0,
                    Esperant = m.Estats.Last().EstatId == 1,
                    Aturat = m.Estats.Last().EstatId == 2,
                    Restablint = m.Estats.Last().EstatId == 3,
                    Funcionament = m.Estats.Last().EstatId == 4,
                    CanviDeFormat = m.Estats.Last().EstatId == 5,
                    Interromput = m.Estats.Last().EstatId == 6,
                    Retingut = m.Estats.Last().EstatId == 7,
                    Estat = m.Estats.Last().Estat,
                    UrlAxxon = m.Estats.Last().EnllacVideo
                };
            }
            else
            {
                // Without states, the link points at the current moment, with no 30-second lead.
                informacioMaquina.UrlAxxon = m.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }


            // Calcular la cadencia media
            if (m.Cadencies.Count() > 0)
            {
                // This is a plain mean over the cadence entries and is not weighted by their
                // durations.
                informacioMaquina.Cadencia = m.Cadencies.Average(c => c.Valor);
            }
            else
            {
                informacioMaquina.Cadencia = 0;
            }

            // Obtener la cantidad de alarmas
            if (m.Alarmes.Count() > 0)
            {
                informacioMaquina.NumeroAlarmes = m.Alarmes.Count();
            }
            else
            {
                informacioMaquina.NumeroAlarmes = 0;
            }
            

            
        }

        return informacioMaquina;
    }


    /// <summary>
    /// CaixesTotals holds the box counter rebased to the first row of the window, not the raw
    /// reading.
    /// </summary>
    public class EstatTancadora : IoT_Web.Maquines.Maquina.EstatMaquina
    {
        public int CaixesTotals { set; get; }
    }

    /// <summary>
    /// Component is copied from InfosAlarmes only for alarms it knows; otherwise it stays unset.
    /// </summary>
    public class AlarmaTancadora : IoT_Web.Maquines.Maquina.Alarma
    {
        public string Component { set; get; }
    }

    public Tancadora()
    {
        // The lists are created only here, and the loading methods only append to them. Use one
        // instance per window; a second call adds its rows after the first call's rows.
        Estats = new List<EstatTancadora>();
        Alarmes = new List<AlarmaTancadora>();
        EstatsFrequents = new List<IoT_Web.Maquines.Maquina.EstadistiquesEstat>();
        AlarmesFrequents = new List<IoT_Web.Maquines.Maquina.EstadistiquesAlarma>();
    }
    /// <summary>
    /// Every read asks the session again; the value is not cached.
    /// </summary>
    public int NumMagatzems { get { return sessio.GetMagatzemsMaquina(this.Nom); } }
    public List<EstatTancadora> Estats { set; get; }
    public List<AlarmaTancadora> Alarmes { set; get; }
    public List<IoT_Web.Maquines.Maquina.EstadistiquesEstat> EstatsFrequents { set; get; }
    public List<IoT_Web.Maquines.Maquina.EstadistiquesAlarma> AlarmesFrequents { set; get; }
}

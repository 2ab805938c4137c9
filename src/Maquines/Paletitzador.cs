/*
 * Loads a palletizer's state rows for the Inici–Final window from SQL Server, optionally
 * restricted to one shift's time of day. Each row becomes a state with its name, colour,
 * description and four mosaic products, and the pallet counter is rewritten as a running total
 * that starts at zero. When at least one row was read, the first and last states are clipped to
 * the window. Alarms are then derived from states that carry an alarm id, top-six state and alarm
 * statistics and two OEE results are computed, and states, alarms and cadences are serialized to
 * JSON. The call order in ObtenirInfoMaquina matters because alarm statistics and both OEE inputs
 * read the Alarmes list, and everything reads Estats.
 */
using IoT_Web;
using IoT_Web.Maquines;
using IoT_Web.OEE;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

public partial class Paletitzador : Maquina
{
    public List<AlarmesTotals> LlistaAlarmesTotalsEntrades;

    /// <summary>
    /// A torn of 0 queries the whole window; any other value also filters rows by that shift's
    /// hours. The steps after the query run only when rows were found, because
    /// CorregirEstatsTallats and Estats.Last() need a non-empty list.
    /// </summary>
    public void ObtenirInfoMaquina(int torn)
    {
        string nom = "MXP";
        ObtenirInformacioGenericaNew(nom);
        ObtenirLlistaEstatsBD(CrearQuery(torn));

        if (Estats.Count > 0)
        {
            CorregirEstatsTallats();
            ObtenirColorProductes();
            ObtenirAlarmes();
            ObtenirLlistaCadencia();
            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();
            // ConvertAll hands over new lists holding the same elements. The last state's
            // PaletsTotals is the running pallet total built while reading rows, not the raw
            // counter.
            CalcularDadesGenerals(
                Estats.ConvertAll(x => (EstatMaquina)x),
                EstatsFrequents.ConvertAll(x => x),
                Estats.Last().PaletsTotals,
                Cadencies.ConvertAll(x => x));
            // Runs after ObtenirAlarmes because both OEE inputs take NAlarmes from Alarmes.
            ObtenirOEE();
            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);
        }
    }

    /// <summary>
    /// Two separate CalculOEE instances are built in sequence on the same field, so _calculOEE is
    /// left holding the internal calculation after this returns.
    /// </summary>
    public void ObtenirOEE()
    {
        _calculOEE = new CalculOEE(ObtenirDadesOEE());
        _calculOEE.CalcularOEE();
        OeeGeneral = _calculOEE.Resultats;

        _calculOEE = new CalculOEE(ObtenirDadesOEEIntern());
        _calculOEE.CalcularOEEIntern();
        OeeIntern = _calculOEE.Resultats;
    }

    /// <summary>
    /// Available time here is the summed seconds of states 3, 4, 5 and 6. TempsExecute is summed in
    /// minutes while the two durations are in seconds. ProductesTotals is the largest running
    /// pallet total, and rejects are fixed at 0.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEE()
    {
        DadesCalculOEE dades = new DadesCalculOEE()
        {
            DuracioTotal = (Final - Inici).TotalSeconds,
            TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds),
            TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes),
            NAlarmes = Alarmes.Count(),
            ProductesTotals = Estats.Max(e => e.PaletsTotals),
            ProductesRebutjats = 0,
        CapaitatProductiva = CapacitatProductiva
        };
        return dades;
    }

    /// <summary>
    /// Available time here is the whole window minus the time spent in states 5 and 6. For example,
    /// an 8 h window (28800 s) with 1800 s in those states gives 27000 s.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        DadesCalculOEE dades = new DadesCalculOEE()
        {
            DuracioTotal = (Final - Inici).TotalSeconds,
            TempsDisponible = (Final - Inici).TotalSeconds - Estats.Where(e => e.EstatId == 6 || e.EstatId == 5).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds),
            TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes),
            NAlarmes = Alarmes.Count(),
            ProductesTotals = Estats.Max(e => e.PaletsTotals),
            ProductesRebutjats = 0,
            CapaitatProductiva = CapacitatProductiva
        };
        return dades;
    }

    /// <summary>
    /// Colours are assigned once per distinct product id. Each state then reads its own colour from
    /// InfosProductes using its ProducteId.
    /// </summary>
    private void ObtenirColorProductes()
    {
        AssignarColorProducte
            (Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());

        foreach (var item in Estats)
        {
            item.ColorProducte = InfosProductes[item.ProducteId].Color;
        }
    }

    /// <summary>
    /// Both queries keep every row whose interval overlaps the window, meaning it starts or ends
    /// after Inici and starts or ends before Final. Rows are ordered by Inici, which
    /// CorregirEstatsTallats depends on. Dates are sent as yyyy-MM-dd HH:mm:ss text parsed with SQL
    /// Server style 120.
    /// </summary>
    private string CrearQuery(int torn)
    {
        if (torn != 0)
        {
            TimeSpan h_inici, h_final;
            h_inici = sessio.IntervalTorn(torn, out h_final);
            // The CTE adds the start time of day as [temps], and only that start time is tested
            // against the shift. A shift that crosses midnight (h_inici > h_final) switches AND to
            // OR. For example, 22:00–06:00 keeps [temps] >= 22:00 OR [temps] <= 06:00.
            return $"WITH CTE AS (SELECT *, cast(Inici as time)[temps] FROM " + Nom + $" WHERE (Inici >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) AND (Inici <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120))) SELECT * FROM CTE WHERE [temps] >= '{h_inici}' {(h_inici <= h_final ? "AND" : "OR")} [temps] <= '{h_final}' ORDER BY Inici";
        }
        return "SELECT * FROM " + Nom + $" WHERE (Inici >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) AND (Inici <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) ORDER BY Inici";
    }

    /// <summary>
    /// Each row becomes an EstatPaletitzador and is added to Estats. The pallet counter is rebased
    /// as rows arrive: the first positive value becomes the baseline and shows 0, each later change
    /// adds (new − previous), and a counter of 0 keeps the running total. For example, raw values
    /// 120, 120, 123, 0, 125 become 0, 0, 3, 3, 5. Rows read before any positive counter keep their
    /// raw value.
    /// </summary>
    private void ObtenirLlistaEstatsBD(string query)
    {
        bool p_initial = false;
        int paletsTotalsAnterior = 0;
        int paletsTotalsAcumulats = 0;
        int paletsTotalsActual = 0;

        using (SqlConnection conn = new SqlConnection(ConexioStr))
        using (SqlCommand cmd = new SqlCommand(query, conn))
        {
            conn.Open();
            SqlDataReader filaValors = cmd.ExecuteReader();
            while (filaValors.Read())
            {
                EstatPaletitzador estatValors = new EstatPaletitzador()
                {
                    Inici = (DateTime)filaValors["Inici"],
                    Duracio = (TimeSpan)filaValors["Duracio"],
                    Final = (DateTime)filaValors["Final"],
                    EstatId = Convert.ToInt32((byte)filaValors["EstatId"]),
                    InfoId = (short)filaValors["InfoId"],
                    Visible = true
                };
                estatValors.AlarmaId = (short)filaValors["AlarmaId"];

                if (InfosEstats.ContainsKey(estatValors.EstatId))
                {
                    estatValors.Estat = InfosEstats[estatValors.EstatId].Nom;
                    estatValors.Color = InfosEstats[estatValors.EstatId].Color;
                }
                if (InfosDescripcions.ContainsKey(estatValors.InfoId))
                {
                    estatValors.Info = InfosDescripcions[estatValors.InfoId].Descripcio;
                }

                // If any of the four mosaic columns fails its short cast, continue drops the whole
                // row. That row is then neither added to Estats nor counted in the pallet running
                // total.
                try
                {
                    //MosaicV es la info del producte del robot1
                    estatValors.MosaicId_1 = (short)filaValors["MosaicV_1"];
                    // InfosProductes is keyed by string, so each numeric mosaic id is converted
                    // with ToString before lookup. An id with no entry leaves the name and colour
                    // unset.
                    if (InfosProductes.ContainsKey(estatValors.MosaicId_1.ToString()))
                    {
                        estatValors.Mosaic_1 = InfosProductes[estatValors.MosaicId_1.ToString()].Nom;
                        estatValors.Mosaic_1_Color = InfosProductes[estatValors.MosaicId_1.ToString()].Color;
                    }
                    
                    estatValors.MosaicId_2 = (short)filaValors["MosaicV_2"];
                    if (InfosProductes.ContainsKey(estatValors.MosaicId_2.ToString()))
                    {
                        estatValors.Mosaic_2 = InfosProductes[estatValors.MosaicId_2.ToString()].Nom;
                        estatValors.Mosaic_2_Color = InfosProductes[estatValors.MosaicId_2.ToString()].Color;
                    }
                    
                    estatValors.MosaicId_3 = (short)filaValors["MosaicV_3"];
                    if (InfosProductes.ContainsKey(estatValors.MosaicId_3.ToString()))
                    {
                        estatValors.Mosaic_3 = InfosProductes[estatValors.MosaicId_3.ToString()].Nom;
                        estatValors.Mosaic_3_Color = InfosProductes[estatValors.MosaicId_3.ToString()].Color;
                    }
                    
                    estatValors.MosaicId_4 = (short)filaValors["MosaicV_4"];
                    if (InfosProductes.ContainsKey(estatValors.MosaicId_4.ToString()))
                    {
                        estatValors.Mosaic_4 = InfosProductes[estatValors.MosaicId_4.ToString()].Nom;
                        estatValors.Mosaic_4_Color = InfosProductes[estatValors.MosaicId_4.ToString()].Color;
                    }
                }
                catch (Exception)
                {
                    continue;
                }

                // Read only after the mosaic block, so pallet tracking sees only the rows that are
                // kept.
                estatValors.PaletsTotals = (int)filaValors["PaletsTotals"];

                // p_initial stays false until a row with a positive counter appears, and that row
                // sets paletsTotalsAnterior.
                if (p_initial == false)
                {
                    if (estatValors.PaletsTotals > 0)
                    {
                        p_initial = true;
                        paletsTotalsAnterior = estatValors.PaletsTotals;
                        estatValors.PaletsTotals = 0;
                    }
                }
                else
                {
                    if (estatValors.PaletsTotals > 0)
                    {
                        if (estatValors.PaletsTotals != paletsTotalsAnterior)
                        {
                            paletsTotalsActual = estatValors.PaletsTotals;
                            // Adds only the difference from the previous raw reading. A lower
                            // reading therefore reduces the running total.
                            paletsTotalsAcumulats = paletsTotalsAcumulats + estatValors.PaletsTotals - paletsTotalsAnterior;
                            estatValors.PaletsTotals = paletsTotalsAcumulats;
                            paletsTotalsAnterior = paletsTotalsActual;
                        }
                        else
                        {
                            estatValors.PaletsTotals = paletsTotalsAcumulats;
                        }
                    }
                    else
                    {
                        estatValors.PaletsTotals = paletsTotalsAcumulats;
                    }
                }

                Estats.Add(estatValors);
            }
        }
    }

    /// <summary>
    /// Because the query keeps overlapping rows, the first state may start before Inici and the
    /// last may end after Final. Their times are clamped and Duracio recomputed so later sums stay
    /// inside the window.
    /// </summary>
    private void CorregirEstatsTallats()
    {
        if (Estats.First().Inici < Inici)
        {
            Estats.First().Inici = Inici;
            Estats.First().Duracio = Estats.First().Final - Estats.First().Inici;

        }
        if (Estats.Last().Final > Final)
        {
            Estats.Last().Final = Final;
            Estats.Last().Duracio = Estats.Last().Final - Estats.Last().Inici;
        }
    }

    /// <summary>
    /// Durations are summed per EstatId, and each sum is taken as a share of the span from the
    /// earliest start to the latest end. For example, 2 h of state 4 in an 8 h span gives 25.
    /// Missing state names become an empty string.
    /// </summary>
    private void ObtenirEstatsFrequents()
    {
        TimeSpan duracioTotal = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);
        var estatsMaquina = Estats.GroupBy(e => e.EstatId);
        foreach (var g in estatsMaquina)
        {
            EstadistiquesEstat estat = new EstadistiquesEstat
            {
                Duracio = TimeSpan.FromSeconds(g.Sum(e => e.Duracio.TotalSeconds)),
                EstatId = g.Key
            };

            if (InfosEstats.ContainsKey(estat.EstatId))
            {
                estat.Estat = InfosEstats[estat.EstatId].Nom;
                estat.Color = InfosEstats[estat.EstatId].Color;
            }
            else
            {
                estat.Estat = "";
            }

            estat.Percentatge = ((double)estat.Duracio.TotalMilliseconds / (double)duracioTotal.TotalMilliseconds) * 100;
            estat.Percentatge = Math.Round(estat.Percentatge, 2);

            EstatsFrequents.Add(estat);
        }

        // Only the six largest shares are kept. They are sorted on the values already rounded to
        // two decimals.
        EstatsFrequents =
            (from estat in EstatsFrequents
             orderby estat.Percentatge descending
             select estat).Take(6).ToList();
    }

    /// <summary>
    /// Every state with a non-zero AlarmaId becomes one alarm carrying the same times and product.
    /// The video link is EnllacAxxonBase plus the start time moved back 10 s and written with
    /// semicolons, so a start at 08:00:05 contributes 07;59;55 as its time part.
    /// </summary>
    private void ObtenirAlarmes()
    {
        var estatsAmbAlarma =
            from estat in Estats
            where estat.AlarmaId != 0
            select estat;

        foreach (var item in estatsAmbAlarma)
        {
            Alarma alarma = new Alarma()
            {
                AlarmaId = item.AlarmaId,
                Inici = item.Inici,
                Duracio = item.Duracio,
                Final = item.Final,
                EnllacVideo = EnllacAxxonBase + item.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"),
                Visible = true,
                ProducteId = item.ProducteId,
                Producte = item.Producte
            };

            if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
            {
                alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
            }

            Alarmes.Add(alarma);
        }
    }

    /// <summary>
    /// Counts alarms per AlarmaId and gives each id its share of all alarms, rounded to two
    /// decimals. Alarmes is non-empty whenever a group exists, so the division has a non-zero
    /// count.
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        var alarmesMaquina = Alarmes.GroupBy(a => a.AlarmaId);
        foreach (var g in alarmesMaquina)
        {
            var casosAlarma = g.ToList();
            EstadistiquesAlarma alarma = new EstadistiquesAlarma
            {
                AlarmaId = g.Key
            };

            if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
            {
                alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                alarma.Estat = InfosAlarmes[alarma.AlarmaId].Component;
            }

            alarma.Quantitat = casosAlarma.Count();
            alarma.Percentatge = Math.Round((((double)alarma.Quantitat) / Alarmes.Count()) * 100, 2);
             
            AlarmesFrequents.Add(alarma);
        }

        if (AlarmesFrequents.Count() > 0)
        {
            AlarmesFrequents =
            (from a in AlarmesFrequents
             orderby a.Percentatge descending
             select a).Take(6).ToList();

            // Colours follow the rank after sorting, so Constants.LlistaColorsAlarmes needs at
            // least as many entries as kept rows, up to six.
            for (int i = 0; i < AlarmesFrequents.Count(); i++)
            {
                AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
            }

            //Si hi ha tipus d'alarmes que no estan en els 6 principals, s'agrupen en 'Altres' on el percentatge és la suma dels deixats de banda
            if (alarmesMaquina.Count() > 6)
            {
                EstadistiquesAlarma altres = new EstadistiquesAlarma
                {
                    AlarmaId = 0,
                    Descripcio = "*" + Recursos.Idioma.Altres,
                    Estat = "Altres",
                    Color = "red",
                    Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
                    Percentatge = Math.Round(100 - AlarmesFrequents.Sum(e => e.Percentatge), 2)
                };

                AlarmesFrequents.Add(altres);
            }
        }
    }
}

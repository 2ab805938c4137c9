/*
 * Loads one robot's state history for a time range or a shift from its own SQL table and turns it
 * into chart and indicator data. ObtenirInfoMaquina drives the work: it reads the rows, trims the
 * first and last ones to the range, then derives product colours, alarms, cadences, the most
 * frequent states and alarms, and two OEE results. It serialises the states, alarms and cadences
 * to JSON. The step order matters because later steps read lists filled by earlier ones, such as
 * Alarmes before AlarmesFrequents. ObtenirInformacioUltimes24Hores reuses the same pipeline on a
 * fresh instance to build a summary of the last 24 hours.
 */
using IoT_Web;
using IoT_Web.Maquines;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Data;
using Newtonsoft.Json;
using IoT_Web.OEE;
using static IoT_Web.Models.HomeModel;

public class RobotPiP: Maquina

{
    #region Campos y propiedades

    public int NumMagatzems
    {
        // Asks the session on every read, so the value is not cached on the instance.
        get { return sessio.GetMagatzemsMaquina(Nom); }
    }

    public List<EstatRobotPiP> Estats { get; set; }

    public List<Alarma> Alarmes { get; set; }

    public List<EstadistiquesEstat> EstatsFrequents { get; set; }

    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }



    #endregion

    #region Constructor

    /// <summary>
    /// All four lists start empty rather than null, so the Count checks and LINQ calls below work
    /// before any data is loaded.
    /// </summary>
    public RobotPiP()
    {
        Estats = new List<EstatRobotPiP>();
        Alarmes = new List<Alarma>();
        EstatsFrequents = new List<EstadistiquesEstat>();
        AlarmesFrequents = new List<EstadistiquesAlarma>();
    }

    #endregion

    #region Metodos

    public class EstatRobotPiP : EstatMaquina
    {
        /// <summary>
        /// Holds a running product count that starts at zero on the first row of the range, not the
        /// machine's raw counter.
        /// </summary>
        public int ProductesTotals { get; set; }
        public int RebuigTotal { get; set; }
    }

    /// <summary>
    /// A torn of 0 uses the plain Inici–Final range; any other value also filters by the shift's
    /// time of day. Every derived step is skipped when no rows come back, leaving the lists empty
    /// and the JSON properties unset.
    /// </summary>
    public void ObtenirInfoMaquina(int torn)
    {
        ObtenirInformacioGenerica();
        ObtenirLlistaEstatsBD(CrearQuery(torn));

        if(Estats.Count > 0)
        {
            // Trimming runs before the frequency and OEE steps so that their durations count only
            // time inside the range.
            CorregirEstatsTallats();
            ObtenirColorProductes();
            ObtenirAlarmes();
            ObtenirLlistaCadencia();
            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();
            // The last state's ProductesTotals is passed as the production figure, because the
            // count is cumulative from the first row.
            CalcularDadesGenerals(Estats.ConvertAll(x => (EstatMaquina)x), EstatsFrequents.ConvertAll(x => x), Estats.Last().ProductesTotals, Cadencies.ConvertAll(x => x));
            ObtenirOEE();

            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);
        }
    }

    public void ObtenirOEE()
    {
        // The two calculations share the _calculOEE field; once this method returns, it holds the
        // internal calculation.
        _calculOEE = new CalculOEE(ObtenirDadesOEE());
        _calculOEE.CalcularOEE();
        OeeGeneral = _calculOEE.Resultats;

        _calculOEE = new CalculOEE(ObtenirDadesOEEIntern());
        _calculOEE.CalcularOEEIntern();
        OeeIntern = _calculOEE.Resultats;

    }

    /// <summary>
    /// Calls Max on Estats, which throws when the list is empty, so it depends on
    /// ObtenirInfoMaquina's non-empty check. TempsDisponible is in seconds and TempsExecute in
    /// minutes.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEE()
    {
        var oee = new DadesCalculOEE();

        //Valor total del torn en seg
        oee.DuracioTotal = (Final - Inici).TotalSeconds;

        //Temps en codi preparat, executant o falta d'estat
        oee.TempsDisponible = Estats.Where(e => e.EstatId == 4 | e.EstatId == 5 | e.EstatId == 6 | e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);

        //Temps en codi exexutant
        oee.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => (e.Duracio.TotalMinutes));

        //Nombre d'alarmes
        oee.NAlarmes = Alarmes.Count();

        //Productes totals
        oee.ProductesTotals = Estats.Max(e => e.ProductesTotals);

        //Productes rebutjats
        oee.ProductesRebutjats = 0;

        //Capacitat productiva màx.
        oee.CapaitatProductiva = CapacitatProductiva;

        return oee;
    }

    /// <summary>
    /// Available time here is the whole range minus the time spent in state 6. For example, an
    /// 8-hour range (28800 s) with one hour in state 6 gives 25200 s.
    /// </summary>
    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        var oee = new DadesCalculOEE();

        //Valor total del torn en seg
        oee.DuracioTotal = (Final - Inici).TotalSeconds;

        //Temps en codi parat (No contempla per la variable DE)
        oee.TempsDisponible = oee.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);

        //Temps en codi executant (En minuts)
        oee.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => (e.Duracio.TotalMinutes));

        //Nombre d'alarmes
        oee.NAlarmes = Alarmes.Count();

        //Productes totals
        oee.ProductesTotals = Estats.Max(e => e.ProductesTotals);

        //Productes rebutjats
        oee.ProductesRebutjats = 0;

        //Capacitat productiva màx.
        oee.CapaitatProductiva = CapacitatProductiva;
        
        return oee;
    }

    private void ObtenirColorProductes()
    {
        // Grouping by the id and keeping the keys gives each distinct product id once, in order of
        // first appearance.
        var productes = Estats.Select(e => e.ProducteId).GroupBy(g => g).Select(g => g.Key).ToList();
        AssignarColorProducte(productes);
        foreach (var e in Estats)
        {
            // The direct index means this relies on every id having an entry in InfosProductes
            // after AssignarColorProducte.
            e.ColorProducte = InfosProductes[e.ProducteId].Color;
        }
    }

    private string CrearQuery(int torn)
    {
        // Wraps the machine name in brackets and doubles any closing bracket so the name can be
        // used as a table identifier. A null name becomes an empty identifier.
        var taula = "[" + (Nom ?? "").Replace("]", "]]") + "]";

        if(torn == 0)
        {
            // Selects rows that start or end at or after Inici and that start or end at or before
            // Final, so a row crossing either edge is kept and trimmed later.
            return "SELECT * FROM "+taula+ " WHERE (Inici >= Convert(datetime, '"+Inici.ToString("yyyy-MM-dd HH:mm:ss")+"', 120) OR Final >= Convert(datetime, '"+Inici.ToString("yyyy-MM-dd HH:mm:ss")+"', 120))"+
                " AND (Inici <= Convert(datetime, '"+Final.ToString("yyyy-MM-dd HH:mm:ss")+"', 120) OR Final <= Convert(datetime, '"+Final.ToString("yyyy-MM-dd HH:mm:ss")+"', 120)) ORDER BY Inici";
        }
        else
        {
            TimeSpan horaFinal;
            // IntervalTorn returns the shift's start time and sets its end time through the out
            // parameter.
            TimeSpan horaInici = sessio.IntervalTorn(torn,out horaFinal);

            // The CTE adds each row's start time of day as [temps] so the outer query can filter
            // on it. When the shift wraps past midnight, for example 22:00 to 06:00, the start is
            // after the end, so OR keeps times at or after 22:00 or at or before 06:00. A daytime
            // shift uses AND.
            return "WITH CTE AS (SELECT Inici, Duracio, Final, EstatId, InfoId, AlarmaId, ProducteId, ProductesTotals, Magatzem, CaixaId, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, CaixesTotals, CaixesTotals_1, CaixesTotals_2, CaixesTotals_3, CaixesTotals_4, " +
                "cast(Inici as time)[temps] FROM " +taula+" WHERE (Inici >= Convert(datetime, '"+Inici.ToString("yyyy-MM-dd HH:mm:ss")+"', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))"+
                " AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss")+"', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))) "+
                "SELECT Inici, Duracio, Final, EstatId, InfoId, AlarmaId, ProducteId, ProductesTotals, Magatzem, CaixaId, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, CaixesTotals, CaixesTotals_1, CaixesTotals_2, CaixesTotals_3, CaixesTotals_4, cast(Inici as time)[temps] "+
                "FROM CTE WHERE [temps] >= '"+horaInici.ToString()+"' "+(horaInici <= horaFinal ? "AND" : "OR")+" [temps] <= '"+horaFinal.ToString()+"' ORDER BY Inici";
        }
    }

    private void ObtenirLlistaEstatsBD(string query)
    {
        // These two values are passed by ref to CalcularProductesTotals for every row, so the
        // state they hold carries from one row to the next.
        bool desbordaments = false;
        int limit = 0;

        using (SqlConnection conn = new SqlConnection(ConexioStr))
        using (SqlCommand cmd = new SqlCommand(query,conn))
        {
            conn.Open();
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var e = new EstatRobotPiP
                {
                    Inici = (DateTime)reader["Inici"],
                    Duracio = (TimeSpan)reader["Duracio"],
                    Final = (DateTime)reader["Final"],
                    EstatId = Convert.ToInt32((byte)reader["EstatId"]),
                    InfoId = (short)reader["InfoId"],
                    Visible = true,
                    EnllacVideo = EnllacAxxonBase + ((DateTime)reader["Inici"]).AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss"),
                    AlarmaId = (short)reader["AlarmaId"],

                };

                if (InfosEstats.ContainsKey(e.EstatId))
                {
                    e.Estat = InfosEstats[e.EstatId].Nom;
                    e.Color = InfosEstats[e.EstatId].Color;
                }

                if (InfosDescripcions.ContainsKey(e.InfoId))
                {
                    e.Info = InfosDescripcions[e.InfoId].Descripcio;
                }

                // ProducteId may come back as int, short or string. Any other type, including
                // DBNull, leaves the placeholder "-".
                var producteId = "-";
                if (reader["ProducteId"] is int)
                {
                    producteId = ((int)reader["ProducteId"]).ToString();
                }
                else if (reader["ProducteId"] is short)
                {
                    producteId = ((short)reader["ProducteId"]).ToString();
                }
                else if (reader["ProducteId"] is string)
                {
                    producteId = (string)reader["ProducteId"];
                }

                e.ProducteId = producteId;

                if (InfosProductes.ContainsKey(e.ProducteId))
                {
                    e.Producte = InfosProductes[e.ProducteId].Nom;
                    e.ColorProducte = InfosProductes[e.ProducteId].Color;
                }
                else
                {
                    // An unknown product shows its raw id as its name and is coloured orange until
                    // ObtenirColorProductes reassigns it.
                    e.Producte = e.ProducteId;
                    e.ColorProducte = "orange";
                }


                // A null counter leaves ProductesTotals at its default of 0.
                if (!(reader["ProductesTotals"] == DBNull.Value))
                {
                    e.ProductesTotals = (int)reader["ProductesTotals"];
                }

                if (Estats.Count() > 0)
                {
                    // A row in state 0 produces nothing and repeats the previous total. Any other
                    // row has its raw counter passed through CalcularProductesTotals, and the
                    // difference from the previous total becomes the amount made during this
                    // state.
                    if (!e.EstatId.Equals(0))
                    {
                        e.ProductesTotals = CalcularProductesTotals(Estats.Last().ProductesTotals, e.ProductesTotals, ref desbordaments, ref limit);
                        e.ProductesFabricatsEstat = e.ProductesTotals - Estats.Last().ProductesTotals;
                    }
                    else
                    {
                        e.ProductesFabricatsEstat = 0;
                        e.ProductesTotals = Estats.Last().ProductesTotals;
                    }
                }
                //Si es el primer registre
                else
                {
                    // The first row sets the baseline: a positive raw counter is stored as limit
                    // with desbordaments set, and the total is reset to 0 so later totals count
                    // from the start of the range.
                    if(e.ProductesTotals > 0)
                    {
                        desbordaments = true;
                        limit = e.ProductesTotals;
                    }
                    e.ProductesFabricatsEstat = 0;
                    e.ProductesTotals = 0;
                }

                Estats.Add(e);
            }

        }
    }

    /// <summary>
    /// Only the first and last rows can cross the range edges, because the query keeps rows that
    /// overlap the range. For example, a first row from 05:50 to 06:20 with Inici at 06:00 becomes
    /// 06:00 to 06:20, lasting 30 minutes.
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
    /// Each percentage is measured against the full range, not the sum of the state durations. For
    /// example, 2 hours of one state in an 8-hour range gives 25.
    /// </summary>
    private void ObtenirEstatsFrequents()
    {
        var intervalTorn = Final - Inici;

        var estatsGroup = Estats.GroupBy(e => e.EstatId);
        foreach (var e in estatsGroup)
        {
            var estatFrequent = new EstadistiquesEstat
            {
                Duracio = TimeSpan.FromSeconds(e.Sum(g => g.Duracio.TotalSeconds)),
                EstatId = e.Key
            };

            if (InfosEstats.ContainsKey(estatFrequent.EstatId))
            {
                estatFrequent.Estat = InfosEstats[estatFrequent.EstatId].Nom;
                estatFrequent.Color = InfosEstats[estatFrequent.EstatId].Color;
            }
            else
            {
                estatFrequent.Estat = "";
            }

            estatFrequent.Percentatge = ((double)estatFrequent.Duracio.TotalMilliseconds / intervalTorn.TotalMilliseconds) * 100;
            estatFrequent.Percentatge = Math.Round(estatFrequent.Percentatge, 2);

            EstatsFrequents.Add(estatFrequent);
        }

        // Keeps the six states with the highest share, with the largest first.
        EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
        
    }

    private void ObtenirAlarmes()
    {
        // Any state row with a non-zero AlarmaId becomes one alarm, so repeated rows with the same
        // alarm count as separate occurrences.
        var alarmes = Estats.Where(e => e.AlarmaId != 0);

        foreach(var a in alarmes)
        {
            Alarma alarma = new Alarma
            {
                AlarmaId = a.AlarmaId,
                Inici = a.Inici,
                Duracio = a.Duracio,
                Final = a.Final,
                ProducteId = a.ProducteId,
                Producte = a.Producte,
                EnllacVideo = EnllacAxxonBase +  a.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss"),
                Visible = true
            };

            if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
            {
                alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
            }

            Alarmes.Add(alarma);
        }
        
    }

    /// <summary>
    /// Percentages are shares of the total number of alarms. The six with the highest share get
    /// colours by position from Constants.LlistaColorsAlarmes, so that list needs at least six
    /// entries.
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        var alarmesGroup = Alarmes.GroupBy(a => a.AlarmaId);

        foreach (var a in alarmesGroup)
        {
            var listAlarmesGroup = a.ToList();
            var alarmaFrequent = new EstadistiquesAlarma
            {
                AlarmaId = a.Key
            };

            if (InfosAlarmes.ContainsKey(alarmaFrequent.AlarmaId))
            {
                alarmaFrequent.Descripcio = InfosAlarmes[alarmaFrequent.AlarmaId].Nom;
                alarmaFrequent.Estat= InfosAlarmes[alarmaFrequent.AlarmaId].Component;
            }
            alarmaFrequent.Quantitat = listAlarmesGroup.Count();

            alarmaFrequent.Percentatge = Math.Round(((double)alarmaFrequent.Quantitat / (double)Alarmes.Count()) * 100, 2);

            AlarmesFrequents.Add(alarmaFrequent);
        }

        if (AlarmesFrequents.Count() > 0)
        {
            AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();

            for (var i = 0; i < AlarmesFrequents.Count(); i++)
            {
                AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
            }
            // When there are more than six alarm ids, the rest are grouped into one red "Altres"
            // entry. For example, 20 alarms over 8 ids, where the top six cover 16, give Altres a
            // quantity of 4 and a percentage of 100 minus the rounded top-six percentages.
            if (alarmesGroup.Count() > 6)
            {
                var altres = new EstadistiquesAlarma
                {
                    AlarmaId = 0,
                    Descripcio = "*"+Recursos.Idioma.Altres,
                    Estat = "Altres",
                    Color = "red",
                    Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
                    Percentatge = Math.Round((100 - (AlarmesFrequents.Sum(e => e.Percentatge))), 2)
                };

                AlarmesFrequents.Add(altres);
            }
            
        }
    }

    /// <summary>
    /// Uses a fresh instance, so the lists on this object are not touched. The range covers the
    /// last day, passed as strings in the current culture's format.
    /// </summary>
    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
        var maquina = new RobotPiP
        {
            Nom = nomMaquina,
            IniciStr = DateTime.Now.AddDays(-1).ToString(),
            FinalStr = DateTime.Now.ToString(),
            IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
            FinalAnteriorStr = DateTime.Now.ToString(),
            TipusMaquina = "RobotPiP",
            IdMaquina = idMaquina
        };

        // These defaults are returned unchanged when the table has no data newer than 24 hours
        // ago.
        var informacioMaquina= new InformacioMaquina24Hores
        {
            Nom = maquina.Nom,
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
            Estat = "",
        };

        // ObtenirIntervalDB is expected to set DataMaxima, which decides whether the recent data
        // is loaded at all.
        maquina.ObtenirIntervalDB();

        if (maquina.DataMaxima > DateTime.Now.AddDays(-1))
        {
            maquina.ObtenirInfoMaquina(0);

            // The state flags are set from the last state's EstatId, values 0 through 7, so at
            // most one of them is true. Cadencia is the mean of the loaded cadence values.
            if (maquina.Estats.Count() > 0)
            {
                //Si existeixen Estats per aquesta maquina es poden assignar els valors, en cas contrari s'assignaran els valors per defecte
                informacioMaquina = new InformacioMaquina24Hores
                {
                    Nom = maquina.Nom,
                    Cadencia = maquina.Cadencies.Average(c => c.Valor),
                    ProductesTotals = maquina.Estats.Max(e => e.ProductesTotals),
                    HoraActualitzacio = maquina.Estats.Last().Final.ToString(),
                    ProducteActual = maquina.Estats.Last().Producte,
                    Desconegut = maquina.Estats.Last().EstatId == 0,
                    Esperant = maquina.Estats.Last().EstatId == 1,
                    Aturat = maquina.Estats.Last().EstatId == 2,
                    Restablint = maquina.Estats.Last().EstatId == 3,
                    Funcionament = maquina.Estats.Last().EstatId == 4,
                    CanviDeFormat = maquina.Estats.Last().EstatId == 5,
                    Interromput = maquina.Estats.Last().EstatId == 6,
                    Retingut = maquina.Estats.Last().EstatId == 7,
                    Estat = maquina.Estats.Last().Estat,
                    UrlAxxon = maquina.Estats.Last().EnllacVideo
                };
            }
            //En funció de si existeixen Estats o no, tindrà o no el enllaç a Axxon per visualitzar la càmara en directe
            else
            {
                // With no states, the link uses the current time instead of a state's start time.
                informacioMaquina.UrlAxxon = maquina.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }

            //Si existeixen Alarmes es compta el nombre, sino per defecte 0
            if (maquina.Alarmes.Count() > 0)
            {
                informacioMaquina.NumeroAlarmes = maquina.Alarmes.Count();
            }
            else
            {
                informacioMaquina.NumeroAlarmes = 0;
            }
        }

        return informacioMaquina;
    }

    #endregion
}

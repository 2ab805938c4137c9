/*
 * Loads a robot's state rows for a time window from a SQL Server table named after the machine. It
 * turns them into state records with running pick and pallet counters, then derives alarms, stops,
 * product runs, frequency statistics, cadence and two OEE results. ObtenirInfoMaquina drives the
 * whole load: it fills Estats first, and every later step reads Estats or lists built just before
 * it, so the call order inside it matters. The two PDF methods read the same lists plus OeeGeneral
 * and OeeIntern, so they need a prior ObtenirInfoMaquina that returned rows.
 * ObtenirInformacioUltimes24Hores runs the same pipeline on a separate Robot covering the last day
 * and reduces its latest state to a summary.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using static IoT_Web.Models.HomeModel;

namespace IoT_Web
{
  public class Robot : Maquines.Maquina
  {
    /// <summary>
    /// State row with two cumulative counters added to the shared machine state fields.
    /// </summary>
    public class EstatRobot : EstatMaquina
    {
      /// <summary>
      /// After loading, this holds picks counted since the first row of the window, which is forced
      /// to 0. The last row therefore carries the window total.
      /// </summary>
      public int AgafadesTotals { get; set; }
      /// <summary>
      /// Reset to 0 for each row during loading and then recomputed through CalcularProductesTotals
      /// from the previous row's value.
      /// </summary>
      public int PaletsTotals { get; set; }
    }

    #region Constructors

    /// <summary>
    /// Starts every list empty so the loaders can call Add and Count on a fresh instance.
    /// </summary>
    public Robot()
    {
      Estats = new List<EstatRobot>();
      Alarmes = new List<Alarma>();
      Parades = new List<Parada>();
      Productes = new List<Producte>();
      EstatsFrequents = new List<EstadistiquesEstat>();
      ProductesFrequents = new List<EstadistiquesProducte>();
      AlarmesFrequents = new List<EstadistiquesAlarma>();
      ParadesFrequents = new List<EstadistiquesParada>();
      ProductesAlarmaFrequents = new List<EstadistiquesProducte>();
    }

    #endregion

    #region Propietats

    public List<EstatRobot> Estats { get; set; }

    public List<Alarma> Alarmes { get; set; }

    public List<Producte> Productes { get; set; }

    public List<EstadistiquesProducte> ProductesFrequents { get; set; }

    public List<Parada> Parades { get; set; }

    public List<EstadistiquesParada> ParadesFrequents { get; set; }

    public List<EstadistiquesEstat> EstatsFrequents { get; set; }

    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }

    public List<EstadistiquesProducte> ProductesAlarmaFrequents { get; set; }

    #endregion

    #region Mètodes

    /// <summary>
    /// A torn of 0 loads the whole Inici–Final window; any other value also filters rows by that
    /// shift's time of day. Steps that build a list run before the steps that summarise it: alarms
    /// before their frequencies, stops before theirs, products before theirs. EstatsFrequents is
    /// filled before CalcularDadesGenerals receives it, and OEE runs last because it reads Estats
    /// and Alarmes. With no rows, only the load happens and the JSON fields keep their previous
    /// values.
    /// </summary>
    public void ObtenirInfoMaquina(int torn)
    {
      var tipus = "Robots";
      // Runs before the query is built and executed, which read Nom, Inici, Final and the Infos
      // lookup tables.
      ObtenirInformacioGenericaNew(tipus);
      ObtenirLlistaEstatsBD(CrearQuery(torn));
      // Every step below calls First, Last or Max on Estats, and these throw on an empty list, so
      // they only run when rows came back.
      if (Estats.Count > 0)
      {
        // Edges are clipped before any durations are summed, so the statistics stay inside the
        // requested window.
        CorregirEstatsTallats();
        ObtenirColorProductes();
        ObtenirAlarmes();
        ObtenirParades();
        ObtenirProductes();
        ObtenirLlistaCadencia();
        ObtenirEstatsFrequents();
        ObtenirAlarmesFrequents();
        ObtenirProductesAlarmaFrequents();
        ObtenirProductesFrequents();
        ObtenirParadesFrequents();
        // Because the counters accumulate and the first row is 0, the last row's AgafadesTotals is
        // the number of picks in the window.
        CalcularDadesGenerals(
            Estats.ConvertAll(x => (EstatMaquina)x),
            EstatsFrequents.ConvertAll(x => (EstadistiquesEstat)x),
            Estats.Last().AgafadesTotals,
            Cadencies.ConvertAll(x => (Cadencia)x));
        ObtenirOEE();


        // Serialised snapshots of the final lists, taken after all merging and colouring is done.
        EstatsJson = Newtonsoft.Json.JsonConvert.SerializeObject(Estats);
        AlarmesJson = Newtonsoft.Json.JsonConvert.SerializeObject(Alarmes);
        CadenciesJson = Newtonsoft.Json.JsonConvert.SerializeObject(Cadencies);
      }
    }

    /// <summary>
    /// Runs two calculations one after the other on the shared _calculOEE field, so after this call
    /// the field holds the internal calculation, not the general one.
    /// </summary>
    public void ObtenirOEE()
    {
      _calculOEE = new OEE.CalculOEE(ObtenirDadesOEE());
      _calculOEE.CalcularOEE();
      OeeGeneral = _calculOEE.Resultats;

      _calculOEE = new OEE.CalculOEE(ObtenirDadesOEEIntern());
      _calculOEE.CalcularOEEIntern();
      OeeIntern = _calculOEE.Resultats;
    }

    /// <summary>
    /// Times are in seconds except TempsExecute, which sums state 4 durations in minutes. For an 8
    /// h window DuracioTotal is 28800, and TempsDisponible sums the rows whose EstatId is 3, 4, 5
    /// or 6. Rejects are fixed at 0, and the product total is the largest cumulative pick count.
    /// </summary>
    public OEE.DadesCalculOEE ObtenirDadesOEE()
    {
      var dadesCalculOEE = new OEE.DadesCalculOEE();
      dadesCalculOEE.DuracioTotal = (Final - Inici).TotalSeconds;
      dadesCalculOEE.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
      dadesCalculOEE.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
      dadesCalculOEE.NAlarmes = Alarmes.Count();
      dadesCalculOEE.ProductesTotals = Estats.Max(e => e.AgafadesTotals);
      dadesCalculOEE.ProductesRebutjats = 0;
      dadesCalculOEE.CapaitatProductiva = CapacitatProductiva;
      return dadesCalculOEE;
    }

    /// <summary>
    /// Same inputs as ObtenirDadesOEE except for the available time. Here it is the whole window
    /// minus the time spent in state 6. For example, 28800 s total with 1800 s in state 6 gives
    /// 27000 s.
    /// </summary>
    public OEE.DadesCalculOEE ObtenirDadesOEEIntern()
    {
      var dadesCalculOEE = new OEE.DadesCalculOEE();
      dadesCalculOEE.DuracioTotal = (Final - Inici).TotalSeconds;
      dadesCalculOEE.TempsDisponible = dadesCalculOEE.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
      dadesCalculOEE.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
      dadesCalculOEE.NAlarmes = Alarmes.Count();
      dadesCalculOEE.ProductesTotals = Estats.Max(e => e.AgafadesTotals);
      dadesCalculOEE.ProductesRebutjats = 0;
      dadesCalculOEE.CapaitatProductiva = CapacitatProductiva;
      return dadesCalculOEE;
    }

    /// <summary>
    /// Gives colours to the distinct product ids of the window and then overwrites each row's
    /// colour, including the orange placeholder set during loading. The indexer lookup needs every
    /// id, "-" included, to be present in InfosProductes after AssignarColorProducte, or it throws
    /// KeyNotFoundException.
    /// </summary>
    private void ObtenirColorProductes()
    {
      var productes = Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList();
      AssignarColorProducte(productes);
      foreach (var estat in Estats)
      {
        estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
      }
    }

    /// <summary>
    /// Both forms keep any row that touches the window, including rows that straddle its edges;
    /// CorregirEstatsTallats trims those later. SQL Server style 120 is the yyyy-mm-dd hh:mi:ss
    /// layout that the format strings produce. Rows are ordered by Inici because the loader's
    /// counters and the later merges compare each row with the one before it.
    /// </summary>
    private string CrearQuery(int torn)
    {
      if (torn == 0)
      {
        return "SELECT * FROM " + NomTaula() + " WHERE " +
          "(Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR " +
          "Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND " +
          "(Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR " +
          "Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) " +
          "ORDER BY Inici";
      }
      else
      {
        // Gets the shift's start and, through the out parameter, its end; both are compared and
        // written into the query as text.
        var horesTorns = sessio.IntervalTorn(torn, out var fiTorn);
        // The CTE applies the date filter and adds the start time of day as [temps], and the outer
        // query then filters on that. A shift that ends after it starts uses AND. A shift that
        // crosses midnight uses OR: with 22:00–06:00 the filter becomes temps >= 22:00 OR temps <=
        // 06:00.
        return
            "WITH CTE AS (" +
            "SELECT Duracio, Inici, Final, EstatId, InfoId, Magatzem, " +
            "AlarmaId, EnllacVideo, ProducteId, AgafadesTotals, " +
            "cast(Inici as time)[temps] FROM " + NomTaula() + " WHERE " +
            "(Inici >= Convert(datetime, '" +
            Inici.ToString("yyyy-MM-dd HH:mm:ss") +
            "', 120) OR Final >= Convert(datetime, '" +
            Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND " +
            "(Inici <= Convert(datetime, '" +
            Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR " +
            "Final <= Convert(datetime, '" +
            Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))) " +
            "SELECT Duracio, Inici, Final, EstatId, InfoId, Magatzem, " +
            "AlarmaId, EnllacVideo, ProducteId, AgafadesTotals, " +
            "cast(Inici as time)[temps] FROM CTE WHERE [temps] >= '" + horesTorns.ToString() +
            "' " + (horesTorns <= fiTorn ? "AND" : "OR") + " [temps] <= '" + fiTorn.ToString() + "' ORDER BY Inici";
      }
    }

    /// <summary>
    /// The machine name is also the table name. QuoteIdentifier wraps it in square brackets and
    /// doubles any closing bracket, so "R_1" becomes "[R_1]".
    /// </summary>
    private string NomTaula()
    {
      using (var builder = new SqlCommandBuilder())
      {
        return builder.QuoteIdentifier(Nom);
      }
    }

    /// <summary>
    /// Reads rows in query order and appends each to Estats. Each row's counters depend on
    /// Estats.Last(), the row added just before it, so the ORDER BY Inici in the query is required.
    /// </summary>
    private void ObtenirLlistaEstatsBD(string query)
    {
      //Variables per controlar que els productes i paletsTotals no hagin començat per un valor diferent que 0.
      bool primerProducteFixat = false, primerPaletFixat = false;
      // Flag and offset pairs that are set from the first row's raw counter and passed by ref to
      // CalcularProductesTotals for every later row.
      int producteErrorT = 0, paletErrorT = 0;

      using (var connection = new SqlConnection(ConexioStr))
      {
        using (var command = new SqlCommand(query, connection))
        {
          connection.Open();
          var reader = command.ExecuteReader();

          while (reader.Read())
          {
            EstatRobot estatRobot = new EstatRobot
            {
              Inici = (DateTime)reader["Inici"],
              Duracio = (TimeSpan)reader["Duracio"],
              Final = (DateTime)reader["Final"],
              Visible = true,
            };

            // If any cast fails, the fields assigned before it keep their values, the later ones
            // keep their defaults, and AgafadesTotals is forced to 0.
            try
            {
              // EstatId is read from the column as a byte, so the column must hold that type or
              // the cast throws.
              estatRobot.EstatId = Convert.ToInt32((byte)reader["EstatId"]); //efectuar les comparacions del 'switch' amb int i no amb bytes 
              estatRobot.InfoId = (Int16)reader["InfoId"];
              estatRobot.AlarmaId = (Int16)reader["AlarmaId"];
              estatRobot.AgafadesTotals = (int)reader["AgafadesTotals"];
            }
            catch (Exception)
            {
              estatRobot.AgafadesTotals = 0;
            }

            // ProducteId may arrive as int, smallint or text. Any other value, DBNull included,
            // becomes "-", and ObtenirProductes skips rows with that id.
            var id = "-";
            if (reader["ProducteId"] is Int32)
            {
              id = ((Int32)reader["ProducteId"]).ToString();
            }
            else if (reader["ProducteId"] is Int16)
            {
              id = ((Int16)reader["ProducteId"]).ToString();
            }
            else if (reader["ProducteId"] is String)
            {
              id = (String)reader["ProducteId"];
            }
            estatRobot.ProducteId = id;
            // The video link points 30 seconds before the state starts. A start of 10:15:40 on
            // 2024-03-05 gives the suffix 2024;03;05;10;15;10.
            estatRobot.EnllacVideo = EnllacAxxonBase + estatRobot.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

            estatRobot.PaletsTotals = 0;
            if (InfosProductes.ContainsKey(estatRobot.ProducteId))
            {
              estatRobot.Producte = InfosProductes[estatRobot.ProducteId].Nom;
              estatRobot.ColorProducte = InfosProductes[estatRobot.ProducteId].Color;
            }
            else
            {
              //Pot passar que el producte no estigui configurat a l'apartat productes però si que
              //seia un producte existent. En aquest cas el que fem és posar.li de nom el número, com sempre,
              //però per diferenciar-lo posar-li el color taronja. 
              estatRobot.Producte = estatRobot.ProducteId;
              estatRobot.ColorProducte = "orange";
            }

            // After the first row, a row with EstatId 0 carries the previous total forward and
            // counts nothing. Any other state gets a new total, and the difference from the
            // previous row is what it produced.
            if (Estats.Count() > 0)
            {
              if (!estatRobot.EstatId.Equals(0))
              {

                estatRobot.PaletsTotals = CalcularProductesTotals(Estats.Last().PaletsTotals,
                  estatRobot.PaletsTotals, ref primerPaletFixat, ref paletErrorT);

                // For example, a previous total of 120 and a new total of 125 give 5 pallets for
                // this state.
                estatRobot.PaletsFabricatsEstat = estatRobot.PaletsTotals - Estats.Last().PaletsTotals;
              }
              else
              {
                estatRobot.PaletsFabricatsEstat = 0;
                estatRobot.PaletsTotals = Estats.Last().PaletsTotals;
              }
            }
            else
            {
              //Mirem si el primer paletsTotals ha començat per un valor diferent que 0
              if (estatRobot.PaletsTotals > 0)
              {
                // The first row's raw value is kept as the offset, and the row itself is stored as
                // 0 so totals are relative to the start of the window.
                primerPaletFixat = true;
                paletErrorT = estatRobot.PaletsTotals;
              }

              estatRobot.PaletsFabricatsEstat = 0;
              estatRobot.PaletsTotals = 0;
            }

            // Name and colour are only filled for configured state ids; otherwise they stay unset.
            if (InfosEstats.ContainsKey(estatRobot.EstatId))
            {
              estatRobot.Estat = InfosEstats[estatRobot.EstatId].Nom;
              estatRobot.Color = InfosEstats[estatRobot.EstatId].Color;
            }

            if (InfosDescripcions.ContainsKey(estatRobot.InfoId))
            {
              estatRobot.Info = InfosDescripcions[estatRobot.InfoId].Descripcio;
            }

            // The pick counter follows the same three cases as the pallet counter above, with its
            // own flag and offset.
            if (Estats.Count() > 0)
            {
              if (!estatRobot.EstatId.Equals(0))
              {

                estatRobot.AgafadesTotals = CalcularProductesTotals(Estats.Last().AgafadesTotals,
                  estatRobot.AgafadesTotals, ref primerProducteFixat, ref producteErrorT);

                // For example, picks going from 340 to 352 give ProductesFabricatsEstat = 12.
                estatRobot.ProductesFabricatsEstat = estatRobot.AgafadesTotals - Estats.Last().AgafadesTotals;
              }
              else
              {
                estatRobot.ProductesFabricatsEstat = 0;
                estatRobot.AgafadesTotals = Estats.Last().AgafadesTotals;
              }
            }
            else
            {
              //Mirem si el primer torn ha començat per un valor diferent que 0
              if (estatRobot.AgafadesTotals > 0)
              {
                primerProducteFixat = true;
                producteErrorT = estatRobot.AgafadesTotals;
              }

              estatRobot.ProductesFabricatsEstat = 0;
              estatRobot.AgafadesTotals = 0;
            }
            // Added only after both counters are computed, because the next row reads this one
            // through Estats.Last().
            Estats.Add(estatRobot);
          }
        }
      }
    }

    /// <summary>
    /// The query can return a first row that starts before Inici and a last row that ends after
    /// Final. Only these two rows are clipped, and their Duracio is recomputed. For example, a
    /// first row from 05:50 to 06:20 in a window starting at 06:00 becomes 06:00 to 06:20, lasting
    /// 20 min.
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
    /// Sums the time of each EstatId and expresses it as a share of the span from the earliest
    /// start to the latest end. For example, 2 h in a state over an 8 h span gives 25. Ids with no
    /// configuration get an empty name and no colour.
    /// </summary>
    private void ObtenirEstatsFrequents()
    {
      var temps = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);
      var estatsAgrupats = Estats.GroupBy(e => e.EstatId);

      foreach (var estatAgrupat in estatsAgrupats)
      {
        var estat = new EstadistiquesEstat
        {
          Duracio = TimeSpan.FromSeconds(estatAgrupat.Sum(e => e.Duracio.TotalSeconds)),
          EstatId = estatAgrupat.Key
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
        estat.Percentatge = ((estat.Duracio.TotalMilliseconds / temps.TotalMilliseconds) * 100);
        estat.Percentatge = Math.Round(estat.Percentatge, 2);
        EstatsFrequents.Add(estat);
      }
      // Keeps only the six states with the largest share.
      EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();

    }

    /// <summary>
    /// Builds product runs from the rows in state 4 that have a known product id. The machine name
    /// is the text after the first '_' in Nom, so Nom must contain at least one '_' or indexing [1]
    /// throws.
    /// </summary>
    private void ObtenirProductes()
    {
      var separadorNom1 = Nom.Split('_');
      var nommaquina = separadorNom1[1].Trim();

      var nouEstat = Estats.Where(e => e.EstatId == 4).Where(e => e.ProducteId != "-").ToList();
      var productantOriginal = "-";
      var productantTotals = 0;
      var ultiProducteComprovat = "-";
      var ultimTotals = 0;

      // productantOriginal and productantTotals describe the entry currently open;
      // ultiProducteComprovat and ultimTotals record the last row merged into it.
      for (Int32 i = 0; i < nouEstat.Count(); i++)
      {
        Producte producte = new Producte
        {
          NomMaquina = nommaquina,
          NomMaquina2 = nommaquina,
          ProducteId = nouEstat[i].ProducteId,
          Inici = nouEstat[i].Inici,
          Duracio = nouEstat[i].Duracio,
          Final = nouEstat[i].Final,
          PaletsTotals = nouEstat[i].AgafadesTotals,
        };

        // A row joins the open entry only if it has the same product and starts exactly where that
        // entry ended. Its count becomes the row's cumulative total minus the total when the entry
        // opened: opened at 100, a row at 130 gives 30. The first row cannot merge, because
        // productantOriginal starts as "-" and those rows were filtered out, so Last() is never
        // called on an empty list.
        if (producte.ProducteId == productantOriginal && Productes.Last().Final == producte.Inici)
        {
          Productes.Last().Final = producte.Final;
          Productes.Last().PaletsTotals = producte.PaletsTotals - productantTotals;
          Productes.Last().Duracio = Productes.Last().Duracio + producte.Duracio;
          ultiProducteComprovat = producte.ProducteId;
          ultimTotals = producte.PaletsTotals;
        }
        else
        {
          // When a new entry opens and the last merged product matches the entry being closed,
          // that entry's count is reset to this row's cumulative total minus its opening total.
          // Otherwise it keeps the cumulative value copied from its first row.
          if (ultiProducteComprovat == productantOriginal && Productes.Count() > 0)
          {
            Productes.Last().PaletsTotals = producte.PaletsTotals - productantTotals;
          }

          // Opens a new entry and records the total at its start, which later merges subtract
          // from.
          productantOriginal = producte.ProducteId;
          productantTotals = producte.PaletsTotals;
          Productes.Add(producte);
        }
      }
    }

    /// <summary>
    /// Groups product runs by product, summing their duration and pallet counts. The result is
    /// neither sorted nor truncated.
    /// </summary>
    private void ObtenirProductesFrequents()
    {
      var producesAgrupats = Productes.GroupBy(a => a.ProducteId);

      foreach (var producteAgrupat in producesAgrupats)
      {
        var productes = producteAgrupat.ToList();
        var producte = new EstadistiquesProducte
        {
          ProducteId = producteAgrupat.Key
        };
        if (InfosProductes.ContainsKey(producte.ProducteId))
        {
          producte.Descripcio = InfosProductes[producte.ProducteId].Nom;
          producte.Quantitat = InfosProductes[producte.ProducteId].Quantitat;
        }
        TimeSpan durada = TimeSpan.Zero;
        int palets = 0;
        foreach (var p in productes)
        {
          durada += p.Duracio;
          palets += p.PaletsTotals;
        }
        producte.Duracio = durada;
        // Quantitat ends up as the number of runs, replacing the configured quantity read above.
        // The share is of all runs: 3 runs out of 12 gives 25.
        producte.Quantitat = productes.Count();
        producte.Percentatge = Math.Round(((double)producte.Quantitat / (double)Productes.Count()) * 100, 2);
        producte.PaletsTotals = palets;
        ProductesFrequents.Add(producte);
      }
    }

    /// <summary>
    /// Turns the rows with a nonzero AlarmaId into alarms, with the video link 10 s before the
    /// start. Contiguous rows with the same id merge into one alarm. ultimaAlarmaId starts at 0 and
    /// the filtered ids are never 0, so the first alarm cannot merge, and Last() is never reached
    /// on an empty list.
    /// </summary>
    private void ObtenirAlarmes()
    {
      var alarmes = Estats.Where(e => e.AlarmaId != 0);
      var ultimaAlarmaId = 0;
      foreach (var alarma in alarmes)
      {
        var nouAlarma = new Alarma
        {
          AlarmaId = alarma.AlarmaId,
          Inici = alarma.Inici,
          Duracio = alarma.Duracio,
          Final = alarma.Final,
          EnllacVideo = EnllacAxxonBase + alarma.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"),
          Visible = true,
          ProducteId = alarma.ProducteId,
          Producte = alarma.Producte,
        };
        // Merging needs the same id and an exact time join. The merged alarm keeps the
        // description, product and link of its first row.
        if (nouAlarma.AlarmaId == ultimaAlarmaId && Alarmes.Last().Final == nouAlarma.Inici)
        {
          Alarmes.Last().Final = nouAlarma.Final;
          Alarmes.Last().Duracio = Alarmes.Last().Duracio + nouAlarma.Duracio;
        }
        else
        {
          ultimaAlarmaId = nouAlarma.AlarmaId;
          if (InfosAlarmes.ContainsKey(nouAlarma.AlarmaId))
          {
            nouAlarma.Descripcio = InfosAlarmes[nouAlarma.AlarmaId].Nom;
          }
          Alarmes.Add(nouAlarma);
        }
      }
    }

    /// <summary>
    /// Same merging scheme as ObtenirAlarmes, applied to the rows whose InfoId is 60, 61 or 62.
    /// ultimaParadaId starts at 0, which none of these ids equal, so the first stop always opens a
    /// new entry.
    /// </summary>
    private void ObtenirParades()
    {
      var parades = Estats.Where(e => e.InfoId == 60 || e.InfoId == 61 || e.InfoId == 62);
      var ultimaParadaId = 0;
      foreach (var parada in parades)
      {
        var novaParada = new Parada
        {
          ParadaId = parada.InfoId,
          Inici = parada.Inici,
          Duracio = parada.Duracio,
          Final = parada.Final,
          EnllacVideo = EnllacAxxonBase + parada.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"),
          Visible = true,
          ProducteId = parada.ProducteId,
          Producte = parada.Producte,
        };
        if (novaParada.ParadaId == ultimaParadaId && Parades.Last().Final == novaParada.Inici)
        {
          Parades.Last().Final = novaParada.Final;
          Parades.Last().Duracio = Parades.Last().Duracio + novaParada.Duracio;
        }
        else
        {
          ultimaParadaId = novaParada.ParadaId;
          if (InfosDescripcions.ContainsKey(novaParada.ParadaId))
          {
            novaParada.Descripcio = InfosDescripcions[novaParada.ParadaId].Descripcio;
          }
          Parades.Add(novaParada);
        }
      }
    }

    /// <summary>
    /// For each stop id this records how many merged stops there were and their total time.
    /// Percentatge is the share of the stop count, and PercentatgeDuracio is the share of total
    /// stop time. PercentatgeDuracio needs the full total, which is only known once the first loop
    /// has finished. For example, 30 min out of 120 min of stops gives 25.
    /// </summary>
    private void ObtenirParadesFrequents()
    {
      var paradesAgrupats = Parades.GroupBy(a => a.ParadaId);
      TimeSpan duradaTotal = new TimeSpan();
      foreach (var paradaAgrupat in paradesAgrupats)
      {
        var parades = paradaAgrupat.ToList();
        TimeSpan duradaParada = new TimeSpan();
        foreach (var p in parades)
        {
          duradaParada += p.Duracio;
        }
        duradaTotal += duradaParada;
        var paradaF = new EstadistiquesParada
        {
          ParadaId = paradaAgrupat.Key
        };
        if (InfosDescripcions.ContainsKey(paradaF.ParadaId))
        {
          paradaF.Descripcio = InfosDescripcions[paradaF.ParadaId].Descripcio;
          // The description is stored in both Descripcio and Estat.
          paradaF.Estat = InfosDescripcions[paradaF.ParadaId].Descripcio;
        }
        
        paradaF.Duracio = duradaParada;
        paradaF.Quantitat = parades.Count();
        paradaF.Percentatge = Math.Round(((double)paradaF.Quantitat / (double)Parades.Count()) * 100, 2);
        ParadesFrequents.Add(paradaF);
      }
      if(ParadesFrequents.Count() > 0)
      {
        // Sorted by the count share, not the time share.
        ParadesFrequents = ParadesFrequents.OrderByDescending(a => a.Percentatge).ToList();
      }
      foreach (EstadistiquesParada p in ParadesFrequents)
      {
        p.PercentatgeDuracio = Math.Round((p.Duracio.TotalSeconds / duradaTotal.TotalSeconds) * 100, 2);
      }

      if (ParadesFrequents.Count() > 0)
      {
        ParadesFrequents = ParadesFrequents.OrderByDescending(a => a.Percentatge).ToList();
      }
    }

    /// <summary>
    /// Groups the merged alarms by product and records each product's alarm count, total alarm time
    /// and share of all alarms. For example, 5 of 20 alarms gives 25. Alarmes already holds only
    /// nonzero ids, so the filter drops nothing.
    /// </summary>
    private void ObtenirProductesAlarmaFrequents()
    {
      var producteAlarmaAgrupat = Alarmes.Where(a => a.AlarmaId != 0).GroupBy(a => a.ProducteId);

      foreach (var producteAgrupat in producteAlarmaAgrupat)
      {
        var alarmes = producteAgrupat.ToList();
        var producte = new EstadistiquesProducte
        {
          ProducteId = producteAgrupat.Key
        };
        if (InfosProductes.ContainsKey(producte.ProducteId))
        {
          producte.Descripcio = InfosProductes[producte.ProducteId].Nom;
          producte.Quantitat = InfosProductes[producte.ProducteId].Quantitat;
        }
        TimeSpan durada = TimeSpan.Zero;

        foreach (var a in alarmes)
        {
          durada += a.Duracio;
        }
        producte.maquina = Nom;
        producte.Duracio = durada;
        producte.Quantitat = alarmes.Count();
        producte.Percentatge = Math.Round(((double)producte.Quantitat / (double)Alarmes.Count()) * 100, 2);
        ProductesAlarmaFrequents.Add(producte);
      }
    }

    /// <summary>
    /// Counts alarms by id and keeps the six most frequent. Each gets a colour by rank from
    /// LlistaColorsAlarmes, which needs at least six entries. When there are more than six ids, an
    /// extra entry with id 0 gathers the rest; no real alarm uses 0, so it cannot clash.
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
      var alarmesAgrupats = Alarmes.GroupBy(a => a.AlarmaId);

      foreach (var alarmaAgrupat in alarmesAgrupats)
      {
        var alarmes = alarmaAgrupat.ToList();
        var alarma = new EstadistiquesAlarma
        {
          AlarmaId = alarmaAgrupat.Key
        };
        if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
        {
          alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
          alarma.Estat = InfosAlarmes[alarma.AlarmaId].Component;
        }
        
        alarma.Quantitat = alarmes.Count();
        alarma.Percentatge = Math.Round(((double)alarma.Quantitat / (double)Alarmes.Count()) * 100, 2);
        AlarmesFrequents.Add(alarma);
      }
      if (AlarmesFrequents.Count() > 0)
      {
        AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();
      
        for(int x = 0; x < AlarmesFrequents.Count(); x++)
        {
          AlarmesFrequents[x].Color = IoT_Web.Constants.LlistaColorsAlarmes[x];
        }
        // The grouping is evaluated again here to count the distinct ids before truncation.
        if(alarmesAgrupats.Count() > 6)
        {
          // The remainder is worked out from the rounded shares. For example, with 50 alarms where
          // the top six hold 40 and 80, the extra entry gets 10 and 20.
          var t = new EstadistiquesAlarma
          {
            AlarmaId = 0,
            Descripcio = "*" + Recursos.Idioma.Altres,
            Estat = "Altres",
            Color = "red",
            Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
            Percentatge = Math.Round((100 - AlarmesFrequents.Sum(e => e.Percentatge)), 2),
          };
          AlarmesFrequents.Add(t);
        }
      }
    }

    /// <summary>
    /// Builds an A4 report in memory and saves it through CreadorPDF.GuardarPDF. It needs a prior
    /// ObtenirInfoMaquina with rows, since it calls Estats.Last(). Sections are drawn in a fixed
    /// order, and currentPosition, passed by ref, carries the vertical position from one section to
    /// the next. The page numbers in CrearIndex assume this order.
    /// </summary>
    public void GenerarPDF()
    {
      var settingsCtrl = new Controllers.Settings.SettingsController();

      // Create output PDF and set its properties
      MemoryStream output = new MemoryStream();
      iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);

      var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, output);


      var duradaProduccio = Final - Inici;
      // A span of 1 day, 2 h, 3 min and 4 s becomes "1d 2h 3m 4s".
      var duradaProduccioString = duradaProduccio.Days + "d " +
                                      duradaProduccio.Hours + "h " +
                                      duradaProduccio.Minutes + "m " +
                                      duradaProduccio.Seconds + "s";

      // CreadorPDF receives the state, alarm and frequency lists before any section is drawn.
      CreadorPDF = new CreadorPDF(
                   Estats.ConvertAll(x => (EstatMaquina)x),
                   Alarmes.ConvertAll(x => (Alarma)x),
                   EstatsFrequents,
                   AlarmesFrequents,
                   settingsCtrl.ObtenirFabrica(), duradaProduccioString, DadesGeneriques);

      // A single cadence line chart; the (int) cast drops the decimals of each value.
      var lchart = new List<CreadorPDF.Linechart>();
      lchart.Add(new CreadorPDF.Linechart
      {
        TitolGrafica = Recursos.Idioma.Cadencia,
        LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart
        {
          Inici = e.Inici,
          Final = e.Final,
          Duracio = e.Duracio,
          Valor = (int)e.Valor,
        }).ToList()
      });

      // Open must come before content is added and before drawing through DirectContent.
      document.Open();

      document.AddAuthor("Drabetec");

      var cb = writer.DirectContent;
      CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), duradaProduccioString, settingsCtrl.ObtenirFabrica());

      CrearIndex(document, cb, writer);

      CreadorPDF.AddLogoText(document, Inici, Final, duradaProduccioString, cb, writer);

      var duradaTotalProduccio = duradaProduccio.TotalMilliseconds;

      // PDF coordinates are in points measured up from the bottom edge, and an A4 page is about
      // 842 points high. The title goes at y 730, centred on x 290 (the page is about 595 wide),
      // and sections start below it at 700.
      var currentPosition = 700f;

      cb.SetRGBColorFill(0, 0, 0);
      cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);
      cb.BeginText();
      cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
      cb.EndText();

      // The same value is passed to every time-axis chart and table below.
      var grafiquesHoresAlarmes = CreadorPDF.GetDateTimePairs(Inici, Final, 10);
      // Passes the window's total picks (the last row's cumulative count), the number of state 5
      // rows (rows, not time) and both OEE results.
      CreadorPDF.AddDadesTable(document, Inici, Final, ref currentPosition, cb, duradaProduccioString,
          Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().AgafadesTotals, Estats.Where(e => e.EstatId == 5).Count(),
          Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

      // Bars are coloured by product here: each row's ColorProducte is copied into Color.
      CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina
      {
        Inici = e.Inici,
        Duracio = e.Duracio,
        Final = e.Final,
        Color = e.ColorProducte,
        ProducteId = e.ProducteId,
        Estat = e.Estat,
        EstatId = e.EstatId
      }).ToList(), document, Inici, Final, duradaProduccioString, duradaTotalProduccio, ref currentPosition, grafiquesHoresAlarmes,
      cb, Recursos.Idioma.Mosaic, writer);

      foreach (var lc in lchart)
      {
        CreadorPDF.AddLinechart(document, lc.LlistaLinechart, Inici, Final, duradaProduccioString, true, false, false,
            duradaTotalProduccio, ref currentPosition, grafiquesHoresAlarmes, cb, lc.TitolGrafica, writer);
      }

      // Unlike the product chart above, this overload gets no state list.
      CreadorPDF.AddBarchart(document, Inici, Final, duradaProduccioString, duradaTotalProduccio, ref currentPosition, grafiquesHoresAlarmes,
          cb, Recursos.Idioma.MaquinaEstats, writer);
      CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat
      {
        Estat = e.Estat,
        EstatId = e.EstatId,
        Duracio = e.Duracio,
        Color = e.Color,
        Percentatge = e.Percentatge,
      }).ToList(), document, Inici, Final, duradaProduccioString, ref currentPosition, cb, Recursos.Idioma.PercentatgeEstats, writer);
      CreadorPDF.AddAlarmeschart(document, Inici, Final, duradaTotalProduccio, ref currentPosition, grafiquesHoresAlarmes,
          cb, duradaProduccioString, Recursos.Idioma.GraficaAlarmes, writer);
      CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma
      {
        Estat = e.Estat,
        Descripcio = e.Descripcio,
        AlarmaId = e.AlarmaId,
        Color = e.Color,
        Percentatge = e.Percentatge,
        Quantitat = e.Quantitat,
      }).ToList(), document, Inici, Final, duradaProduccioString, ref currentPosition, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
      CreadorPDF.AddAlarmesTable(document, Inici, Final, ref currentPosition, cb, duradaProduccioString,
                    Recursos.Idioma.LlistatAlarmes, writer);
      // Close writes the end of the PDF, so it must come before reading the bytes.
      // MemoryStream.ToArray still works if the writer has closed the stream.
      document.Close();

      byte[] bytes = output.ToArray();

      CreadorPDF.GuardarPDF(bytes, NomTraduit, Inici.ToString(), Final.ToString());

    }

    /// <summary>
    /// Same report as GenerarPDF, but it returns the bytes instead of saving them. It also titles
    /// the first chart with Recursos.Idioma.Producte and adds two spacing calls before the states
    /// chart and the alarm chart.
    /// </summary>
    public byte[] GenerarPDFAPI()
    {
      var settingsCtrl = new Controllers.Settings.SettingsController();

      // Create output PDF and set its properties
      MemoryStream output = new MemoryStream();
      iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);

      var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, output);


      var duradaProduccio = Final - Inici;
      var duradaProduccioString = duradaProduccio.Days + "d " +
                                      duradaProduccio.Hours + "h " +
                                      duradaProduccio.Minutes + "m " +
                                      duradaProduccio.Seconds + "s";

      CreadorPDF = new CreadorPDF(
                   Estats.ConvertAll(x => (EstatMaquina)x),
                   Alarmes.ConvertAll(x => (Alarma)x),
                   EstatsFrequents,
                   AlarmesFrequents,
                   settingsCtrl.ObtenirFabrica(), duradaProduccioString, DadesGeneriques);

      var lchart = new List<CreadorPDF.Linechart>();
      lchart.Add(new CreadorPDF.Linechart
      {
        TitolGrafica = Recursos.Idioma.Cadencia,
        LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart
        {
          Inici = e.Inici,
          Final = e.Final,
          Duracio = e.Duracio,
          Valor = (int)e.Valor,
        }).ToList()
      });

      document.Open();

      document.AddAuthor("Drabetec");

      var cb = writer.DirectContent;
      CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), duradaProduccioString, settingsCtrl.ObtenirFabrica());

      CrearIndex(document, cb, writer);

      CreadorPDF.AddLogoText(document, Inici, Final, duradaProduccioString, cb, writer);

      var duradaTotalProduccio = duradaProduccio.TotalMilliseconds;

      var currentPosition = 700f;

      cb.SetRGBColorFill(0, 0, 0);
      cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);
      cb.BeginText();
      cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
      cb.EndText();

      var grafiquesHoresAlarmes = CreadorPDF.GetDateTimePairs(Inici, Final, 10);
      CreadorPDF.AddDadesTable(document, Inici, Final, ref currentPosition, cb, duradaProduccioString,
          Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().AgafadesTotals, Estats.Where(e => e.EstatId == 5).Count(),
          Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

      CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina
      {
        Inici = e.Inici,
        Duracio = e.Duracio,
        Final = e.Final,
        Color = e.ColorProducte,
        ProducteId = e.ProducteId,
        Estat = e.Estat,
        EstatId = e.EstatId
      }).ToList(), document, Inici, Final, duradaProduccioString, duradaTotalProduccio, ref currentPosition, grafiquesHoresAlarmes,
      cb, Recursos.Idioma.Producte, writer);

      foreach (var lc in lchart)
      {
        CreadorPDF.AddLinechart(document, lc.LlistaLinechart, Inici, Final, duradaProduccioString, true, false, false,
            duradaTotalProduccio, ref currentPosition, grafiquesHoresAlarmes, cb, lc.TitolGrafica, writer);
      }

      // Spacing inserted after the cadence chart and before the states chart.
      CreadorPDF.AddEmptySpace(document, Inici, Final, duradaProduccioString, ref currentPosition, grafiquesHoresAlarmes, cb, writer);

      CreadorPDF.AddBarchart(document, Inici, Final, duradaProduccioString, duradaTotalProduccio, ref currentPosition, grafiquesHoresAlarmes,
          cb, Recursos.Idioma.MaquinaEstats, writer);

      CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat
      {
        Estat = e.Estat,
        EstatId = e.EstatId,
        Duracio = e.Duracio,
        Color = e.Color,
        Percentatge = e.Percentatge,
      }).ToList(), document, Inici, Final, duradaProduccioString, ref currentPosition, cb, Recursos.Idioma.PercentatgeEstats, writer);

      // A second spacing call, placed just before the alarm chart.
      CreadorPDF.AddEmptySpaceMXP(document, Inici, Final, duradaProduccioString, ref currentPosition, grafiquesHoresAlarmes, cb, writer);

      CreadorPDF.AddAlarmeschart(document, Inici, Final, duradaTotalProduccio, ref currentPosition, grafiquesHoresAlarmes,
          cb, duradaProduccioString, Recursos.Idioma.GraficaAlarmes, writer);

      CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma
      {
        Estat = e.Estat,
        Descripcio = e.Descripcio,
        AlarmaId = e.AlarmaId,
        Color = e.Color,
        Percentatge = e.Percentatge,
        Quantitat = e.Quantitat,
      }).ToList(), document, Inici, Final, duradaProduccioString, ref currentPosition, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

      CreadorPDF.AddAlarmesTable(document, Inici, Final, ref currentPosition, cb, duradaProduccioString,
                    Recursos.Idioma.LlistatAlarmes, writer);
      document.Close();

      // Close has already completed the PDF, so these bytes are the whole document.
      return output.ToArray();

    }

    /// <summary>
    /// Draws the index page. Eight line breaks push the flowing text below the heading, and each
    /// entry moves posicio down by ref. Entries are grouped by page: the summary on 3, mosaic,
    /// cadence and states on 4, the state and alarm charts on 5, and the alarm list on 6. Changing
    /// the section order in either PDF method means updating these numbers. NewPage makes the
    /// report start on a fresh page.
    /// </summary>
    private void CrearIndex(iTextSharp.text.Document doc, iTextSharp.text.pdf.PdfContentByte cb, iTextSharp.text.pdf.PdfWriter writer)
    {
      //Com comencen a comptar les paguines és una mica pesat, afegeixo el valor tres dels títols donat que sinó apareixen 1 posició amunt
      int paguina = 3;
      CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);
      var posicio = 645.00f;
      for (Int32 i = 0; i < 8; i++)
      {
        CreadorPDF.AfegirSaltLinia(doc);
      }
      CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref posicio, paguina, writer);
      paguina = paguina + 1;
      CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Mosaic, ref posicio, paguina, writer);
      CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref posicio, paguina, writer);
      CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref posicio, paguina, writer);
      paguina = paguina + 1;
      CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref posicio, paguina, writer);
      CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref posicio, paguina, writer);
      CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref posicio, paguina, writer);
      paguina = paguina + 1;
      CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref posicio, paguina, writer);
      doc.NewPage();
    }

    /// <summary>
    /// Never reads this instance's data; all the work happens on a new Robot covering the last 24
    /// hours, with the current and previous intervals set the same. The summary starts as all zeros
    /// and false, and it is only filled when ObtenirIntervalDB reports data newer than one day.
    /// Otherwise the defaults come back without a video link.
    /// </summary>
    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
      var maquina = new Robot()
      {
        Nom = nomMaquina,
        IniciStr = DateTime.Now.AddDays(-1).ToString(),
        FinalStr = DateTime.Now.ToString(),
        IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
        FinalAnteriorStr = DateTime.Now.ToString(),
        TipusMaquina = "Robot",
        IdMaquina = idMaquina,
      };
      InformacioMaquina24Hores informacioMaquina =
          new InformacioMaquina24Hores()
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
            Estat = ""
          };

      maquina.ObtenirIntervalDB();
      if (maquina.DataMaxima > DateTime.Now.AddDays(-1))
      {
        // Shift 0 loads the whole day without time-of-day filtering.
        maquina.ObtenirInfoMaquina(0);

        if (maquina.Estats.Count() > 0)
        {
          // Exactly one state flag is true, chosen by the last row's EstatId from 0 to 7. For
          // example, EstatId 5 sets only CanviDeFormat. Cadence is the average of the interval
          // values, and the product total is the highest cumulative pick count.
          informacioMaquina = new InformacioMaquina24Hores()
          {
            Nom = maquina.Nom,
            Cadencia = maquina.Cadencies.Average(c => c.Valor),
            ProductesTotals = maquina.Estats.Max(e => e.AgafadesTotals),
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
        else
        {
          // With no rows, only the video link is set, pointing at the current time.
          informacioMaquina.UrlAxxon = maquina.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
        }
        // Counts the merged alarms, so contiguous rows with the same alarm count once.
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
}

/*
 * Loads the sub-machines attached to a palletizer from the CFG_SubMaquines table and summarizes
 * their alarms and states for display. For each kind of sub-machine, a public method queries the
 * rows with one Tipus value and passes each row to a private builder. The builder names the
 * object, loads its data interval, picks a reporting window and loads its machine info. The Filtre
 * is passed by ref through every builder and replaced after each row, so each sub-machine starts
 * from the window the previous one ended with, and the caller gets back the last one's window. The
 * totals methods turn a built list into per-machine alarm counts and state durations, each
 * expressed as a percentage of the group total.
 */
using IoT_Web.InfoSessio;
using IoT_Web.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using IoT_Web;
using IoT_Web.Maquines;

    public partial class Paletitzador : Maquina
    {
        #region Robots
        /// <summary>
        /// Creates a list of Robots according to palletizer id
        /// </summary>
        /// <param name="idMaquina">Palletizer id</param>
        /// <param name="nomMaquina">Palletizer's name</param>
        /// <param name="filtre">Filter to create the dates</param>
        /// <param name="inici">Start</param>
        /// <param name="final">End</param>
        public static List<Robot> ObtenirRobots(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
        {
            List<Robot> robots = new List<Robot>();
            // Selects every column of the sub-machine rows whose MaquinaMXP is this palletizer and
            // whose Tipus is 5; the id is inserted into the text with string.Format.
            string cmdText = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaMXP = {0} AND Tipus = 5;", idMaquina);
            using (SqlConnection conn = new SqlConnection(Sessio.GetConnexio()))
            using (SqlCommand cmd = new SqlCommand(cmdText, conn))
            {
                conn.Open();
                // Rows are consumed while the connection is still open, and the using blocks close
                // it only after the loop, so every robot is built inside them.
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // filtre goes by ref, so the window this robot ends up with becomes the
                    // starting window for the next row, and the caller sees the window of the last
                    // robot read.
                    Robot r = ObtenirRobot(reader, nomMaquina, ref filtre, inici, final, check);
                    if (r != null)
                        robots.Add(r);
                }
            }

            // An empty list comes back when the palletizer has no rows of this type, and filtre is
            // then left untouched.
            return robots;
        }

        /// <summary>
        /// Builds one Robot from the current reader row, settles its time window in one of three
        /// ways, loads its info when a window was chosen, and finally writes that window back into
        /// filtre.
        /// </summary>
        private static Robot ObtenirRobot(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check)
        {
            // The robot starts with all four window strings copied from filtre; its name is the
            // palletizer name, an underscore and the row's Nom, so palletizer P1 with row name R2
            // gives P1_R2.
            Robot robot = new Robot()
            {
                IdMaquina = (int)reader["Id"],
                Nom = nomMaquina + "_" + (string)reader["Nom"],
                IniciStr = filtre.inici,
                FinalStr = filtre.final,
                IniciAnteriorStr = filtre.iniciAnterior,
                FinalAnteriorStr = filtre.finalAnterior,
                TipusMaquina = "Robot"
            };
            // Runs before any branch, ahead of the DataMaxima and DataMinima reads below.
            robot.ObtenirIntervalDB();
            // With check set, the window taken from filtre is kept, ComprovarInterval is applied
            // to the robot, and info is loaded for the filter's shift; the explicit inici and
            // final arguments are ignored on this path.
            if (check)
            {
                robot.ComprovarInterval();
                robot.ObtenirInfoMaquina(filtre.torn);
            }
            else
            {
                // When DataMaxima still holds default(DateTime) after the interval load, no info
                // is loaded and the robot keeps the window strings copied from filtre.
                if (robot.DataMaxima != default(DateTime))
                {
                    // Explicit bounds are used only when both are non-empty; if just one is given,
                    // the else branch below runs and both are ignored. The previous window always
                    // becomes the whole DataMinima to DataMaxima range here.
                    if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                    {
                        robot.FinalStr = final;
                        robot.IniciStr = inici;
                        robot.IniciAnteriorStr = robot.DataMinima.ToString();
                        robot.FinalAnteriorStr = robot.DataMaxima.ToString();
                        robot.ObtenirInfoMaquina(filtre.torn);
                    }
                    else
                    {
                        // With no explicit bounds, the window ends at DataMaxima and starts one
                        // day before the robot's Final value; if Final is time T, the window runs
                        // from T minus 24 hours to T.
                        robot.FinalStr = robot.DataMaxima.ToString();
                        robot.IniciStr = robot.Final.AddDays(-1).ToString();
                        robot.IniciAnteriorStr = robot.DataMinima.ToString();
                        robot.FinalAnteriorStr = robot.DataMaxima.ToString();
                        robot.ObtenirInfoMaquina(filtre.torn);
                    }
                }
            }
            // Each string is parsed and formatted again under the current culture, so filtre
            // always ends up holding DateTime.ToString text. A string that DateTime.Parse cannot
            // read throws FormatException here, and the shift (torn) is carried over unchanged.
            filtre = new Filtre(DateTime.Parse(robot.IniciStr).ToString(), DateTime.Parse(robot.FinalStr).ToString(), DateTime.Parse(robot.IniciAnteriorStr).ToString(), DateTime.Parse(robot.FinalAnteriorStr).ToString(), filtre.torn);
            return robot;
        }


        /// <summary>
        /// Creates an object that contains quant, duration and percentage of alarms from several robots
        /// </summary>
        /// <param name="Robots">List of robots</param>
        /// <returns>Object that contains quant, duration and percentage of alarms</returns>
        public static List<AlarmesTotals> ObtenirAlarmesTotalsRobots(List<Robot> Robots)
        {
            List<AlarmesTotals> AlarmesTotals = new List<AlarmesTotals>();
            // Holds the total alarm count over all robots; it is a double, so the division below
            // is floating point rather than integer division.
            double alarmesquantall = 0;
            foreach (Robot robot in Robots)
            {
                alarmesquantall += robot.Alarmes.Count();
            }
            // i counts robots, so the n-th robot takes entry n of its own LlistaColorsAlarmes;
            // each robot's list must have more entries than that robot's position in Robots.
            int i = 0;
            foreach (Robot robot in Robots)
            {
                // Example: robots with 3 and 1 alarms give a total of 4, so their shares are 75
                // and 25 percent, each rounded to two decimals.
                AlarmesTotals alarmes = new AlarmesTotals()
                {
                    Nom = robot.NomTraduit,
                    NumAlarmesTotals = robot.Alarmes.Count(),
                    Percentatge = Math.Round(robot.Alarmes.Count() / alarmesquantall * 100, 2),
                    Color = robot.LlistaColorsAlarmes[i]
                };
                // With no alarms on any robot the division is 0/0, which yields NaN instead of
                // throwing; that share is stored as 0.
                if (double.IsNaN(alarmes.Percentatge))
                {
                    alarmes.Percentatge = 0;
                }
                AlarmesTotals.Add(alarmes);
                i++;
            }
            return AlarmesTotals;
        }
        /// <summary>
        /// Creates an object that contains duration and percentage of states from several robots
        /// </summary>
        /// <param name="Robots">List of robots</param>
        /// <returns>Object that contains duration and percentage of states</returns>
        public static List<EstatsTotals> ObtenirEstatsTotalsRobots(List<Robot> Robots)
        {
            List<EstatsTotals> EstatsTotals = new List<EstatsTotals>();
            // Sums, in milliseconds, only the state records with EstatId 4 across all robots.
            double EstatsDuracioTotal = 0;
            foreach (Robot robot in Robots)
            {
                foreach (EstadistiquesEstat EstatActual in robot.EstatsFrequents)
                {
                    if (EstatActual.EstatId == 4)
                    {
                        EstatsDuracioTotal += EstatActual.Duracio.TotalMilliseconds;
                    }
                }
            }
            // One entry is emitted per EstatId 4 record, so a robot with several such records
            // yields several entries and a robot with none yields none; i counts emitted entries,
            // not robots, and indexes the current robot's LlistaColorsEstats.
            int i = 0;
            foreach (Robot robot in Robots)
            {
                foreach (EstadistiquesEstat EstatActual in robot.EstatsFrequents)
                {
                    if (EstatActual.EstatId == 4)
                    {
                        // Example: EstatId 4 records of 30 and 90 minutes total 120 minutes,
                        // giving shares of 25 and 75 percent.
                        EstatsTotals estats = new EstatsTotals()
                        {
                            Nom = robot.NomTraduit,
                            Duracio = EstatActual.Duracio,
                            Percentatge = Math.Round((double)EstatActual.Duracio.TotalMilliseconds / EstatsDuracioTotal * 100, 2),
                            Color = robot.LlistaColorsEstats[i]
                        };
                        EstatsTotals.Add(estats);
                        i++;
                    }
                }
            }
            return EstatsTotals;
        }

        #endregion




        #region Entrades

        /// <summary>
        /// Builds an entry the same way ObtenirRobot builds a robot, except that the row also
        /// supplies MaquinaVia and the via's name becomes part of the entry's name.
        /// </summary>
        private static Entrada ObtenirEntrada(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check)
        {
            Entrada Entrada = new Entrada()
            {
                IdMaquina = (int)reader["Id"],
                Nom = (string)reader["Nom"],
                IniciStr = filtre.inici,
                FinalStr = filtre.final,
                IniciAnteriorStr = filtre.iniciAnterior,
                FinalAnteriorStr = filtre.finalAnterior,
                TipusMaquina = "Entrada",
                IdVia = (int)reader["MaquinaVia"]
            };
            // The via name is looked up from IdVia and stored both in NomVia and inside Nom, which
            // takes the form palletizer_via_rowname.
            string nomVia = ObtenirNomVia(Entrada.IdVia);
            Entrada.NomVia = nomVia;
            Entrada.Nom = nomMaquina + "_" + nomVia + "_" + Entrada.Nom;
            // Nom already has its composed form when the interval is loaded.
            Entrada.ObtenirIntervalDB();
            if (check)
            {
                Entrada.ComprovarInterval();
                Entrada.ObtenirInfoMaquina(filtre.torn);
            }
            else
            {
                if (Entrada.DataMaxima != default(DateTime))
                {
                    // Explicit bounds replace the current window only when both strings are
                    // non-empty; the previous window becomes the entry's whole DataMinima to
                    // DataMaxima range.
                    if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                    {
                        Entrada.FinalStr = final;
                        Entrada.IniciStr = inici;
                        Entrada.IniciAnteriorStr = Entrada.DataMinima.ToString();
                        Entrada.FinalAnteriorStr = Entrada.DataMaxima.ToString();
                        Entrada.ObtenirInfoMaquina(filtre.torn);
                    }
                    else
                    {
                        // Default window: the last day of data, ending at DataMaxima.
                        Entrada.FinalStr = Entrada.DataMaxima.ToString();
                        Entrada.IniciStr = Entrada.Final.AddDays(-1).ToString();
                        Entrada.IniciAnteriorStr = Entrada.DataMinima.ToString();
                        Entrada.FinalAnteriorStr = Entrada.DataMaxima.ToString();
                        Entrada.ObtenirInfoMaquina(filtre.torn);
                    }
                }
            }
            // filtre is replaced with this entry's window, normalized through DateTime.Parse and
            // ToString, even when none of the branches above changed it.
            filtre = new Filtre(DateTime.Parse(Entrada.IniciStr).ToString(), DateTime.Parse(Entrada.FinalStr).ToString(), DateTime.Parse(Entrada.IniciAnteriorStr).ToString(), DateTime.Parse(Entrada.FinalAnteriorStr).ToString(), filtre.torn);
            return Entrada;
        }

        /// <summary>
        /// Lists a palletizer's entries, meaning its rows of Tipus 3, each built by ObtenirEntrada.
        /// </summary>
        public static List<Entrada> ObtenirEntrades(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
        {
            List<Entrada> Entrades = new List<Entrada>();
            string cmdText = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaMXP = {0} AND Tipus = 3;", idMaquina);
            using (SqlConnection conn = new SqlConnection(Sessio.GetConnexio()))
            using (SqlCommand cmd = new SqlCommand(cmdText, conn))
            {
                conn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // The query has no ORDER BY, so the row order the database returns decides
                    // which window each later entry inherits through filtre.
                    Entrada e = ObtenirEntrada(reader, nomMaquina, ref filtre, inici, final, check);
                    if (e != null)
                        Entrades.Add(e);
                }
            }

            return Entrades;
        }

        /// <summary>
        /// Same computation as ObtenirEstatsTotalsRobots applied to entries: EstatId 4 durations
        /// are summed over all entries, then each record's share of that sum is taken and rounded
        /// to two decimals.
        /// </summary>
        public static List<EstatsTotals> ObtenirEstatsTotalsEntrades(List<Entrada> Entrades)
        {
            List<EstatsTotals> EstatsTotals = new List<EstatsTotals>();
            double EstatsDuracioTotal = 0;
            foreach (Entrada entrada in Entrades)
            {
                foreach (EstadistiquesEstat EstatActual in entrada.EstatsFrequents)
                {
                    if (EstatActual.EstatId == 4)
                    {
                        EstatsDuracioTotal += EstatActual.Duracio.TotalMilliseconds;
                    }
                }
            }
            int i = 0;
            // The colour index advances once per emitted record across all entries, not once per
            // entry.
            foreach (Entrada entrada in Entrades)
            {
                foreach (EstadistiquesEstat EstatActual in entrada.EstatsFrequents)
                {
                    if (EstatActual.EstatId == 4)
                    {
                        EstatsTotals estats = new EstatsTotals()
                        {
                            Nom = entrada.NomTraduit,
                            Duracio = EstatActual.Duracio,
                            Percentatge = Math.Round((double)EstatActual.Duracio.TotalMilliseconds / EstatsDuracioTotal * 100, 2),
                            Color = entrada.LlistaColorsEstats[i]
                        };
                        EstatsTotals.Add(estats);
                        i++;
                    }
                }
            }
            return EstatsTotals;
        }

        /// <summary>
        /// Gives each entry's alarm count and its share of the alarms of all entries; colours come
        /// from each entry's own LlistaColorsAlarmes at the entry's position in the list.
        /// </summary>
        public static List<AlarmesTotals> ObtenirAlarmesTotalsEntrades(List<Entrada> Entrades)
        {
            List<AlarmesTotals> AlarmesTotals = new List<AlarmesTotals>();
            double alarmesquantall = 0;
            foreach (Entrada entrada in Entrades)
            {
                // Count() returns an int; adding it to the double total makes the later division
                // floating point.
                alarmesquantall += entrada.Alarmes.Count();
            }
            int i = 0;

            foreach (Entrada entrada in Entrades)
            {
                AlarmesTotals alarmes = new AlarmesTotals()
                {
                    Nom = entrada.NomTraduit,
                    NumAlarmesTotals = entrada.Alarmes.Count(),
                    Percentatge = Math.Round(entrada.Alarmes.Count() / alarmesquantall * 100, 2),
                    Color = entrada.LlistaColorsAlarmes[i]
                };
                // Zero alarms across all entries makes every share NaN, which is stored as 0.
                if (double.IsNaN(alarmes.Percentatge))
                {
                    alarmes.Percentatge = 0;
                }
                AlarmesTotals.Add(alarmes);
                i++;
            }
            return AlarmesTotals;
        }

        #endregion





        #region Sortida

        /// <summary>
        /// Builds an exit with the same flow as ObtenirEntrada, including the via lookup and name
        /// composition; only TipusMaquina differs.
        /// </summary>
        private static Sortida ObtenirSortida(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check)
        {
            Sortida Sortida = new Sortida()
            {
                IdMaquina = (int)reader["Id"],
                Nom = (string)reader["Nom"],
                IniciStr = filtre.inici,
                FinalStr = filtre.final,
                IniciAnteriorStr = filtre.iniciAnterior,
                FinalAnteriorStr = filtre.finalAnterior,
                TipusMaquina = "Sortida",
                IdVia = (int)reader["MaquinaVia"]
            };
            // The exit's name becomes palletizer_via_rowname, with the via name also kept in
            // NomVia.
            string nomVia = ObtenirNomVia(Sortida.IdVia);
            Sortida.NomVia = nomVia;
            Sortida.Nom = nomMaquina + "_" + nomVia + "_" + Sortida.Nom;
            Sortida.ObtenirIntervalDB();
            // In check mode the incoming filter window is validated through ComprovarInterval and
            // info is loaded for the filter's shift.
            if (check)
            {
                Sortida.ComprovarInterval();
                Sortida.ObtenirInfoMaquina(filtre.torn);
            }
            else
            { 
                // No data interval found: the exit keeps the filter's window and no info is
                // loaded.
                if (Sortida.DataMaxima != default(DateTime))
                {
                    if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                    {
                        Sortida.FinalStr = final;
                        Sortida.IniciStr = inici;
                        Sortida.IniciAnteriorStr = Sortida.DataMinima.ToString();
                        Sortida.FinalAnteriorStr = Sortida.DataMaxima.ToString();
                        Sortida.ObtenirInfoMaquina(filtre.torn);
                    }
                    else
                    {
                        // Without explicit bounds, the window covers the day ending at DataMaxima,
                        // and the previous window covers all available data.
                        Sortida.FinalStr = Sortida.DataMaxima.ToString();
                        Sortida.IniciStr = Sortida.Final.AddDays(-1).ToString();
                        Sortida.IniciAnteriorStr = Sortida.DataMinima.ToString();
                        Sortida.FinalAnteriorStr = Sortida.DataMaxima.ToString();
                        Sortida.ObtenirInfoMaquina(filtre.torn);
                    }
                }
            }
            // The exit's resolved window, reformatted, becomes the filter passed on to the next
            // row and back to the caller.
            filtre = new Filtre(DateTime.Parse(Sortida.IniciStr).ToString(), DateTime.Parse(Sortida.FinalStr).ToString(), DateTime.Parse(Sortida.IniciAnteriorStr).ToString(), DateTime.Parse(Sortida.FinalAnteriorStr).ToString(), filtre.torn);
            return Sortida;
        }

        /// <summary>
        /// Lists a palletizer's exits: rows of Tipus 4, each built by ObtenirSortida in the order
        /// the reader returns them.
        /// </summary>
        public static List<Sortida> ObtenirSortides(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
        {
            List<Sortida> Sortides = new List<Sortida>();
            string cmdText = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaMXP = {0} AND Tipus = 4;", idMaquina);
            using (SqlConnection conn = new SqlConnection(Sessio.GetConnexio()))
            using (SqlCommand cmd = new SqlCommand(cmdText, conn))
            {
                conn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // filtre may be replaced on each row, so later exits start from earlier exits'
                    // windows.
                    Sortida s = ObtenirSortida(reader, nomMaquina, ref filtre, inici, final, check);
                    if (s != null)
                        Sortides.Add(s);
                }
            }

            return Sortides;
        }

        /// <summary>
        /// EstatId 4 durations are summed over all exits, then one entry is emitted per such record
        /// with its share of that sum.
        /// </summary>
        public static List<EstatsTotals> ObtenirEstatsTotalsSortides(List<Sortida> Sortides)
        {
            List<EstatsTotals> EstatsTotals = new List<EstatsTotals>();
            double EstatsDuracioTotal = 0;
            foreach (Sortida sortida in Sortides)
            {
                foreach (EstadistiquesEstat EstatActual in sortida.EstatsFrequents)
                {
                    if (EstatActual.EstatId == 4)
                    {
                        EstatsDuracioTotal += EstatActual.Duracio.TotalMilliseconds;
                    }
                }
            }
            int i = 0;
            foreach (Sortida sortida in Sortides)
            {
                foreach (EstadistiquesEstat EstatActual in sortida.EstatsFrequents)
                {
                    if (EstatActual.EstatId == 4)
                    {
                        // Example: an exit with a single EstatId 4 record of 45 minutes, out of a
                        // group total of 180 minutes, gets 25 percent.
                        EstatsTotals estats = new EstatsTotals()
                        {
                            Nom = sortida.NomTraduit,
                            Duracio = EstatActual.Duracio,
                            Percentatge = Math.Round((double)EstatActual.Duracio.TotalMilliseconds / EstatsDuracioTotal * 100, 2),
                            Color = sortida.LlistaColorsEstats[i]
                        };
                        EstatsTotals.Add(estats);
                        i++;
                    }
                }
            }
            return EstatsTotals;
        }

        /// <summary>
        /// Per-exit alarm counts and their percentage of the alarms across all exits.
        /// </summary>
        public static List<AlarmesTotals> ObtenirAlarmesTotalsSortides(List<Sortida> Sortides)
        {
            List<AlarmesTotals> AlarmesTotals = new List<AlarmesTotals>();
            double alarmesquantall = 0;
            foreach (Sortida sortida in Sortides)
            {
                alarmesquantall += sortida.Alarmes.Count();
            }
            int i = 0;

            foreach (Sortida sortida in Sortides)
            {
                AlarmesTotals alarmes = new AlarmesTotals()
                {
                    Nom = sortida.NomTraduit,
                    NumAlarmesTotals = sortida.Alarmes.Count(),
                    Percentatge = Math.Round(sortida.Alarmes.Count() / alarmesquantall * 100, 2),
                    Color = sortida.LlistaColorsAlarmes[i]
                };
                // NaN appears only when the total is zero, and it is reported as 0.
                if (double.IsNaN(alarmes.Percentatge))
                {
                    alarmes.Percentatge = 0;
                }
                AlarmesTotals.Add(alarmes);
                i++;
            }
            return AlarmesTotals;
        }
        #endregion

        #region Apilador

        /// <summary>
        /// Builds a stacker with the same flow as ObtenirEntrada; TipusMaquina is Apilador, and the
        /// name includes the via name looked up from MaquinaVia.
        /// </summary>
        private static Apilador ObtenirApilador(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check)
        {
            Apilador Apilador = new Apilador()
            {
                IdMaquina = (int)reader["Id"],
                Nom = (string)reader["Nom"],
                IniciStr = filtre.inici,
                FinalStr = filtre.final,
                IniciAnteriorStr = filtre.iniciAnterior,
                FinalAnteriorStr = filtre.finalAnterior,
                TipusMaquina = "Apilador",
                IdVia = (int)reader["MaquinaVia"]
            };
            string nomVia = ObtenirNomVia(Apilador.IdVia);
            Apilador.NomVia = nomVia;
            Apilador.Nom = nomMaquina + "_" + nomVia + "_" + Apilador.Nom;
            // Loaded after the via name is resolved and Nom is composed.
            Apilador.ObtenirIntervalDB();
            // Check mode keeps the filter's window, applies ComprovarInterval and loads info for
            // the filter's shift.
            if (check)
            {
                Apilador.ComprovarInterval();
                Apilador.ObtenirInfoMaquina(filtre.torn);
            }
            else
            {
                // When DataMaxima is still the default value, the window stays as copied from
                // filtre and no info is loaded.
                if (Apilador.DataMaxima != default(DateTime))
                {
                    // Both explicit bounds are required to override the window; otherwise the last
                    // day of data is used.
                    if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                    {
                        Apilador.FinalStr = final;
                        Apilador.IniciStr = inici;
                        Apilador.IniciAnteriorStr = Apilador.DataMinima.ToString();
                        Apilador.FinalAnteriorStr = Apilador.DataMaxima.ToString();
                        Apilador.ObtenirInfoMaquina(filtre.torn);
                    }
                    else
                    {
                        Apilador.FinalStr = Apilador.DataMaxima.ToString();
                        Apilador.IniciStr = Apilador.Final.AddDays(-1).ToString();
                        Apilador.IniciAnteriorStr = Apilador.DataMinima.ToString();
                        Apilador.FinalAnteriorStr = Apilador.DataMaxima.ToString();
                        Apilador.ObtenirInfoMaquina(filtre.torn);
                    }
                }
            }
            // Writes the stacker's window back into filtre; an unparsable window string throws
            // here.
            filtre = new Filtre(DateTime.Parse(Apilador.IniciStr).ToString(), DateTime.Parse(Apilador.FinalStr).ToString(), DateTime.Parse(Apilador.IniciAnteriorStr).ToString(), DateTime.Parse(Apilador.FinalAnteriorStr).ToString(), filtre.torn);
            return Apilador;
        }

        /// <summary>
        /// Lists a palletizer's stackers: rows of Tipus 2, built in reader order with filtre
        /// threaded through each.
        /// </summary>
        public static List<Apilador> ObtenirApiladors(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
        {
            List<Apilador> Apiladors = new List<Apilador>();
            string cmdText = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaMXP = {0} AND Tipus = 2;", idMaquina);
            using (SqlConnection conn = new SqlConnection(Sessio.GetConnexio()))
            using (SqlCommand cmd = new SqlCommand(cmdText, conn))
            {
                conn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Apilador a = ObtenirApilador(reader, nomMaquina, ref filtre, inici, final, check);
                    if (a != null)
                        Apiladors.Add(a);
                }
            }

            return Apiladors;
        }

        /// <summary>
        /// Alarm share per stacker; for example, 2, 2 and 4 alarms give 25, 25 and 50 percent.
        /// </summary>
        public static List<AlarmesTotals> ObtenirAlarmesTotalsApiladors(List<Apilador> Apiladors)
        {
            List<AlarmesTotals> AlarmesTotals = new List<AlarmesTotals>();

            double alarmesquantall = 0;
            foreach (Apilador apilador in Apiladors)
            {
                alarmesquantall += apilador.Alarmes.Count();
            }
            // The colour index follows the stacker's position in the list.
            int i = 0;
            foreach (Apilador apilador in Apiladors)
            {
                AlarmesTotals alarmes = new AlarmesTotals()
                {
                    Nom = apilador.NomTraduit,
                    NumAlarmesTotals = apilador.Alarmes.Count(),
                    Percentatge = Math.Round(apilador.Alarmes.Count() / alarmesquantall * 100, 2),
                    Color = apilador.LlistaColorsAlarmes[i]
                };
                // An all-zero alarm total gives NaN shares, which are reported as 0.
                if (double.IsNaN(alarmes.Percentatge))
                {
                    alarmes.Percentatge = 0;
                }
                AlarmesTotals.Add(alarmes);
                i++;
            }
            return AlarmesTotals;
        }

        /// <summary>
        /// State share per EstatId 4 record across all stackers, with the colour index counting
        /// emitted records.
        /// </summary>
        public static List<EstatsTotals> ObtenirEstatsTotalsApiladors(List<Apilador> Apiladors)
        {
            List<EstatsTotals> EstatsTotals = new List<EstatsTotals>();
            double EstatsDuracioTotal = 0;
            foreach (Apilador apilador in Apiladors)
            {
                foreach (EstadistiquesEstat EstatActual in apilador.EstatsFrequents)
                {
                    if (EstatActual.EstatId == 4)
                    {
                        EstatsDuracioTotal += EstatActual.Duracio.TotalMilliseconds;
                    }
                }
            }
            int i = 0;
            foreach (Apilador apilador in Apiladors)
            {
                foreach (EstadistiquesEstat EstatActual in apilador.EstatsFrequents)
                {
                    if (EstatActual.EstatId == 4)
                    {
                        EstatsTotals estats = new EstatsTotals()
                        {
                            Nom = apilador.NomTraduit,
                            Duracio = EstatActual.Duracio,
                            Percentatge = Math.Round((double)EstatActual.Duracio.TotalMilliseconds / EstatsDuracioTotal * 100, 2),
                            Color = apilador.LlistaColorsEstats[i]
                        };
                        EstatsTotals.Add(estats);
                        i++;
                    }
                }
            }
            return EstatsTotals;
        }
        #endregion




        #region Girador

        /// <summary>
        /// Builds a turner with the same flow as ObtenirEntrada; TipusMaquina is Girador, and the
        /// name includes the via name.
        /// </summary>
        private static Girador ObtenirGirador(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check)
        {
            Girador Girador = new Girador()
            {
                IdMaquina = (int)reader["Id"],
                Nom = (string)reader["Nom"],
                IniciStr = filtre.inici,
                FinalStr = filtre.final,
                IniciAnteriorStr = filtre.iniciAnterior,
                FinalAnteriorStr = filtre.finalAnterior,
                TipusMaquina = "Girador",
                IdVia = (int)reader["MaquinaVia"]
            };
            string nomVia = ObtenirNomVia(Girador.IdVia);
            Girador.NomVia = nomVia;
            Girador.Nom = nomMaquina + "_" + nomVia + "_" + Girador.Nom;
            Girador.ObtenirIntervalDB();
            // Check mode: the filter's window is kept and validated, and info is loaded for its
            // shift.
            if (check)
            {
                Girador.ComprovarInterval();
                Girador.ObtenirInfoMaquina(filtre.torn);
            }
            else
            {
                if (Girador.DataMaxima != default(DateTime))
                {
                    // The explicit inici and final replace the window only when both are
                    // non-empty.
                    if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                    {
                        Girador.FinalStr = final;
                        Girador.IniciStr = inici;
                        Girador.IniciAnteriorStr = Girador.DataMinima.ToString();
                        Girador.FinalAnteriorStr = Girador.DataMaxima.ToString();
                        Girador.ObtenirInfoMaquina(filtre.torn);
                    }
                    else
                    {
                        // Default window: from one day before Final up to DataMaxima, with the
                        // previous window spanning all data.
                        Girador.FinalStr = Girador.DataMaxima.ToString();
                        Girador.IniciStr = Girador.Final.AddDays(-1).ToString();
                        Girador.IniciAnteriorStr = Girador.DataMinima.ToString();
                        Girador.FinalAnteriorStr = Girador.DataMaxima.ToString();
                        Girador.ObtenirInfoMaquina(filtre.torn);
                    }
                }
            }
            // The turner's normalized window replaces filtre for the next row and for the caller.
            filtre = new Filtre(DateTime.Parse(Girador.IniciStr).ToString(), DateTime.Parse(Girador.FinalStr).ToString(), DateTime.Parse(Girador.IniciAnteriorStr).ToString(), DateTime.Parse(Girador.FinalAnteriorStr).ToString(), filtre.torn);
            return Girador;
        }
        /// <summary>
        /// Lists a palletizer's turners: rows of Tipus 1005, each built by ObtenirGirador.
        /// </summary>
        public static List<Girador> ObtenirGiradors(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
        {
            List<Girador> Giradors = new List<Girador>();
            string cmdText = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaMXP = {0} AND Tipus = 1005;", idMaquina);
            using (SqlConnection conn = new SqlConnection(Sessio.GetConnexio()))
            using (SqlCommand cmd = new SqlCommand(cmdText, conn))
            {
                conn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Girador g = ObtenirGirador(reader, nomMaquina, ref filtre, inici, final, check);
                    if (g != null)
                        Giradors.Add(g);
                }
            }

            return Giradors;
        }


        #endregion

        /// <summary>
        /// class containing the stoppage data of a machine
        /// </summary>
        #region Objectes
        public class AlarmesTotals
        {
            /// <summary>
            /// State machine name
            /// </summary>
            public string Nom { get; set; }
            /// <summary>
            /// Number of alarms
            /// </summary>
            public int NumAlarmesTotals { get; set; }
            /// <summary>
            /// Percentage of time
            /// </summary>
            public double Percentatge { get; set; }
            /// <summary>
            /// Percentage based on duration
            /// </summary>
            public double PercentatgeDuracio { get; set; }
            /// <summary>
            /// Duration
            /// </summary>
            public TimeSpan Duracio { get; set; }

            /// <summary>
            /// Color of the information
            /// </summary>
            public string Color { get; set; }
        }


        /// <summary>
        /// Has the same shape as AlarmesTotals, plus a Parada text and a ParadaId integer.
        /// </summary>
        public class ParadesTotals
        {
            /// <summary>
            /// State machine name
            /// </summary>
            public string Nom { get; set; }

            public string Parada { get; set; }
            /// <summary>
            /// Number of alarms
            /// </summary>
            public int NumAlarmesTotals { get; set; }

            public int ParadaId {  get; set; }
            /// <summary>
            /// Percentage of time
            /// </summary>
            public double Percentatge { get; set; }
            /// <summary>
            /// Percentage based on duration
            /// </summary>
            public double PercentatgeDuracio { get; set; }
            /// <summary>
            /// Duration
            /// </summary>
            public TimeSpan Duracio { get; set; }

            /// <summary>
            /// Color of the information
            /// </summary>
            public string Color { get; set; }
        }



        /// <summary>
        /// State stats
        /// </summary>
        public class EstatsTotals
        {
            /// <summary> Duration of this state </summary>
            public TimeSpan Duracio { get; set; }
            /// <summary> Percentage of this state </summary>
            public double Percentatge { get; set; }
            /// <summary> Name of this state </summary>
            public string Nom { get; set; }
            /// <summary> Colour of this state </summary>
            public string Color { get; set; }
        }

        /// <summary>
        /// Extends EstatMaquina with a pallet count and four fixed mosaic slots, each holding an
        /// id, a name and a colour.
        /// </summary>
        public class EstatPaletitzador : EstatMaquina
        {
            /// <summary> Palletize number</summary>
            public int PaletsTotals { get; set; }

            /// <summary> First mosaic identification</summary>
            public int MosaicId_1 { get; set; }
            /// <summary> First mosaic name</summary>
            public string Mosaic_1 { get; set; }
            /// <summary> First mosaic colour</summary>
            public string Mosaic_1_Color { get; set; }

            /// <summary> Second mosaic identification</summary>
            public int MosaicId_2 { get; set; }
            /// <summary> Second mosaic name</summary>
            public string Mosaic_2 { get; set; }
            /// <summary> Second mosaic colour</summary>
            public string Mosaic_2_Color { get; set; }

            /// <summary> Third production mosaic identification</summary>
            public int MosaicId_3 { get; set; }
            /// <summary> Third mosaic name</summary>
            public string Mosaic_3 { get; set; }
            /// <summary> Third mosaic colour</summary>
            public string Mosaic_3_Color { get; set; }

            /// <summary> Fourth mosaic identification</summary>
            public int MosaicId_4 { get; set; }
            /// <summary> Fourth mosaic name</summary>
            public string Mosaic_4 { get; set; }
            /// <summary> Fourth mosaic colour</summary>
            public string Mosaic_4_Color { get; set; }
        }
        /// <summary>
        /// Filter structure
        /// </summary>
        public struct Filtre
        {
            /// <summary>
            /// The shift (torn) defaults to 0 when it is omitted; the four window values are stored
            /// exactly as given.
            /// </summary>
            public Filtre(string inici, string final, string iniciAnterior, string finalAnterior, int torn = 0)
            {
                this.inici = inici;
                this.final = final;
                this.iniciAnterior = iniciAnterior;
                this.finalAnterior = finalAnterior;
                this.torn = torn;
            }
            /// <summary>
            /// Every property is get-only, so a Filtre cannot be changed after construction; the
            /// builders replace the whole value through their ref parameter instead.
            /// </summary>
            public string inici { get; }
            public string final { get; }
            public string iniciAnterior { get; }
            public string finalAnterior { get; }
            public int torn { get; }
        }
        #endregion
    }

/*
 * Gathers everything a palletizer page shows: identity and date-range strings, lists of Via,
 * Robot, Entrada, Sortida, Apilador and Girador items, and prebuilt totals lists. The constructor
 * stores these and builds five chart sets from the stored module lists. The methods derive values
 * from the same lists: alarm counts per module type and their sum, a combined alarm-history
 * string, robot JSON, and a date window based on the first robot. Every list the methods walk must
 * be non-null.
 */
using IoT_Web.Charts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IoT_Web.Models.Maquines
{
    public class PaletitzadorParentModel : BaseViewModel
    {
        #region Propietats
        public Paletitzador Paletitzador { get; set; }

        public int IdMaquina
        {
            get;
        }

        public string NomMaquina
        {
            get;
        }

        public string NomMaquinaTraduit
        {
            get;
        }

        public string DataInici
        {
            get;
        }

        public string DataIniciAnterior
        {
            get;
        }

        public string DataFi
        {
            get;
        }

        public string DataFiAnterior
        {
            get;
        }
        public int torn { get; }
        public List<Via> Vies { get; }
        public List<Robot> Robots { get; }
        public List<Entrada> Entrades { get; }
        public List<Sortida> Sortides { get; }
        public List<Apilador> Apiladors { get; }
        public List<Girador> Giradors { get; }
        public List<Paletitzador.ParadesTotals> ParadesTotals { get; }
        public List<Paletitzador.AlarmesTotals> AlarmesTotals { get; }
        public List<Paletitzador.AlarmesTotals> ProductesAlarmesTotals { get; }
        public List<Paletitzador.AlarmesTotals> ProductesTotals { get; }

        public ConjuntCadenciesEntradesCharts ChartCadenciesEntrades { get; }

        public ConjuntCadenciesSortidesCharts ChartCadenciesSortides { get; }

        public ConjuntCadenciesRobotCharts ChartCadenciesRobots { get; }

        public ConjuntProductesTotalsEntradesCharts ChartProductesEntrades { get; }

        public ConjuntProductesTotalsSortidesCharts ChartProductesSortides { get; }

        #endregion

        #region Constructor
        /// <summary>
        /// Module lists are assigned before the chart sets because each chart constructor reads the
        /// stored property; each chart set gets the matching list reference.
        /// </summary>
        public PaletitzadorParentModel(int idMaquina,
            string nomMaquina,
            string nomMaquinaTraduit,
            string dataInici,
            string dataIniciAnterior,
            string dataFi,
            string dataFiAnterior,
            List<Via> vies,
            List<Robot> robots,
            List<Entrada> entrades,
            List<Sortida> sortides,
            List<Apilador> apiladors,
            List<Girador> giradors,
            List<Paletitzador.AlarmesTotals> alarmesTotals,
            List<Paletitzador.ParadesTotals> paradesTotals,
            List<Paletitzador.AlarmesTotals> productesAlarmesTotals,
            List<Paletitzador.AlarmesTotals> productesTotals)
        {
            this.IdMaquina = idMaquina;
            this.NomMaquina = nomMaquina;
            this.NomMaquinaTraduit = nomMaquinaTraduit;
            this.DataInici = dataInici;
            this.DataIniciAnterior = dataIniciAnterior;
            this.DataFi = dataFi;
            this.DataFiAnterior = dataFiAnterior;
            this.Vies = vies;
            this.Robots = robots;
            this.Entrades = entrades;
            this.Sortides = sortides;
            this.Apiladors = apiladors;
            this.Giradors = giradors;

            this.ChartCadenciesEntrades = new ConjuntCadenciesEntradesCharts(this.Entrades);
            this.ChartCadenciesSortides = new ConjuntCadenciesSortidesCharts(this.Sortides);
            this.ChartCadenciesRobots = new ConjuntCadenciesRobotCharts(this.Robots);

            this.ChartProductesEntrades = new ConjuntProductesTotalsEntradesCharts(this.Entrades);
            this.ChartProductesSortides = new ConjuntProductesTotalsSortidesCharts(this.Sortides);

            // The parameters arrive as alarmesTotals before paradesTotals, the reverse of the
            // property declaration order, so positional callers must follow the constructor
            // signature.
            this.AlarmesTotals = alarmesTotals;
            this.ParadesTotals = paradesTotals;
            this.ProductesAlarmesTotals = productesAlarmesTotals;
            this.ProductesTotals = productesTotals;
        }

        #endregion

        #region Mètodes
        /// <summary>
        /// Obté el número d'alarmes que hi ha en totes les vies del paletitzador per posar al botó lateral.
        /// </summary>
        /// <returns>retorna int amb el número d'alarmes.</returns>
        public int ObtenirNumeroAlarmesVies()
        {
            // Sums the five per-type counts for Robot, Entrada, Sortida, Apilador and Girador
            // items. For example, 2 robot alarms and 1 entrada alarm with none elsewhere give 3.
            int numeroAlarmes = 0;
            int numeroAlarmesRobot = ObtenirNumeroAlarmesRobots();
            int numeroAlarmesEntrada = ObtenirNumeroAlarmesEntrades();
            int numeroAlarmesSortida = ObtenirNumeroAlarmesSortides();
            int numeroAlarmesApilador = ObtenirNumeroAlarmesApiladors();
            int numeroAlarmesGirador = ObtenirNumeroAlarmesGiradors();
            numeroAlarmes = numeroAlarmesRobot + numeroAlarmesEntrada + numeroAlarmesSortida + numeroAlarmesApilador + numeroAlarmesGirador;
            return numeroAlarmes;
        }
        /// <summary>
        /// Obté el json dels robots pel paletitzador.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirRobotsJson()
        {
            // Serializes the full robot list with default Newtonsoft settings.
            return JsonConvert.SerializeObject(Robots);
        }
        /// <summary>
        /// Obté les dades de l'historial d'alarmes de tots els mòduls del paletitzador(entrades, apiladors, sortides, robots).
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirAlarmesMXPsJson()
        {
            // Appends each module's AlarmesJson text with no separator, in the order Entrades,
            // Giradors, Apiladors, Sortides, Robots.
            string json = "";
            foreach (var item in Entrades)
            {
                json += item.AlarmesJson;
            }
            foreach (var item in Giradors)
            {
                json += item.AlarmesJson;
            }
            foreach (var item in Apiladors)
            {
                json += item.AlarmesJson;
            }
            foreach (var item in Sortides)
            {
                json += item.AlarmesJson;
            }
            foreach (var item in Robots)
            {
                json += item.AlarmesJson;
            }
            // The concatenated text is serialized as a string, so the result is one quoted and
            // escaped JSON string, not an array. Fragments [a] and [b] become "[a][b]" in quotes,
            // and empty lists give "".
            return JsonConvert.SerializeObject(json);
        }
        /// <summary>
        /// Obté el número d'alarmes dels robots.
        /// </summary>
        /// <returns>retorna int amb el número d'alarmes.</returns>
        public int ObtenirNumeroAlarmesRobots()
        {
            // Adds LINQ Count() of each robot's Alarmes; an empty list gives 0.
            int numeroAlarmes = 0;
            foreach (Robot robot in Robots)
            {
                numeroAlarmes += robot.Alarmes.Count();
            }
            return numeroAlarmes;
        }
        /// <summary>
        /// Obté el número d'alarmes de les entrades.
        /// </summary>
        /// <returns>retorna int amb el número d'alarmes.</returns>
        public int ObtenirNumeroAlarmesEntrades()
        {
            // Adds LINQ Count() of each Entrada's Alarmes; an empty list gives 0.
            int numeroAlarmes = 0;
            foreach (Entrada entrada in Entrades)
            {
                numeroAlarmes += entrada.Alarmes.Count();
            }
            return numeroAlarmes;
        }
        /// <summary>
        /// Obté el número d'alarmes de les sortides.
        /// </summary>
        /// <returns>retorna int amb el número d'alarmes.</returns>
        public int ObtenirNumeroAlarmesSortides()
        {
            // Adds LINQ Count() of each Sortida's Alarmes; an empty list gives 0.
            int numeroAlarmes = 0;
            foreach (Sortida sortida in Sortides)
            {
                numeroAlarmes += sortida.Alarmes.Count();
            }
            return numeroAlarmes;
        }
        /// <summary>
        /// Obté el número d'alarmes dels apiladors.
        /// </summary>
        /// <returns>retorna int amb el número d'alarmes.</returns>
        public int ObtenirNumeroAlarmesApiladors()
        {
            // Adds LINQ Count() of each Apilador's Alarmes; an empty list gives 0.
            int numeroAlarmes = 0;
            foreach (Apilador apilador in Apiladors)
            {
                numeroAlarmes += apilador.Alarmes.Count();
            }
            return numeroAlarmes;
        }
        /// <summary>
        /// Obté el número d'alarmes dels giradors.
        /// </summary>
        /// <returns>retorna int amb el número d'alarmes.</returns>
        public int ObtenirNumeroAlarmesGiradors()
        {
            // Adds LINQ Count() of each Girador's Alarmes; an empty list gives 0.
            int numeroAlarmes = 0;
            foreach (Girador girador in Giradors)
            {
                numeroAlarmes += girador.Alarmes.Count();
            }
            return numeroAlarmes;
        }
        /// <summary>
        /// Obté la data màxima del llistat de robots.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirDatesMaximes()
        {
            // Only the first robot is read. Maxima is its DataMaxima and Minima is exactly one day
            // earlier, so 18:00 gives 18:00 on the previous day.
            DateTime? maximaDataMinima = null;
            DateTime? maximaDataMaxima = null;

            try
            {
                // Both values start null, so this branch is entered whenever Robots has an
                // element.
                if (!maximaDataMaxima.HasValue || maximaDataMaxima < Robots.First().DataMaxima)
                {
                    maximaDataMinima = Robots.First().DataMaxima.AddDays(-1);
                    maximaDataMaxima = Robots.First().DataMaxima;
                }
            }
            catch (Exception)
            {
                // Reached when First() throws on an empty Robots list; the window falls back to
                // the 24 hours ending now.
                if (!maximaDataMinima.HasValue)
                {
                    maximaDataMinima = DateTime.Now.AddDays(-1);
                }
                if (!maximaDataMaxima.HasValue)
                {
                    maximaDataMaxima = DateTime.Now;
                }
            }

            // Dates are formatted with the current culture into {"Minima":"…","Maxima":"…"}.
            Dictionary<string, string> dates = new Dictionary<string, string>
            {
                { "Minima", maximaDataMinima.ToString() },
                { "Maxima", maximaDataMaxima.ToString() }
            };
            return JsonConvert.SerializeObject(dates);
        }
        #endregion
        #region Propietats vistes

        /// <summary>
        /// A plain settable holder with four integers and a machine name, and no logic.
        /// </summary>
        public class Botons
        {
            public int X
            {
                get; set;
            }

            public int Y
            {
                get; set;
            }

            public int MaquinaPare
            {
                get; set;
            }

            public string NomMaquina
            {
                get; set;
            }

            public int MaquinaVia
            {
                get; set;
            }
        }
        #endregion
    }
}

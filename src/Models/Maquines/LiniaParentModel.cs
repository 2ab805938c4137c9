/*
 * Holds a machine's id, name, current and previous date-range strings and its Linia list for a
 * view, and builds a cadence chart set from that list in the constructor. The methods serialize
 * the lines, the date span of the newest line, and the Alimentacio and Strapex lists of the first
 * line to JSON. They also build a chart element identifier.
 */
using IoT_Web.Charts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IoT_Web.Models.Maquines
{
    public class LiniaParentModel : BaseViewModel
    {
        #region Propietats
        public int IdMaquina
        {
            get;
        }

        public string NomMaquina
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

        public List<Linia> Linies
        {
            get;
        }

        public ConjuntCadenciesLiniesCharts ChartCadencies
        {
            get;
        }

        public ConjuntProductesTotalsLiniesCharts ChartProductesTotals
        {
            get;
        }

        #endregion
        #region Constructors
        /// <summary>
        /// Values are stored as given; the cadence chart set receives the same list reference.
        /// </summary>
        public LiniaParentModel(int idMaquina, string nomMaquina, string dataInici, string dataIniciAnterior, string dataFi, string dataFiAnterior, List<Linia> linies)
        {
            this.IdMaquina = idMaquina;
            this.NomMaquina = nomMaquina;
            this.DataInici = dataInici;
            this.DataIniciAnterior = dataIniciAnterior;
            this.DataFi = dataFi;
            this.DataFiAnterior = dataFiAnterior;
            this.Linies = linies;

            this.ChartCadencies = new ConjuntCadenciesLiniesCharts(linies);
        }
        #endregion

        #region Mètodes
        /// <summary>
        /// Obté el json de les linies.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirLiniesJson()
        {
            // Serializes the whole list with default Newtonsoft settings.
            return JsonConvert.SerializeObject(Linies);
        }
        /// <summary>
        /// Obté les dates màximes i mínimes del llistat de Linies.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirDatesMaximes()
        {
            DateTime? maximaDataMinima = null;
            DateTime? maximaDataMaxima = null;
            // Keeps the line with the latest DataMaxima and pairs it with that same line's
            // DataMinima. Ties keep the earliest line because >= skips later equals, so maxima of
            // 08:00, 14:00 and 14:00 select the second line.
            foreach (var item in Linies)
            {
                if (maximaDataMaxima.HasValue && maximaDataMaxima >= item.DataMaxima)
                    continue;

                maximaDataMinima = item.DataMinima;
                maximaDataMaxima = item.DataMaxima;
            }
            // An empty list leaves both values null, which falls back to the 24 hours ending now.
            if (!maximaDataMinima.HasValue)
            {
                maximaDataMinima = DateTime.Now.AddDays(-1);
            }
            if (!maximaDataMaxima.HasValue)
            {
                maximaDataMaxima = DateTime.Now;
            }
            // Dates are formatted with the current culture into {"Minima":"…","Maxima":"…"}.
            Dictionary<string, string> dates = new Dictionary<string, string>
            {
                { "Minima", maximaDataMinima.ToString() },
                { "Maxima", maximaDataMaxima.ToString() }
            };
            return JsonConvert.SerializeObject(dates);
        }
        /// <summary>
        /// Obté l'identificador del gràfic de cadencies de les línies.
        /// </summary>
        /// <returns>retorna string amb l'identificador.</returns>
        public string ObtenirIdentificadorGraficCadencies(int idMaquina, string checkbox)
        {
            // Uses the idMaquina argument, not the property, and appends checkbox with no
            // separator, so 5 and "Chk" give "GraficLinealCadencia_5Chk".
            return "GraficLinealCadencia_" + idMaquina + checkbox;
        }
        #region AlimentacioI Strapex
        /// <summary>
        /// Obté les dades de les alimentacions.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirAlimentacions()
        {
            // Only the first line's list is used, so Linies must hold at least one element; later
            // lines are ignored.
            return JsonConvert.SerializeObject(Linies.FirstOrDefault().LlistaAlimentacio);
        }
        /// <summary>
        /// Obté les dades dels strapex.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirStrapexs()
        {
            // Like ObtenirAlimentacions, this reads only the first line and needs a non-empty
            // Linies.
            return JsonConvert.SerializeObject(Linies.FirstOrDefault().LlistaStrapex);
        }
        #endregion
        #endregion

    }
}

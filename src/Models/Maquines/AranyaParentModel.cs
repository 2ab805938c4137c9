/*
 * Holds a machine's id, name, current and previous date-range strings and its Aranya list for a
 * view. The constructor builds a cadence chart set and a totals chart set from that same list. The
 * methods turn the list, and the date span of its newest item, into JSON strings for the page.
 */
using IoT_Web.Charts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace IoT_Web.Models.Maquines
{
    public class AranyaParentModel : BaseViewModel
    {
        #region Propietats
        public int IdMaquina {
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

        public List<Aranya> Aranyes
        {
            get;
        }

        public ConjuntCadenciesAranyesCharts ChartCadencies
        {
            get;
        }

        public ConjuntProductesTotalsAranyesCharts ChartProductesTotals
        {
            get;
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Values are stored as given, and both chart sets receive the same list reference.
        /// </summary>
        public AranyaParentModel(int idMaquina, string nomMaquina, string dataInici, string dataIniciAnterior, string dataFi, string dataFiAnterior, List<Aranya> Aranyes)
        {
            this.IdMaquina = idMaquina;
            this.NomMaquina = nomMaquina;
            this.DataInici = dataInici;
            this.DataIniciAnterior = dataIniciAnterior;
            this.DataFi = dataFi;
            this.DataFiAnterior = dataFiAnterior;

            this.Aranyes = Aranyes;

            this.ChartCadencies = new ConjuntCadenciesAranyesCharts(Aranyes);
            this.ChartProductesTotals = new ConjuntProductesTotalsAranyesCharts(Aranyes);

        }
        #endregion

        #region Mètodes
        /// <summary>
        /// Obté el json de les aranyes.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirAranyesJson()
        {
            // Serializes the whole list with default Newtonsoft settings; a null list gives
            // "null".
            return JsonConvert.SerializeObject(Aranyes);
        }
        /// <summary>
        /// Obté les dates màximes i mínimes del llistat d'aranyes.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirDatesMaximes()
        {
            DateTime? maximaDataMinima = null;
            DateTime? maximaDataMaxima = null;
            // Keeps the item with the latest DataMaxima and takes DataMinima from that same item.
            // Ties keep the first such item because >= skips later equals, so maxima of 10:00,
            // 12:00 and 12:00 select the second item.
            foreach (var item in Aranyes)
            {
                if (maximaDataMaxima.HasValue && maximaDataMaxima >= item.DataMaxima)
                    continue;

                maximaDataMinima = item.DataMinima;
                maximaDataMaxima = item.DataMaxima;
            }
            // With an empty list both values stay null and fall back to the 24 hours ending now.
            if (!maximaDataMinima.HasValue)
            {
                maximaDataMinima = DateTime.Now.AddDays(-1);
            }
            if (!maximaDataMaxima.HasValue)
            {
                maximaDataMaxima = DateTime.Now;
            }
            // Dates are formatted with the current culture, giving JSON of the form
            // {"Minima":"…","Maxima":"…"}.
            Dictionary<string, string> dates = new Dictionary<string, string>
            {
                { "Minima", maximaDataMinima.ToString() },
                { "Maxima", maximaDataMaxima.ToString() }
            };
            return JsonConvert.SerializeObject(dates);
        }
        #endregion
    }
}

/*
 * Holds one way of a machine for a view: identity and date-range strings plus a single Robot,
 * Entrada, Sortida, Apilador and Girador. The constructor builds product-total chart sets from the
 * Sortida and the Entrada. The methods serialize each module to JSON; Apilador and Girador yield
 * the text "empty" when they have no Estats. The date window comes solely from the Entrada.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using IoT_Web.InfoSessio;
using System;
using IoT_Web.Charts;

namespace IoT_Web.Models.Maquines
{
    public class ViaModel : BaseViewModel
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

        public Robot Robot
        {
            get;
        }

        public Entrada Entrada
        {
            get;
        }

        public Sortida Sortida
        {
            get;
        }

        public Apilador Apilador
        {
            get;
        }

        public Girador Girador
        {
            get;
        }

        public ConjuntProductesTotalsSortidaCharts ProductesTotalsSortidaCharts
        {
            get;
        }

        public ConjuntProductesTotalsEntradaCharts ProductesTotalsEntradaCharts
        {
            get;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Modules are stored before the chart sets are built, because each chart reads the stored
        /// property.
        /// </summary>
        public ViaModel(int idMaquina, string nomMaquina, string dataInici, string dataIniciAnterior, string dataFi, string dataFiAnterior,
            Robot robot,
            Entrada entrada,
            Sortida sortida,
            Apilador apilador,
            Girador girador)
        {
            this.IdMaquina = idMaquina;
            this.NomMaquina = nomMaquina;
            this.DataInici = dataInici;
            this.DataIniciAnterior = dataIniciAnterior;
            this.DataFi = dataFi;
            this.DataFiAnterior = dataFiAnterior;

            this.Robot = robot;
            this.Entrada = entrada;
            this.Sortida = sortida;
            this.Apilador = apilador;
            this.Girador = girador;

            this.ProductesTotalsSortidaCharts = new ConjuntProductesTotalsSortidaCharts(this.Sortida);
            this.ProductesTotalsEntradaCharts = new ConjuntProductesTotalsEntradaCharts(this.Entrada);
        }
        #endregion

        #region Mètodes
        /// <summary>
        /// Obté el json del Robot.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirRobotJson()
        {
            // Serializes with default Newtonsoft settings; a null robot gives "null".
            return JsonConvert.SerializeObject(Robot);
        }
        /// <summary>
        /// Obté el json de l'entrada.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirEntradaJson()
        {
            return JsonConvert.SerializeObject(Entrada);
        }
        /// <summary>
        /// Obté el json de la sortida.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirSortidaJson()
        {
            return JsonConvert.SerializeObject(Sortida);
        }
        /// <summary>
        /// Obté el json de l'apilador.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirApiladorJson()
        {
            // Apilador must be non-null. Serialization happens only when Estats has at least one
            // element.
            if (Apilador.Estats.Count() > 0)
            {
                return JsonConvert.SerializeObject(Apilador);
            }
            else
            {
                // This plain text is not JSON, so client code must test for "empty" before
                // parsing.
                return "empty";
            }

        }

        /// <summary>
        /// Obté el json del girador.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirGiradorJson()
        {
            // Girador must be non-null. Serialization happens only when Estats has at least one
            // element.
            if (Girador.Estats.Count() > 0)
            {
                return JsonConvert.SerializeObject(Girador);
            }
            else
            {
                // This plain text is not JSON, so client code must test for "empty" before
                // parsing.
                return "empty";
            }

        }

        /// <summary>
        /// Obté les dates màximes i mínimes de l'entrada.
        /// </summary>
        /// <returns>retorna string amb el json.</returns>
        public string ObtenirDatesMaximes()
        {
            DateTime? maximaDataMinima = null;
            DateTime? maximaDataMaxima = null;
            // Both values start null, so this branch always runs and the window is the Entrada's
            // DataMinima to DataMaxima.
            if (!maximaDataMaxima.HasValue || maximaDataMaxima < Entrada.DataMaxima)
            {
                maximaDataMinima = Entrada.DataMinima;
                maximaDataMaxima = Entrada.DataMaxima;
            }
            // The 24-hour fallback ending now applies only if the values taken from the Entrada
            // are null.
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
        #endregion
    }
}

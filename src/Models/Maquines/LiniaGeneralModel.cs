/*
 * Wraps a LiniaGeneral for a view and flattens the scanner statistics of all its Alimentacio items
 * into one JSON array.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

using IoT_Web.InfoSessio;
using IoT_Web.Charts;
using IoT_Web.Maquines;


namespace IoT_Web.Models.Maquines
{
    public class LiniaGeneralModel : BaseViewModel
    {
        #region Propietats
        public LiniaGeneral LiniaGeneral { get; set; }
        #endregion

        #region Constructors
        public LiniaGeneralModel()
        {
        }
        public LiniaGeneralModel(LiniaGeneral LiniaGeneral)
        {
            this.LiniaGeneral = LiniaGeneral;
        }
        /// <summary>
        /// Obté les dades del llistat de ScannerStatus (lectures no llegides).
        /// </summary>
        /// <returns>retorna el json</returns>
        public string ObtenirDadesEscaner()
        {
            // Appends each Alimentacio's EstadistiquesNoReads in list order. For example, two
            // feeds with 3 and 1 entries give a 4-element array, and no feeds give "[]".
            List<Alimentacio.EstadistiquesNoRead> list = new List<Alimentacio.EstadistiquesNoRead>();
            foreach (var item in LiniaGeneral.LlistaAlimentacio)
            {
                list.AddRange(item.EstadistiquesNoReads);
            }
            return JsonConvert.SerializeObject(list);
        }
        #endregion

    }
}

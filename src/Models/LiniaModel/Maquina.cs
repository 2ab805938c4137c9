using System.Collections.Generic;

namespace IoT_Web.Models.LiniaModel
{
    /// <summary>
    ///     Màquina d'una línia de producció (CFG_Maquines)
    /// </summary>
    public class Maquina
    {
        public int IdMaquina { get; set; }

        public string Nom { get; set; }

        public string NomTraduit { get; set; }

        /// <summary>
        ///     Id del tipus de màquina (Tipus_Maquines)
        /// </summary>
        public int Tipus { get; set; }

        public string NomTipusMaquina { get; set; }

        /// <summary>
        ///     Id de la línia
        /// </summary>
        public int Linia { get; set; }

        public bool Conjunt { get; set; }

        /// <summary>
        ///     Càmeres de la màquina, separades per ';'
        /// </summary>
        public string Cameres { get; set; }

        public int NumMagatzems { get; set; }

        public List<SubMaquina> listSubMaquines { get; set; }
    }
}

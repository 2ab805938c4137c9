using System.Collections.Generic;

namespace IoT_Web.Models.LiniaModel
{
    /// <summary>
    ///     Línia de producció (CFG_Linies) amb les seves màquines.
    ///     La llista de línies escollida es desa a la sessió en format Json.
    /// </summary>
    public class LiniaProduccio
    {
        /// <summary>
        ///     Id de la línia
        /// </summary>
        public int Tipus { get; set; }

        public string Nom_linia { get; set; }

        /// <summary>
        ///     Adreça del servidor Axxon de les càmeres de la línia
        /// </summary>
        public string IpAxxon { get; set; }

        public string NomServidorAxxon { get; set; }

        public List<Maquina> listMaquines { get; set; }
    }
}

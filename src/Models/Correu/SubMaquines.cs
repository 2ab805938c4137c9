namespace IoT_Web.Models
{
    /// <summary>
    ///     Màquina de la qual es pot programar un informe (CFG_Maquines)
    /// </summary>
    public class SubMaquines
    {
        /// <summary>
        /// Machine key. Nom and NomTraduit hold its name and translated name.
        /// </summary>
        public int Id { get; set; }

        public string Nom { get; set; }

        public string NomTraduit { get; set; }
    }
}

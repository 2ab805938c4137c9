namespace IoT_Web.Models.LiniaModel
{
    /// <summary>
    ///     Submàquina d'una màquina (CFG_SubMaquines)
    /// </summary>
    public class SubMaquina
    {
        public int IdSubMaquina { get; set; }

        /// <summary>
        ///     Id de la màquina a la qual pertany
        /// </summary>
        public int MaquinaPare { get; set; }

        public string Nom { get; set; }

        public string NomTraduit { get; set; }

        /// <summary>
        ///     Id del tipus de màquina (Tipus_Maquines)
        /// </summary>
        public int Tipus { get; set; }

        public string NomTipusMaquina { get; set; }

        /// <summary>
        ///     Càmeres de la submàquina, separades per ';'
        /// </summary>
        public string Cameres { get; set; }
    }
}

namespace IoT_Web.OEE
{
    /// <summary>
    ///     Resultat del càlcul de l'OEE, en percentatge (de 0 a 100)
    /// </summary>
    public class ResultOEE
    {
        /// <summary>
        ///     OEE: Disponibilitat x Rendiment x Qualitat
        /// </summary>
        public double General { get; set; }

        /// <summary>
        ///     Temps funcionant respecte el temps disponible
        /// </summary>
        public double Disponibilitat { get; set; }

        /// <summary>
        ///     Productes fabricats respecte els que permet la capacitat productiva en el temps funcionant
        /// </summary>
        public double Rendiment { get; set; }

        /// <summary>
        ///     Productes bons respecte els productes fabricats
        /// </summary>
        public double Qualitat { get; set; }
    }
}

namespace IoT_Web.OEE
{
    /// <summary>
    ///     Càlcul de l'OEE d'una màquina
    /// </summary>
    public interface ICalculOEE
    {
        /// <summary>
        ///     Resultats de l'últim càlcul
        /// </summary>
        ResultOEE Resultats { get; }

        /// <summary>
        ///     Calcula l'OEE general
        /// </summary>
        void CalcularOEE();

        /// <summary>
        ///     Calcula l'OEE intern
        /// </summary>
        void CalcularOEEIntern();
    }
}

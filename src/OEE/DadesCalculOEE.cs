namespace IoT_Web.OEE
{
    /// <summary>
    ///     Dades d'una màquina a partir de les quals es calcula l'OEE
    /// </summary>
    public class DadesCalculOEE
    {
        /// <summary>
        ///     Duració total de l'interval consultat, en segons
        /// </summary>
        public double DuracioTotal { get; set; }

        /// <summary>
        ///     Temps en què la màquina hauria d'estar funcionant, en segons
        /// </summary>
        public double TempsDisponible { get; set; }

        /// <summary>
        ///     Temps en què la màquina ha estat funcionant (estat 4), en minuts
        /// </summary>
        public double TempsExecute { get; set; }

        /// <summary>
        ///     Productes fabricats en l'interval
        /// </summary>
        public int ProductesTotals { get; set; }

        /// <summary>
        ///     Productes rebutjats en l'interval
        /// </summary>
        public int ProductesRebutjats { get; set; }

        /// <summary>
        ///     Nombre d'alarmes de l'interval
        /// </summary>
        public int NAlarmes { get; set; }

        /// <summary>
        ///     Capacitat productiva de la màquina, en productes per minut
        /// </summary>
        public double CapaitatProductiva { get; set; }
    }
}

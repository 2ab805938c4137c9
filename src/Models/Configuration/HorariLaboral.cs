using System;

namespace IoT_Web.Models
{
    /// <summary>
    ///     Horari de producció (CFG_HorariProduccio)
    /// </summary>
    public class HorariLaboral
    {
        public int Id { get; set; }

        public string Nom { get; set; }

        public TimeSpan Inici { get; set; }

        public TimeSpan Final { get; set; }

        /// <summary>
        ///     Primer dia en què és vàlid l'horari
        /// </summary>
        public DateTime IntervalInici { get; set; }

        /// <summary>
        ///     Últim dia en què és vàlid l'horari
        /// </summary>
        public DateTime IntervalFinal { get; set; }

        public bool Dilluns { get; set; }

        public bool Dimarts { get; set; }

        public bool Dimecres { get; set; }

        public bool Dijous { get; set; }

        public bool Divendres { get; set; }

        public bool Dissabte { get; set; }

        public bool Diumenge { get; set; }
    }
}

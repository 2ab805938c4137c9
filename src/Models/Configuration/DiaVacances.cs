using System;

namespace IoT_Web.Models
{
    /// <summary>
    ///     Dia festiu (CFG_Festius)
    /// </summary>
    public class DiaVacances
    {
        public int Id { get; set; }

        public DateTime diaVacances { get; set; }
    }
}

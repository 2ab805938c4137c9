using System.Collections.Generic;

namespace IoT_Web.Models
{
    /// <summary>
    ///     Model de la vista de configuració: torns, horaris de producció, festius i càmeres de les màquines
    /// </summary>
    public class Shifts
    {
        public List<Create_Shift> LlistaTorns { get; set; }

        public List<HorariLaboral> LlistaHorariLaboral { get; set; }

        public List<DiaVacances> LlistaDiesFestius { get; set; }

        public List<ConfiguracioCameresMaquines> LlistaCameres { get; set; }

        public Shifts(List<Create_Shift> llistaTorns, List<HorariLaboral> llistaHorariLaboral,
            List<DiaVacances> llistaDiesFestius, List<ConfiguracioCameresMaquines> llistaCameres)
        {
            LlistaTorns = llistaTorns;
            LlistaHorariLaboral = llistaHorariLaboral;
            LlistaDiesFestius = llistaDiesFestius;
            LlistaCameres = llistaCameres;
        }
    }
}

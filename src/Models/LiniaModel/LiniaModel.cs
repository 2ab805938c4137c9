using System.Collections.Generic;

namespace IoT_Web.Models.LiniaModel
{
    /// <summary>
    ///     Model de la vista per escollir la línia de producció
    /// </summary>
    public class LiniaModel
    {
        public List<LiniaProduccio> LlistaLinies { get; set; }

        public LiniaModel(List<LiniaProduccio> llistaLinies)
        {
            LlistaLinies = llistaLinies;
        }
    }
}

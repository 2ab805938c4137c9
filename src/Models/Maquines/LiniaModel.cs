/*
 * Wraps one Linia for a view; the parameterless constructor leaves it null.
 */
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class LiniaModel : BaseViewModel
    {
        public Linia Linia { get; set; }

        public LiniaModel()
        {
        }

        public LiniaModel(Linia linia)
        {
            this.Linia = linia;
        }
    }
}

/*
 * Wraps one Girador for a view; the parameterless constructor leaves it null.
 */
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class GiradorModel : BaseViewModel
    {
        public Girador Girador { get; set; }

        public GiradorModel()
        {
        }

        public GiradorModel(Girador girador)
        {
            this.Girador = girador;
        }
    }
}

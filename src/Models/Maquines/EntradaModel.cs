/*
 * Wraps one Entrada for a view; the parameterless constructor leaves it null.
 */
using Newtonsoft.Json;

namespace IoT_Web.Models.Maquines
{
    public class EntradaModel : BaseViewModel
    {
        public Entrada Entrada { get; set; }

        public EntradaModel()
        {
        }

        public EntradaModel(Entrada entrada)
        {
            this.Entrada = entrada;
        }
    }
}

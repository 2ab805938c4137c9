/*
 * Carries the scheduled emails, together with the sub-machine and language lists the email view
 * shows; the constructor stores the three lists as given, nulls included.
 */
using System.Collections.Generic;

namespace IoT_Web.Models
{
    /// <summary>
    ///     Model de la vista dels correus programats
    /// </summary>
    public class CorreuModel
    {
        public List<CorreuElectronic> LlistaCorreus { get; set; }

        public List<SubMaquines> LlistaSubMaquines { get; set; }

        public List<Idiomes> LlistaIdiomes { get; set; }

        public CorreuModel(List<CorreuElectronic> llistaCorreus, List<SubMaquines> llistaSubMaquines,
            List<Idiomes> llistaIdiomes)
        {
            LlistaCorreus = llistaCorreus;
            LlistaSubMaquines = llistaSubMaquines;
            LlistaIdiomes = llistaIdiomes;
        }
    }
}

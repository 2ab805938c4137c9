/*
 * Builds the machine list for the menu from the line JSON held in the session; only the first
 * line's machines are exposed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using IoT_Web.Models.LiniaModel;

namespace IoT_Web.Models.Menu
{  
    public class MenuModel
    {
        public List<Maquina> LlistaMaquines { get; set; }

        #region Constructor

        public MenuModel()
        {
            InfoSessio.Sessio sessio = new InfoSessio.Sessio();
            // The session JSON is read as a list of LiniaProduccio; an empty list yields an empty
            // machine list instead of indexing [0].
            List<LiniaProduccio> llistaLinies = JsonConvert.DeserializeObject<List<LiniaProduccio>>(sessio.GetJsonLinia());
            // El sinòptic només mostra la primera línia
            LlistaMaquines = llistaLinies.Count() > 0 ? llistaLinies[0].listMaquines : new List<Maquina>();
        }
        #endregion
    }
}

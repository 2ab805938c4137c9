/*
 * Holds app-wide settings: a user-database connection string read from configuration, fixed
 * language and role lookup lists, and hex color palettes. They are static fields set when
 * Constants is first touched. The two small classes give the lookup entries their shape.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Web;

namespace IoT_Web
{
    public static partial class Constants
    {
        /// <summary>
        /// This is read during type initialization. If the "ConnexioUsuaris" entry is absent, the
        /// indexer yields null, and the first access to any Constants member fails with a
        /// TypeInitializationException.
        /// </summary>
        public static string CONNECTION_USUARIS = ConfigurationManager.ConnectionStrings["ConnexioUsuaris"].ConnectionString;
        /// <summary>
        /// Each LanguageId equals the entry's position in the list (ca=0, es=1, en=2), so an id can
        /// index the list directly.
        /// </summary>
        public static List<LanguagesToShow> Language = new List<LanguagesToShow>
        {
            new LanguagesToShow {LanguageName = "ca", LanguageId = 0},
            new LanguagesToShow {LanguageName = "es", LanguageId = 1},
            new LanguagesToShow {LanguageName = "en", LanguageId = 2},
        };
        /// <summary>
        /// RoleId matches the list position the same way: Admin=0, Manager=1, Employee=2.
        /// </summary>
        public static List<RolesToShow> Rols = new List<RolesToShow>
        {
            new RolesToShow {RoleName = "Admin", RoleId = 0},
            new RolesToShow {RoleName = "Manager", RoleId = 1},
            new RolesToShow {RoleName = "Employee", RoleId = 2},
        };
        public static readonly string[] LlistaColors = { "#f8b195", "#f67280", "#c06c84", "#6c5b7b", "#355c7d", "#dcecd2", "#a7efe9", "#fbac91",
        "#7fdfd4", "#fbe1b6", "#2794eb", "#fffdbb", "#211572", "#f4f4f4", "#bb5a5a", "#b4e9e2", "#f2e9d0", "#ebefd0", "#ffaaa5", "#a8e6cf", "#ffd3b6"};
        /// <summary>
        /// The first 21 colors repeat LlistaColors in the same order and are followed by 63 more,
        /// for 84 in total.
        /// </summary>
        public static readonly string[] LlistaColorsProducte = { "#f8b195", "#f67280", "#c06c84", "#6c5b7b", "#355c7d", "#dcecd2", "#a7efe9", "#fbac91",
        "#7fdfd4", "#fbe1b6", "#2794eb", "#fffdbb", "#211572", "#f4f4f4", "#bb5a5a", "#b4e9e2", "#f2e9d0", "#ebefd0", "#ffaaa5", "#a8e6cf", "#ffd3b6",
        "#5c8d89", "#eb586f", "#461b93", "#efede7", "#acd967", "#e1881f", "#7670a4", "#902cf4", "#e59735", "#2ee98f", "#ed847d",
        "#8cb926", "#d75a4a", "#674afb", "#d4fc32", "#d3bca9", "#24f6b9", "#dd4628", "#85b833", "#aac0b0", "#31518a", "#e09edf",
        "#67bf71", "#124b8e", "#dcd868", "#1850d0", "#73ea42", "#caad12", "#2602a1", "#603f27", "#c86527", "#7dbf5b", "#64134d",
        "#bcbf59", "#9d1e19", "#80e559", "#594e6f", "#548f1e", "#0beb8f", "#a2c04a", "#c76f54", "#a9b86d", "#7443de", "#70354d",
        "#7fee87", "#e1a407", "#998742", "#94666e", "#318f6a", "#a5468d", "#7b393b", "#bca1ac", "#3aefda", "#4b2cd7", "#8e8504",
        "#91bc73", "#9e7c41", "#ecac49", "#7dd427", "#bd74e6", "#155f9b", "#b58da5", "#9fba8d"};

        public static readonly string[] LlistaColorsAlarmes = { "#d35400", "#f39c12", "#ba4a00", "#d68910", "#a04000", "#b9770e ", "#9b59b6 ", "#e74c3c", "#76448a", "#b03a2e", "#512e5f", "#78281f", "#f39c12", "#f39c12",
        "#f4d03f", "#d4ac0d" };

        /// <summary>
        /// From index 2 onward this matches LlistaColors entry for entry. Only the first two colors
        /// differ, and both arrays hold 21 entries.
        /// </summary>
        public static readonly string[] LlistaColorsWarnings = { "#018BFD", "#01E5FD", "#c06c84", "#6c5b7b", "#355c7d", "#dcecd2", "#a7efe9", "#fbac91",
        "#7fdfd4", "#fbe1b6", "#2794eb", "#fffdbb", "#211572", "#f4f4f4", "#bb5a5a", "#b4e9e2", "#f2e9d0", "#ebefd0", "#ffaaa5", "#a8e6cf", "#ffd3b6" };

    }
    /// <summary>
    /// Pairs a role's numeric id with its display name for the Rols list.
    /// </summary>
    public class RolesToShow
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; }
    }
    /// <summary>
    /// Pairs a language code with its numeric id for the Language list.
    /// </summary>
    public class LanguagesToShow
    {
        public int LanguageId { get; set; }
        public string LanguageName { get; set; }
    }
}

// Stand-in for Microsoft SQL Server, used on machines where none can be had: reads T-SQL and writes the SQLite SQL that does the same.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace IoT_Web.SqlServer;

enum TipusToken { Espai, Paraula, Delimitat, Cadena, Numero, Variable, Simbol }

sealed class Token
{
    public readonly TipusToken Tipus;
    public readonly string Text;

    public Token(TipusToken tipus, string text) { Tipus = tipus; Text = text; }

    public bool Es(string paraula) => Tipus == TipusToken.Paraula && string.Equals(Text, paraula, StringComparison.OrdinalIgnoreCase);
    public bool EsSimbol(string simbol) => Tipus == TipusToken.Simbol && Text == simbol;
    public bool EsIdentificador => Tipus == TipusToken.Paraula || Tipus == TipusToken.Delimitat;

    public string Nom => Tipus != TipusToken.Delimitat ? Text
        : Text[0] == '[' ? Text[1..^1].Replace("]]", "]") : Text[1..^1].Replace("\"\"", "\"");

    public string Contingut => Text.Substring(Text.IndexOf('\'') + 1, Text.Length - Text.IndexOf('\'') - 2).Replace("''", "'");

    public override string ToString() => Text;
}

sealed class ErrorTSql : Exception
{
    public readonly int Numero;
    public ErrorTSql(int numero, string missatge) : base(missatge) { Numero = numero; }
}

// One item of a SELECT list, as SQL Server names and types it.
sealed class ElementSelect
{
    public bool Estrella;
    public bool EsColumna;
    public string Nom;
    public string Tipus;
}

static class TSql
{
    // ---- Lexer ----

    public static List<Token> Llegir(string sql)
    {
        var r = new List<Token>();
        int i = 0, n = sql.Length;
        while (i < n)
        {
            char c = sql[i];
            int s = i;
            if (char.IsWhiteSpace(c))
            {
                while (i < n && char.IsWhiteSpace(sql[i])) i++;
                r.Add(new Token(TipusToken.Espai, sql[s..i]));
            }
            else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
            {
                while (i < n && sql[i] != '\n') i++;
                r.Add(new Token(TipusToken.Espai, " "));
            }
            else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
            {
                int nivell = 0;
                do
                {
                    if (i + 1 < n && sql[i] == '/' && sql[i + 1] == '*') { nivell++; i += 2; }
                    else if (i + 1 < n && sql[i] == '*' && sql[i + 1] == '/') { nivell--; i += 2; }
                    else i++;
                } while (i < n && nivell > 0);
                // An unclosed block comment simply runs to the end of the text in this stub,
                // whereas SQL Server rejects the batch with a missing end comment mark error.
                r.Add(new Token(TipusToken.Espai, " "));
            }
            else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
            {
                i = sql.IndexOf('\'', i) + 1;
                while (i < n)
                {
                    if (sql[i] != '\'') i++;
                    else if (i + 1 < n && sql[i + 1] == '\'') i += 2;
                    else { i++; break; }
                }
                if (sql[i - 1] != '\'' || i - s < 2 || (i - s == 2 && c != '\'')) throw new ErrorTSql(105, "Unclosed quotation mark after the character string '" + sql[s..] + "'.");
                r.Add(new Token(TipusToken.Cadena, sql[s..i]));
            }
            else if (c == '[' || c == '"')
            {
                char tanca = c == '[' ? ']' : '"';
                i++;
                while (i < n)
                {
                    if (sql[i] != tanca) i++;
                    else if (i + 1 < n && sql[i + 1] == tanca) i += 2;
                    else { i++; break; }
                }
                // An identifier whose closing bracket or double quote never comes is still kept as
                // a token in this stub, whereas SQL Server rejects it as an unclosed quotation
                // mark.
                r.Add(new Token(TipusToken.Delimitat, sql[s..i]));
            }
            else if (c == '@')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] is '_' or '@' or '#' or '$')) i++;
                r.Add(new Token(TipusToken.Variable, sql[s..i]));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
            {
                if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < n && Uri.IsHexDigit(sql[i])) i++;
                }
                else
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E'))
                    {
                        int j = i + 1;
                        if (j < n && (sql[j] == '+' || sql[j] == '-')) j++;
                        if (j < n && char.IsDigit(sql[j])) { i = j; while (i < n && char.IsDigit(sql[i])) i++; }
                    }
                }
                r.Add(new Token(TipusToken.Numero, sql[s..i]));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] is '_' or '#' or '$' or '@')) i++;
                r.Add(new Token(TipusToken.Paraula, sql[s..i]));
            }
            else
            {
                string doble = i + 1 < n ? sql.Substring(i, 2) : "";
                int llarg = doble is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" ? 2 : 1;
                i += llarg;
                r.Add(new Token(TipusToken.Simbol, sql[s..i]));
            }
        }
        return r;
    }

    // ---- Statements of a batch ----

    static readonly HashSet<string> sempreInicien = new(StringComparer.OrdinalIgnoreCase)
        { "INSERT", "DELETE", "DROP", "ALTER", "DECLARE", "USE", "TRUNCATE", "PRINT", "CREATE", "UPDATE", "SET" };

    public static List<List<Token>> Separar(List<Token> tokens)
    {
        var sentencies = new List<List<Token>>();
        var actual = new List<Token>();
        int profunditat = 0;
        bool selectVist = false, valuesVist = false;
        string primera = null, segona = null, anterior = null;

        void Tancar()
        {
            if (actual.Any(t => t.Tipus != TipusToken.Espai)) sentencies.Add(actual);
            actual = new List<Token>();
            selectVist = valuesVist = false;
            primera = segona = anterior = null;
        }

        for (int i = 0; i < tokens.Count; i++)
        {
            var t = tokens[i];
            if (t.Tipus == TipusToken.Espai) { actual.Add(t); continue; }
            if (t.EsSimbol("(")) profunditat++;
            else if (t.EsSimbol(")")) profunditat--;
            else if (profunditat == 0 && t.EsSimbol(";")) { Tancar(); continue; }
            else if (profunditat == 0 && t.Tipus == TipusToken.Paraula && primera != null && NovaSentencia(t, tokens, i, primera, segona, anterior, selectVist, valuesVist))
                Tancar();

            if (profunditat == 0 && t.Es("SELECT")) selectVist = true;
            if (profunditat == 0 && t.Es("VALUES")) valuesVist = true;
            if (primera == null) primera = t.Text.ToUpperInvariant();
            else if (segona == null) segona = t.Text.ToUpperInvariant();
            anterior = t.Text.ToUpperInvariant();
            actual.Add(t);
        }
        Tancar();
        return sentencies;
    }

    static bool NovaSentencia(Token t, List<Token> tokens, int i, string primera, string segona, string anterior, bool selectVist, bool valuesVist)
    {
        if (primera == "CREATE" && segona is "VIEW" or "PROCEDURE" or "PROC" or "FUNCTION" or "TRIGGER") return false;
        string p = t.Text.ToUpperInvariant();
        if (p is "UPDATE" or "DELETE" && anterior == "ON") return false;
        if (p == "SET") return primera is not ("UPDATE" or "ALTER" or "CREATE") && anterior is not ("DELETE" or "UPDATE");
        if (sempreInicien.Contains(p)) return true;
        if (p == "WITH" && SeguentEs(tokens, i, "(")) return false;
        if (p is "SELECT" or "WITH")
        {
            if (anterior is "UNION" or "ALL" or "EXCEPT" or "INTERSECT") return false;
            if (primera is "SELECT" or "WITH") return selectVist;
            if (primera == "INSERT") return valuesVist || selectVist;
            return primera is not ("CREATE" or "ALTER" or "DECLARE" or "SET" or "IF");
        }
        return false;
    }

    static bool SeguentEs(List<Token> tokens, int i, string simbol)
    {
        int j = i + 1;
        while (j < tokens.Count && tokens[j].Tipus == TipusToken.Espai) j++;
        return j < tokens.Count && tokens[j].EsSimbol(simbol);
    }

    public static string PrimeraParaula(List<Token> tokens) =>
        tokens.FirstOrDefault(t => t.Tipus != TipusToken.Espai)?.Text.ToUpperInvariant() ?? "";

    public static string SegonaParaula(List<Token> tokens) =>
        tokens.Where(t => t.Tipus != TipusToken.Espai).Skip(1).FirstOrDefault()?.Text.ToUpperInvariant() ?? "";

    // ---- Values ----

    static readonly string[] formatsData =
    {
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm",
        "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK",
    };

    public static bool LlegirData(string text, out DateTime data)
    {
        text = text.Trim();
        return DateTime.TryParseExact(text, formatsData, CultureInfo.InvariantCulture, DateTimeStyles.None, out data)
            || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out data);
    }

    public static bool LlegirHora(string text, out TimeSpan hora)
    {
        text = text.Trim();
        if (!text.Contains('-') && TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out hora) && hora >= TimeSpan.Zero && hora.Days == 0) return true;
        if (LlegirData(text, out var data)) { hora = data.TimeOfDay; return true; }
        hora = default;
        return false;
    }

    // Dates and times are kept as text that sorts as they do: 'yyyy-MM-dd HH:mm:ss' and 'HH:mm:ss', with '.fff' when there are milliseconds.
    public static string TextData(DateTime d) =>
        d.ToString(d.Millisecond != 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    public static string TextHora(TimeSpan h) =>
        h.ToString(h.Milliseconds != 0 ? @"hh\:mm\:ss\.fff" : @"hh\:mm\:ss", CultureInfo.InvariantCulture);

    static readonly Regex literalData = new(@"^\d{4}-\d{2}-\d{2}([ T]\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?)?$", RegexOptions.Compiled);

    static string Literal(Token t)
    {
        string s = t.Contingut;
        // Any string literal shaped like a date is rewritten into the stored date form wherever it
        // appears, so selecting such a literal returns the normalised text; SQL Server leaves a
        // string literal as written until it is converted.
        if (literalData.IsMatch(s) && LlegirData(s, out var d)) s = TextData(d);
        return "'" + s.Replace("'", "''") + "'";
    }

    static string Delimitar(string nom) => "\"" + nom.Replace("\"", "\"\"") + "\"";

    // ---- Rewriting one statement ----

    public static string Reescriure(List<Token> tokens) => new Reescriptor(tokens).Sentencia();

    sealed class Reescriptor
    {
        readonly List<Token> t;
        readonly int[] parella;
        readonly HashSet<int> salta = new();
        readonly Dictionary<int, string> abans = new();
        bool creacio;

        public Reescriptor(List<Token> tokens)
        {
            t = tokens;
            parella = Parelles(tokens);
        }

        public string Sentencia()
        {
            string primera = PrimeraParaula(t);
            creacio = primera is "CREATE" or "ALTER";
            if (primera == "TRUNCATE")
            {
                int taula = Seguent(Seguent(-1));
                return "DELETE FROM " + Emetre(Seguent(taula), t.Count);
            }
            PreparaTop();
            if (primera == "CREATE" && SegonaParaula(t) == "TABLE") return CrearTaula(Seguent(Seguent(Seguent(-1))));
            return Emetre(0, t.Count);
        }

        int Seguent(int i)
        {
            i++;
            while (i < t.Count && t[i].Tipus == TipusToken.Espai) i++;
            return i;
        }

        int Anterior(int i)
        {
            i--;
            while (i >= 0 && t[i].Tipus == TipusToken.Espai) i--;
            return i;
        }

        Token A(int i) => i >= 0 && i < t.Count ? t[i] : null;

        // SELECT TOP (n) … becomes SELECT … LIMIT n, the LIMIT placed where that SELECT ends.
        void PreparaTop()
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Es("TOP")) continue;
                var ant = A(Anterior(i));
                if (ant == null || !(ant.Es("SELECT") || ant.Es("DISTINCT") || ant.Es("ALL")))
                    throw new ErrorTSql(102, "Incorrect syntax near 'TOP': only SELECT TOP is supported.");
                int j = Seguent(i);
                string limit;
                int despres;
                if (A(j)?.EsSimbol("(") == true) { limit = Emetre(j + 1, parella[j]); despres = parella[j] + 1; }
                else if (A(j) != null && (A(j).Tipus is TipusToken.Numero or TipusToken.Variable)) { limit = Emetre(j, j + 1); despres = j + 1; }
                else throw new ErrorTSql(102, "Incorrect syntax near 'TOP'.");
                var seg = A(Seguent(despres - 1));
                if (seg != null && (seg.Es("PERCENT") || (seg.Es("WITH") && A(Seguent(Seguent(despres - 1)))?.Es("TIES") == true)))
                    throw new ErrorTSql(102, "TOP … PERCENT and WITH TIES are not supported.");
                for (int k = i; k < despres; k++) salta.Add(k);
                int fi = despres, nivell = 0;
                for (; fi < t.Count; fi++)
                {
                    if (t[fi].EsSimbol("(")) nivell++;
                    else if (t[fi].EsSimbol(")")) { if (nivell == 0) break; nivell--; }
                    else if (nivell == 0 && (t[fi].Es("UNION") || t[fi].Es("EXCEPT") || t[fi].Es("INTERSECT"))) break;
                }
                abans[fi] = (abans.TryGetValue(fi, out var ja) ? ja : "") + " LIMIT " + limit + " ";
                i = despres - 1;
            }
        }

        public string Emetre(int de, int fins)
        {
            var sb = new StringBuilder();
            for (int i = de; i < fins; i++)
            {
                if (abans.TryGetValue(i, out var ins)) sb.Append(ins);
                if (salta.Contains(i)) continue;
                var tk = t[i];
                switch (tk.Tipus)
                {
                    case TipusToken.Delimitat:
                        if (tk.Nom.Equals("dbo", StringComparison.OrdinalIgnoreCase) && A(Seguent(i))?.EsSimbol(".") == true) { i = Seguent(i); continue; }
                        sb.Append(Delimitar(tk.Nom));
                        break;
                    case TipusToken.Cadena:
                        sb.Append(Literal(tk));
                        break;
                    case TipusToken.Variable:
                        // last_insert_rowid() gives 0 on a connection with no insert yet, where
                        // @@IDENTITY gives NULL. changes() counts only rows touched by the last
                        // INSERT, UPDATE or DELETE, while @@ROWCOUNT also counts rows a SELECT
                        // returned. Every other @@ name fails in this stub, though SQL Server
                        // defines many of them.
                        if (tk.Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) sb.Append("last_insert_rowid()");
                        else if (tk.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) sb.Append("changes()");
                        else if (tk.Text.StartsWith("@@")) throw new ErrorTSql(137, "Must declare the scalar variable \"" + tk.Text + "\".");
                        else sb.Append(tk.Text.ToLowerInvariant());
                        break;
                    case TipusToken.Simbol:
                        // A + becomes concatenation only when it stands next to a string literal,
                        // so two text columns joined with + are added as numbers by SQLite, where
                        // SQL Server would concatenate them.
                        if (tk.Text == "+" && (A(Anterior(i))?.Tipus == TipusToken.Cadena || A(Seguent(i))?.Tipus == TipusToken.Cadena)) sb.Append("||");
                        else sb.Append(tk.Text);
                        break;
                    case TipusToken.Paraula:
                        i = Paraula(i, sb);
                        break;
                    default:
                        sb.Append(tk.Text);
                        break;
                }
            }
            if (abans.TryGetValue(fins, out var ultim) && fins == t.Count) sb.Append(ultim);
            return sb.ToString();
        }

        // Writes the word at i (and what it governs); returns the last index used.
        int Paraula(int i, StringBuilder sb)
        {
            var tk = t[i];
            int seg = Seguent(i);
            bool crida = A(seg)?.EsSimbol("(") == true;
            string p = tk.Text.ToUpperInvariant();

            if (p == "DBO" && A(seg)?.EsSimbol(".") == true) return seg;
            if (p == "INFORMATION_SCHEMA" && A(seg)?.EsSimbol(".") == true && A(Seguent(seg))?.EsIdentificador == true)
            {
                int vista = Seguent(seg);
                if (!t[vista].Nom.Equals("TABLES", StringComparison.OrdinalIgnoreCase))
                    throw new ErrorTSql(208, "Invalid object name 'INFORMATION_SCHEMA." + t[vista].Nom + "'.");
                // Only INFORMATION_SCHEMA.TABLES is served, without a TABLE_CATALOG column and
                // listing base tables only. SQL Server also lists views there and provides the
                // other INFORMATION_SCHEMA views.
                sb.Append("(SELECT 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')");
                return vista;
            }
            if (creacio)
            {
                if (p is "CLUSTERED" or "NONCLUSTERED" or "ROWGUIDCOL") return i;
                if (p == "WITH" && crida) return parella[seg];
                if (p == "TEXTIMAGE_ON") return Seguent(i);
                if (p == "ON" && A(seg)?.EsIdentificador == true && t[seg].Nom.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)
                    && A(Seguent(seg))?.Es("KEY") != true) return seg;
            }
            if (crida && p is "CAST" or "TRY_CAST")
            {
                int tanca = parella[seg], com = -1;
                for (int k = seg + 1; k < tanca; k++)
                {
                    if (t[k].EsSimbol("(")) k = parella[k];
                    else if (t[k].Es("AS")) com = k;
                }
                if (com < 0) throw new ErrorTSql(102, "Incorrect syntax near 'CAST'.");
                sb.Append(Conversio(Seguent(com), tanca, seg + 1, com));
                return tanca;
            }
            if (crida && p is "CONVERT" or "TRY_CONVERT")
            {
                int tanca = parella[seg];
                var args = Arguments(seg, tanca);
                if (args.Count < 2) throw new ErrorTSql(102, "Incorrect syntax near 'CONVERT'.");
                sb.Append(Conversio(args[0].de, args[0].fins, args[1].de, args[1].fins));
                return tanca;
            }
            if (crida && p == "EXISTS")
            {
                // EXISTS((SELECT …)): SQLite takes the subquery in one pair of brackets only.
                int dins = Seguent(seg);
                while (A(dins)?.EsSimbol("(") == true && parella[dins] == Anterior(parella[seg]))
                {
                    salta.Add(dins);
                    salta.Add(parella[dins]);
                    dins = Seguent(dins);
                }
            }
            if (crida && p == "ISNULL") { sb.Append("ifnull"); return i; }
            // SQLite's length counts trailing spaces, which LEN leaves out, so 'ab ' gives 3 in
            // this stub and 2 in SQL Server.
            if (crida && p == "LEN") { sb.Append("length"); return i; }
            if (crida && p == "SCOPE_IDENTITY") { sb.Append("last_insert_rowid"); return i; }
            sb.Append(tk.Text);
            return i;
        }

        List<(int de, int fins)> Arguments(int obre, int tanca)
        {
            var r = new List<(int, int)>();
            int inici = obre + 1;
            for (int k = obre + 1; k < tanca; k++)
            {
                if (t[k].EsSimbol("(")) k = parella[k];
                else if (t[k].EsSimbol(",")) { r.Add((inici, k)); inici = k + 1; }
            }
            r.Add((inici, tanca));
            return r;
        }

        // cast/convert to a type: dates and times go through the functions that keep their text form.
        string Conversio(int tipusDe, int tipusFins, int exprDe, int exprFins)
        {
            int k = tipusDe;
            while (k < tipusFins && t[k].Tipus == TipusToken.Espai) k++;
            string tipus = k < tipusFins ? t[k].Nom.ToLowerInvariant() : "";
            // Only the type name is read. A length such as varchar(3) and the style argument of
            // CONVERT are ignored, so there is none of the truncation or style formatting SQL
            // Server applies.
            string expr = Emetre(exprDe, exprFins);
            switch (tipus)
            {
                case "time": return "sqltime(" + expr + ")";
                case "date": return "sqldate(" + expr + ")";
                case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset": return "sqldatetime(" + expr + ")";
                // TRY_CAST and TRY_CONVERT map to the same plain CAST. SQLite's CAST turns text
                // that is not a number into 0, where SQL Server raises an error for CAST and gives
                // NULL for TRY_CAST.
                case "int": case "bigint": case "smallint": case "tinyint": case "bit": return "CAST(" + expr + " AS integer)";
                case "float": case "real": return "CAST(" + expr + " AS real)";
                case "decimal": case "numeric": case "money": case "smallmoney": return "CAST(" + expr + " AS numeric)";
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": return "CAST(" + expr + " AS text)";
                case "binary": case "varbinary": case "image": return "CAST(" + expr + " AS blob)";
                // Any type not listed in this switch fails, such as uniqueidentifier or xml,
                // although SQL Server defines them.
                default: throw new ErrorTSql(243, "Type " + tipus + " is not a defined system type.");
            }
        }

        // CREATE TABLE name ( columns and constraints ) [ON [PRIMARY]] …
        string CrearTaula(int iNom)
        {
            int obre = iNom;
            while (obre < t.Count && !t[obre].EsSimbol("(")) obre++;
            if (obre >= t.Count) throw new ErrorTSql(102, "Incorrect syntax near CREATE TABLE.");
            string nom = Emetre(iNom, obre).Trim();
            int tanca = parella[obre];
            var defs = Arguments(obre, tanca);

            string identitat = null;
            foreach (var (de, fins) in defs)
            {
                int k = Seguent(de - 1);
                if (k < fins && !EsRestriccio(t[k]) && t.Skip(de).Take(fins - de).Any(x => x.Es("IDENTITY"))) identitat = t[k].Nom;
            }

            var parts = new List<string>();
            foreach (var (de, fins) in defs)
            {
                int k = Seguent(de - 1);
                if (k >= fins) continue;
                if (!EsRestriccio(t[k])) { parts.Add(Columna(k, fins)); continue; }
                if (t[k].Es("INDEX")) continue;
                int clau = -1;
                for (int x = k; x < fins; x++) if (t[x].Es("PRIMARY")) { clau = x; break; }
                if (clau >= 0 && identitat != null)
                {
                    int o = clau;
                    while (o < fins && !t[o].EsSimbol("(")) o++;
                    var cols = o < fins ? t.Skip(o + 1).Take(parella[o] - o - 1).Where(x => x.EsIdentificador && !x.Es("ASC") && !x.Es("DESC")).ToList() : new List<Token>();
                    if (cols.Count == 1 && cols[0].Nom.Equals(identitat, StringComparison.OrdinalIgnoreCase)) continue;
                }
                parts.Add(Emetre(k, fins).Trim());
            }
            return "CREATE TABLE " + nom + " (" + string.Join(", ", parts) + ")";
        }

        static bool EsRestriccio(Token x) =>
            x.Es("CONSTRAINT") || x.Es("PRIMARY") || x.Es("UNIQUE") || x.Es("FOREIGN") || x.Es("CHECK") || x.Es("INDEX");

        string Columna(int k, int fins)
        {
            var sb = new StringBuilder(Delimitar(t[k].Nom));
            int i = Seguent(k);
            string tipus = "";
            if (i < fins && t[i].EsIdentificador && !EsRestriccio(t[i]) && !t[i].Es("AS"))
            {
                tipus = t[i].Nom.ToLowerInvariant();
                if (tipus == "integer") tipus = "int";
                int s = Seguent(i);
                if (s < fins && t[s].EsSimbol("("))
                {
                    string args = string.Concat(t.Skip(s).Take(parella[s] - s + 1).Select(x => x.Es("MAX") ? "2147483647" : x.Text));
                    tipus += args.Replace(" ", "");
                    i = parella[s];
                }
            }
            else i = k;
            bool esText = Regex.IsMatch(tipus, @"^(n?(var)?char|n?text|sysname)\b");
            string collacio = "NOCASE";
            bool identitat = false;
            for (int x = i + 1; x < fins; x++)
            {
                if (t[x].Es("IDENTITY"))
                {
                    // The seed and increment of IDENTITY(seed, increment) are dropped, so
                    // numbering follows SQLite's AUTOINCREMENT from 1 in steps of 1 rather than
                    // the given seed and step.
                    identitat = true;
                    salta.Add(x);
                    int s = Seguent(x);
                    if (s < fins && t[s].EsSimbol("(")) for (int y = s; y <= parella[s]; y++) salta.Add(y);
                }
                else if (t[x].Es("COLLATE"))
                {
                    salta.Add(x);
                    x = Seguent(x);
                    salta.Add(x);
                    // Every collation becomes NOCASE or BINARY. SQLite's NOCASE folds only ASCII
                    // letters, so accent sensitivity and the case folding of other letters differ
                    // from SQL Server collations.
                    if (t[x].Nom.Contains("_CS", StringComparison.OrdinalIgnoreCase) || t[x].Nom.Contains("_BIN", StringComparison.OrdinalIgnoreCase)) collacio = "BINARY";
                }
                else if (t[x].Es("SPARSE") || t[x].Es("FILESTREAM")) salta.Add(x);
                else if (t[x].EsSimbol("(")) x = parella[x];
            }
            if (identitat)
                for (int x = i + 1; x < fins; x++)
                    if (t[x].Es("PRIMARY") && A(Seguent(x))?.Es("KEY") == true) { salta.Add(x); salta.Add(Seguent(x)); }
            string resta = Emetre(i + 1, fins).Trim();
            if (identitat) sb.Append(" integer PRIMARY KEY AUTOINCREMENT");
            else if (tipus != "") sb.Append(' ').Append(tipus);
            sb.Append(' ').Append(resta);
            if (esText) sb.Append(" COLLATE ").Append(collacio);
            return sb.ToString().TrimEnd();
        }
    }

    static int[] Parelles(List<Token> t)
    {
        var p = new int[t.Count];
        var pila = new Stack<int>();
        for (int i = 0; i < t.Count; i++)
        {
            p[i] = -1;
            if (t[i].EsSimbol("(")) pila.Push(i);
            else if (t[i].EsSimbol(")"))
            {
                if (pila.Count == 0) throw new ErrorTSql(102, "Incorrect syntax near ')'.");
                int o = pila.Pop();
                p[o] = i;
                p[i] = o;
            }
        }
        if (pila.Count > 0) throw new ErrorTSql(102, "Incorrect syntax near '('.");
        return p;
    }

    // ---- Names and types of a SELECT's columns, as SQL Server gives them ----

    // The outer SELECT's items, and the type of every aliased expression of any SELECT in the statement.
    public static (List<ElementSelect> principal, Dictionary<string, string> alies) Analitzar(List<Token> tokens, Func<string, IReadOnlyList<string>, string> tipusColumna)
    {
        var t = tokens.Where(x => x.Tipus != TipusToken.Espai).ToList();
        var parella = Parelles(t);
        var taules = new List<string>();
        for (int i = 0; i + 1 < t.Count; i++)
        {
            if (!(t[i].Es("FROM") || t[i].Es("JOIN") || t[i].Es("UPDATE") || t[i].Es("INTO"))) continue;
            int j = i + 1;
            while (j + 2 < t.Count && t[j].EsIdentificador && t[j + 1].EsSimbol(".") && t[j + 2].EsIdentificador) j += 2;
            if (t[j].EsIdentificador) taules.Add(t[j].Nom);
        }

        List<ElementSelect> principal = null;
        var alies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int nivell = 0;
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].EsSimbol("(")) nivell++;
            else if (t[i].EsSimbol(")")) nivell--;
            if (!t[i].Es("SELECT")) continue;
            var elements = Elements(t, parella, i + 1, taules, tipusColumna);
            if (nivell == 0 && principal == null) principal = elements;
            foreach (var e in elements)
                if (!e.EsColumna && !e.Estrella && e.Nom != "" && e.Tipus != null) alies.TryAdd(e.Nom, e.Tipus);
        }
        return (principal, alies);
    }

    static List<ElementSelect> Elements(List<Token> t, int[] parella, int i, List<string> taules, Func<string, IReadOnlyList<string>, string> tipusColumna)
    {
        if (i < t.Count && (t[i].Es("DISTINCT") || t[i].Es("ALL"))) i++;
        if (i < t.Count && t[i].Es("TOP"))
        {
            i++;
            if (i < t.Count && t[i].EsSimbol("(")) i = parella[i];
            i++;
            if (i < t.Count && t[i].Es("PERCENT")) i++;
        }
        var r = new List<ElementSelect>();
        int inici = i;
        for (; ; i++)
        {
            bool fi = i >= t.Count || t[i].EsSimbol(")") || t[i].EsSimbol(";")
                || t[i].Es("FROM") || t[i].Es("WHERE") || t[i].Es("GROUP") || t[i].Es("ORDER") || t[i].Es("UNION")
                || t[i].Es("EXCEPT") || t[i].Es("INTERSECT") || t[i].Es("INTO") || t[i].Es("HAVING") || t[i].Es("OPTION");
            if (fi || t[i].EsSimbol(","))
            {
                if (i > inici) r.Add(Element(t.GetRange(inici, i - inici), taules, tipusColumna));
                if (fi) return r;
                inici = i + 1;
            }
            else if (t[i].EsSimbol("(")) i = parella[i];
        }
    }

    static ElementSelect Element(List<Token> e, List<string> taules, Func<string, IReadOnlyList<string>, string> tipusColumna)
    {
        if (e[^1].EsSimbol("*")) return new ElementSelect { Estrella = true };
        string nom = null;
        if (e.Count >= 3 && e[^2].Es("AS")) { nom = e[^1].Tipus == TipusToken.Cadena ? e[^1].Contingut : e[^1].Nom; e = e.GetRange(0, e.Count - 2); }
        else if (e.Count >= 3 && e[1].EsSimbol("=") && e[0].EsIdentificador) { nom = e[0].Nom; e = e.GetRange(2, e.Count - 2); }
        else if (e.Count >= 2 && e[^1].EsIdentificador && !e[^1].Es("END") && !e[^2].EsSimbol(".")
                 && (e[^2].EsSimbol(")") || e[^2].EsIdentificador || e[^2].Tipus is TipusToken.Numero or TipusToken.Cadena))
        { nom = e[^1].Nom; e = e.GetRange(0, e.Count - 1); }

        bool columna = e.Count == 1 && e[0].EsIdentificador && !e[0].Es("NULL")
            || e.Count >= 3 && e[^1].EsIdentificador && e[^2].EsSimbol(".") && e.Where((x, k) => k % 2 == 0 ? x.EsIdentificador : x.EsSimbol(".")).Count() == e.Count;
        if (columna) return new ElementSelect { EsColumna = true, Nom = nom ?? e[^1].Nom, Tipus = tipusColumna(e[^1].Nom, taules) };
        return new ElementSelect { Nom = nom ?? "", Tipus = TipusExpressio(e, taules, tipusColumna) };
    }

    static string TipusExpressio(List<Token> e, List<string> taules, Func<string, IReadOnlyList<string>, string> tipusColumna)
    {
        if (e.Count == 0) return null;
        var parella = Parelles(e);
        while (e.Count >= 2 && e[0].EsSimbol("(") && parella[0] == e.Count - 1) { e = e.GetRange(1, e.Count - 2); parella = Parelles(e); }

        if (e[0].Es("CASE"))
        {
            for (int k = 0; k < e.Count; k++)
            {
                if (e[k].EsSimbol("(")) { k = parella[k]; continue; }
                if (!e[k].Es("THEN")) continue;
                int fi = k + 1;
                while (fi < e.Count && !(e[fi].Es("WHEN") || e[fi].Es("ELSE") || e[fi].Es("END")))
                    fi = e[fi].EsSimbol("(") ? parella[fi] + 1 : fi + 1;
                return TipusExpressio(e.GetRange(k + 1, fi - k - 1), taules, tipusColumna);
            }
            return null;
        }

        if (e.Count >= 3 && e[0].Tipus == TipusToken.Paraula && e[1].EsSimbol("(") && parella[1] == e.Count - 1)
        {
            var args = new List<List<Token>>();
            int inici = 2;
            for (int k = 2; k <= e.Count - 1; k++)
            {
                if (e[k].EsSimbol("(") && k < e.Count - 1) { k = parella[k]; continue; }
                if (e[k].EsSimbol(",") || k == e.Count - 1) { args.Add(e.GetRange(inici, k - inici)); inici = k + 1; }
            }
            List<Token> a0 = args[0];
            string Arg(int n) => n < args.Count ? TipusExpressio(args[n], taules, tipusColumna) : null;
            switch (e[0].Text.ToLowerInvariant())
            {
                case "cast":
                case "try_cast":
                    int com = a0.FindLastIndex(x => x.Es("AS"));
                    return com >= 0 && com + 1 < a0.Count ? a0[com + 1].Nom.ToLowerInvariant() : null;
                case "convert":
                case "try_convert":
                    return a0.Count > 0 ? a0[0].Nom.ToLowerInvariant() : null;
                case "count": return "int";
                case "count_big": return "bigint";
                case "max": case "min": case "isnull": case "coalesce": case "abs": case "round": case "floor": case "ceiling":
                    return Arg(0);
                case "sum": case "avg":
                    string tipus = Arg(0);
                    return tipus is "tinyint" or "smallint" or "int" ? "int" : tipus == "real" ? "float" : tipus;
                case "getdate": case "getutcdate": case "current_timestamp": return "datetime";
                case "sysdatetime": return "datetime2";
                case "dateadd": return Arg(2);
                case "len": case "datalength": case "datediff": case "datepart": case "year": case "month": case "day": case "charindex":
                    return "int";
                case "scope_identity": case "ident_current": return "decimal";
                case "upper": case "lower": case "ltrim": case "rtrim": case "substring": case "replace": case "left": case "right": case "concat":
                    return "nvarchar";
                default: return null;
            }
        }

        if (e.Count == 1)
        {
            var x = e[0];
            if (x.Tipus == TipusToken.Numero)
                return x.Text.Contains('.') || x.Text.Contains('e') || x.Text.Contains('E') ? "decimal"
                    : long.TryParse(x.Text, out var v) && v <= int.MaxValue ? "int" : "decimal";
            // An N'…' literal is typed varchar here as well, while SQL Server gives it nvarchar.
            if (x.Tipus == TipusToken.Cadena) return "varchar";
            if (x.Tipus == TipusToken.Variable) return x.Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? "decimal" : x.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase) ? "int" : null;
            if (x.Es("NULL")) return null;
            if (x.Es("CURRENT_TIMESTAMP")) return "datetime";
            if (x.EsIdentificador) return tipusColumna(x.Nom, taules);
        }
        if (e.Count >= 3 && e[^1].EsIdentificador && e[^2].EsSimbol(".") && e.Count % 2 == 1) return tipusColumna(e[^1].Nom, taules);
        return null;
    }

    // ---- Scripts: sqlcmd variables and GO ----

    static readonly Regex variable = new(@"\$\((\w+)\)", RegexOptions.Compiled);
    static readonly Regex go = new(@"^\s*GO(\s+(\d+))?\s*(--.*)?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    static readonly Regex setvar = new(@"^\s*:setvar\s+(\w+)\s+(""[^""]*""|\S+)\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static List<string> Lots(string script, IDictionary<string, string> variables)
    {
        var lots = new List<string>();
        var actual = new StringBuilder();
        foreach (var linia in script.Replace("\r\n", "\n").Split('\n'))
        {
            var m = setvar.Match(linia);
            if (m.Success) { variables[m.Groups[1].Value] = m.Groups[2].Value.Trim('"'); continue; }
            string text = variable.Replace(linia, v => variables.TryGetValue(v.Groups[1].Value, out var valor) ? valor
                : throw new ErrorTSql(50000, "'" + v.Groups[1].Value + "' scripting variable not defined."));
            var g = go.Match(text);
            if (g.Success)
            {
                int vegades = g.Groups[2].Success ? int.Parse(g.Groups[2].Value) : 1;
                for (int k = 0; k < vegades; k++) lots.Add(actual.ToString());
                actual.Clear();
            }
            else actual.Append(text).Append('\n');
        }
        if (actual.ToString().Trim().Length > 0) lots.Add(actual.ToString());
        return lots;
    }
}

/*
 * Starts the site once for every test of the "Lloc" collection by running start.sh from the
 * repository root against a freshly emptied run/testdata folder, and stops it with "start.sh stop"
 * when the fixture is disposed. Each shell command goes through Executar, which waits for it and
 * throws on a non-zero exit code, so a failed start fails the fixture. The tests use the static
 * helpers: Exec runs the database tool on the same data folder, Navegador builds an HTTP client
 * aimed at Adreca, and Sql runs a parameterised batch and returns every row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace IoT_Web.Tests
{
    // The site as the README starts it (./start.sh), on a fresh data folder, shared by all tests.
    public class Lloc : IDisposable
    {
        /// <summary>
        /// Base address of the running site; Navegador sets it as the client's BaseAddress and
        /// tests attach cookies to it.
        /// </summary>
        public const string Adreca = "http://127.0.0.1:8080";
        public const string ServidorSql = "127.0.0.1,14330";
        /// <summary>
        /// Connection string for the users database, built from ServidorSql so both point at the
        /// same server.
        /// </summary>
        public const string Usuaris = "Data Source=" + ServidorSql + ";Initial Catalog=IoT_Usuaris;User ID=iot;Password=iot;";
        /// <summary>
        /// Found once, when the class is first used, by walking up from the test binaries' folder.
        /// </summary>
        public static readonly string Arrel = TrobarArrel();

        public Lloc()
        {
            // Deleting the folder before start.sh receives it through IOT_DATA makes each test run
            // begin with no data left from an earlier run.
            var dades = Path.Combine(Arrel, "run", "testdata");
            if (Directory.Exists(dades)) Directory.Delete(dades, true);
            Executar("./start.sh", dades);
        }

        public void Dispose() => Executar("./start.sh stop", null);

        static void Executar(string ordre, string dades)
        {
            var psi = new ProcessStartInfo("/bin/bash", "-c \"" + ordre + "\"") { WorkingDirectory = Arrel, UseShellExecute = false };
            // IOT_DATA is set only when a folder is given; the stop command passes null and runs
            // with the inherited environment.
            if (dades != null) psi.EnvironmentVariables["IOT_DATA"] = dades;
            using (var p = Process.Start(psi))
            {
                // WaitForExit blocks until the script ends, so the constructor returns only after
                // start.sh has exited.
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception(ordre + " exited with " + p.ExitCode);
            }
        }

        // The SQL Server stand-in's exec mode (the README's commands), a process of its own, on the tests' data folder.
        public static void Exec(string baseDades, string arguments) =>
            Executar("dotnet stubs/SqlServer/bin/SqlServer.dll exec --data run/testdata --db " + baseDades + " " + arguments, null);

        /// <summary>
        /// Climbs one parent at a time until a folder holding start.sh is found; if none is found,
        /// the root's parent is null and Path.Combine throws.
        /// </summary>
        static string TrobarArrel()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        // A browser: keeps its cookies, does not follow redirects so tests can see them.
        public static HttpClient Navegador(CookieContainer galetes = null) =>
            new HttpClient(new HttpClientHandler { CookieContainer = galetes ?? new CookieContainer(), AllowAutoRedirect = false })
            { BaseAddress = new Uri(Adreca), Timeout = TimeSpan.FromMinutes(5) };

        /// <summary>
        /// A null parameter value is sent as DBNull.Value. The do/while over NextResult collects
        /// the rows of every result set of the batch into one list. A statement that returns no
        /// rows, such as an INSERT, gives an empty list.
        /// </summary>
        public static List<object[]> Sql(string connexio, string sql, params (string nom, object valor)[] parametres)
        {
            var files = new List<object[]>();
            using (var conn = new SqlConnection(connexio))
            using (var cmd = new SqlCommand(sql, conn))
            {
                foreach (var p in parametres) cmd.Parameters.AddWithValue(p.nom, p.valor ?? DBNull.Value);
                conn.Open();
                using (var r = cmd.ExecuteReader())
                    do
                        while (r.Read())
                        {
                            var fila = new object[r.FieldCount];
                            r.GetValues(fila);
                            files.Add(fila);
                        }
                    while (r.NextResult());
            }
            return files;
        }
    }

    /// <summary>
    /// Tests marked [Collection("Lloc")] share this one Lloc instance, so the site starts once, and
    /// xUnit does not run tests of the same collection in parallel.
    /// </summary>
    [CollectionDefinition("Lloc")]
    public class LlocCollection : ICollectionFixture<Lloc> { }
}

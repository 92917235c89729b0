using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Lives in the ASP.NET application domain of a copy of web/ and runs test code there, inside a
    /// request context, so web.config, the cache and the providers work as in the site.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        public void Run(Action action)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            try { action(); }
            catch (Exception e) { throw new Exception(e.ToString()); }
            finally { HttpContext.Current = null; }
        }
    }

    /// <summary>
    /// Starts the hosted site once per test run, over the test database made by setup-db.sh.
    /// </summary>
    public static class Site
    {
        public const string TestDatabase = "telvatec_test";
        private static SiteHost _host;
        private static string _connectionString;

        /// <summary>
        /// Runs the action in the site's domain; it must capture nothing, since it crosses domains.
        /// </summary>
        public static void Run(Action action)
        {
            Host.Run(action);
        }

        /// <summary>Runs test data SQL against the test database.</summary>
        public static void Sql(string sql)
        {
            var host = Host;
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static string SiteDirectory { get; private set; }

        public static SiteHost Host
        {
            get
            {
                lock (typeof(Site))
                {
                    if (_host == null)
                        _host = Start();
                    return _host;
                }
            }
        }

        private static SiteHost Start()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "web", "web.config")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string site = Path.Combine(root, "tests", "site");
            if (Directory.Exists(site))
                Directory.Delete(site, true);
            Copy(Path.Combine(root, "web"), site);
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(site, "bin", Path.GetFileName(dll)), true);

            string config = Path.Combine(site, "web.config");
            string text = File.ReadAllText(config).Replace("Database=telvatec;", "Database=" + TestDatabase + ";");
            File.WriteAllText(config, text);
            int start = text.IndexOf("Host=");
            _connectionString = text.Substring(start, text.IndexOf('"', start) - start);
            SiteDirectory = site;
            return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", site);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}

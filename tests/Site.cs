using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using SiteServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Lives in the ASP.NET application domain of a copy of web/: runs test code there, inside a
    /// request context, so web.config, the cache and the providers work as in the site, and
    /// serves requests through the same domain.
    /// </summary>
    public class TestSiteHost : SiteHost
    {
        public void Run(Action action)
        {
            Call<object>(() => { action(); return null; });
        }

        public T Call<T>(Func<T> function)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            try { return function(); }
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
        private static TestSiteHost _host;

        /// <summary>
        /// Runs the action in the site's domain; it must capture nothing, since it crosses domains.
        /// </summary>
        public static void Run(Action action)
        {
            Host.Run(action);
        }

        public static T Run<T>(Func<T> function)
        {
            return Host.Call(function);
        }

        /// <summary>
        /// Requests a site address ("blog/post/1/a.aspx?x=1") with the cookies given, posting the
        /// form fields when there are any.
        /// </summary>
        public static SiteResponse Request(string url, string cookies = null, string form = null)
        {
            string[] parts = url.Split(new[] { '?' }, 2);
            List<string[]> headers = new List<string[]>();
            if (cookies != null)
                headers.Add(new[] { "Cookie", cookies });
            if (form != null)
                headers.Add(new[] { "Content-Type", "application/x-www-form-urlencoded" });
            return Host.Process(form == null ? "GET" : "POST", parts[0], parts.Length > 1 ? parts[1] : "",
                headers.ToArray(), form == null ? null : Encoding.UTF8.GetBytes(form), 80);
        }

        /// <summary>
        /// Posts the form of a page back to its action, with its hidden fields and the fields given
        /// by the end of their names.
        /// </summary>
        public static SiteResponse Submit(SiteResponse page, string cookies, params string[] fields)
        {
            string html = page.Text;
            StringBuilder form = new StringBuilder();
            foreach (Match hidden in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form.Append(hidden.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(hidden.Groups[2].Value)) + "&");
            for (int i = 0; i < fields.Length; i += 2)
            {
                string name = Regex.Match(html, "name=\"([^\"]*" + Regex.Escape(fields[i]) + ")\"").Groups[1].Value;
                form.Append(HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(fields[i + 1]) + "&");
            }
            string action = HttpUtility.HtmlDecode(Regex.Match(html, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value);
            return Request(action.TrimStart('/'), cookies, form.ToString());
        }

        /// <summary>Signs in through Login.aspx; returns the cookie, or null.</summary>
        public static string SignIn(string userName, string password)
        {
            SiteResponse login = Request("Login.aspx");
            return AuthCookie(Submit(login, null, "UserName", userName, "Password", password, "LoginButton", "Log In"));
        }

        /// <summary>The text of a page's title.</summary>
        public static string Title(SiteResponse page)
        {
            return Regex.Match(page.Text, "<title>([^<]*)</title>").Groups[1].Value.Trim();
        }

        /// <summary>The sign-in cookie that a response sets, or null.</summary>
        public static string AuthCookie(SiteResponse response)
        {
            foreach (KeyValuePair<string, string> header in response.Headers)
                if (header.Key == "Set-Cookie" && !header.Value.StartsWith("ASP.NET_SessionId"))
                    return header.Value.Split(';')[0];
            return null;
        }

        public static string SiteDirectory { get; private set; }

        public static TestSiteHost Host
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

        private static TestSiteHost Start()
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
            SiteDirectory = site;
            return (TestSiteHost)ApplicationHost.CreateApplicationHost(typeof(TestSiteHost), "/", site);
        }

        /// <summary>
        /// Starts the test site once more, under the virtual path given, from its own copy: two
        /// sites over one folder share, and clean, ASP.NET's compiled files.
        /// </summary>
        public static TestSiteHost StartCopy(string name, string virtualPath)
        {
            string copy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            if (Directory.Exists(copy))
                Directory.Delete(copy, true);
            Run(() => { });
            Copy(SiteDirectory, copy);
            return (TestSiteHost)ApplicationHost.CreateApplicationHost(typeof(TestSiteHost), virtualPath, copy);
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

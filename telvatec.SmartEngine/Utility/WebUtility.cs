/*
 * Builds the site's URL roots from the "telvatec.VirtualRoot" app setting and caches each string
 * in the application cache without expiry. Each root after the base one is made by adding a folder
 * name to another root. WebHelpers uses these roots to add script includes and stylesheet links to
 * pages and to build link lists that mark the entry for the current URL.
 */
using System;
using System.Collections.Generic;
using System.Text;

using telvatec.SmartEngine.Cache;
using System.Web.Configuration;
using System.Web;

namespace telvatec.SmartEngine.Utility
{
    public class WebRoots
    {
        /// <summary>
        /// Maps the "telvatec.VirtualRoot" app setting, for example "~/", to an absolute path such
        /// as "/site/", which every other root below is built on.
        /// </summary>
        public static string GetRelativeWebRoot()
        {           
            // Cached with no expiry, so a change to the app setting is only seen after the cache
            // entry is removed or the application restarts.
            string url =  (string )DataCache.GetCache("telvatec_RelativeWebRoot");
            if (url == null)
            {
                url = System.Web.VirtualPathUtility.ToAbsolute(WebConfigurationManager.AppSettings["telvatec.VirtualRoot"]);
                DataCache.SetCache("telvatec_RelativeWebRoot", url);
            }
            return url;
     
        }
        /// <summary>
        /// Scheme, host and port are taken from the current request, so one request's host is
        /// never handed to another.
        /// </summary>
        public static string GetWebRoot()
        {
            return System.Web.HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + GetRelativeWebRoot();
        }
     
        /// <summary>
        /// With the relative root "/site/", this gives "/site/ClientScripts/".
        /// </summary>
        public static string GetClientScriptsRoot()
        {
            string url = (string)DataCache.GetCache("telvatec_ClientScriptsRoot");
            if (url == null)
            {
                url = GetRelativeWebRoot();
                url += "ClientScripts/";
                DataCache.SetCache("telvatec_ClientScriptsRoot", url);
            }
            return url;
        }
        public static string GetThemesRoot()
        {
            string url = (string)DataCache.GetCache("telvatec_ThemesRoot");
            if (url == null)
            {
                url = GetRelativeWebRoot();
                url += "Themes/";
                DataCache.SetCache("telvatec_ThemesRoot", url);
            }
            return url;
        }
        /// <summary>
        /// WebPageController appends each module's ModuleUrl to this root, for example
        /// "/site/Modules/" plus "News.ascx".
        /// </summary>
        public static string GetModulesRoot()
        {
            string url = (string)DataCache.GetCache("telvatec_ModulesRoot");
            if (url == null)
            {
                url = GetRelativeWebRoot();
                url += "Modules/";
                DataCache.SetCache("telvatec_ModulesRoot", url);
            }
            return url;
        }
        public static string GetAdminRoot()
        {
            string url = (string)DataCache.GetCache("telvatec_AdminRoot");
            if (url == null)
            {
                url = GetRelativeWebRoot();
                url += "Admin/";
                DataCache.SetCache("telvatec_AdminRoot", url);
            }
            return url;
        }
        /// <summary>
        /// Built on the admin root, for example "/site/Admin/Pages/".
        /// </summary>
        public static string GetAdminPagesRoot()
        {
            string url = (string)DataCache.GetCache("telvatec_AdminPagesRoot");
            if (url == null)
            {
                url = GetAdminRoot();
                url += "Pages/";
                DataCache.SetCache("telvatec_AdminPagesRoot", url);
            }
            return url;
        }
        public static string GetResourcesRoot()
        {
            string url = (string)DataCache.GetCache("telvatec_ResourcesRoot");
            if (url == null)
            {
                url = GetRelativeWebRoot();
                url += "Resources/";
                DataCache.SetCache("telvatec_ResourcesRoot", url);
            }
            return url;
        }
    }

    public class WebHelpers
    {
        /// <summary>
        /// Registers the include under the file name as its key. It returns true the first time for
        /// a page and false if that key is already registered on the page.
        /// </summary>
        public static bool AddClientScript(System.Web.UI.Page page ,string scriptfile)
        {
            string url = WebRoots.GetClientScriptsRoot() + scriptfile;
            
            
            System.Web.UI.ClientScriptManager cm = page.ClientScript;
            if (!cm.IsClientScriptIncludeRegistered(scriptfile))
            {
                cm.RegisterClientScriptInclude(scriptfile, url);
                return true;
            }
            else
                return false;

        }
        /// <summary>
        /// Stylesheets are looked up under the client scripts root. Nothing is added when the page
        /// has no server-side head.
        /// </summary>
        public static void AddClientCss(System.Web.UI.Page page, string cssfile)
        {
            System.Web.UI.HtmlControls.HtmlGenericControl link = new System.Web.UI.HtmlControls.HtmlGenericControl("link");
            link.Attributes["type"] = "text/css";
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["href"] = WebRoots.GetClientScriptsRoot() + cssfile;
            if (page.Header != null)
                page.Header.Controls.Add(link);
        }
        #region GenerateBulletedListHyperLinks
        /// <summary>
        /// Links must have at least as many entries as TextArray, since each text is paired with
        /// the link at the same index.
        /// </summary>
        public static string GenerateBulletedListHyperLinks(string css, string[] TextArray, string[] Links)
        {
            StringBuilder output = new StringBuilder();
            output.Append("<ul class=\"" + css + "\">");
            for (int i = 0; i < TextArray.Length; i++)
            {
                string line = "<li><a href=\"{0}\">{1}</a></li>";
                output.AppendFormat(line, Links[i], TextArray[i]);
            }
            output.Append("</ul>");
            return output.ToString();
        }
        public static string GenerateBulletedListHyperLinks(string css, string[] TextArray, string[] Links, string currentUrl)
        {
            StringBuilder output = new StringBuilder();

            string normalLine = "<li><a href=\"{0}\">{1}</a></li>";
            string currentLine = "<li id=\"current\"><a href=\"{0}\">{1}</a></li>";

            output.Append("<ul class=\"" + css + "\">");
            string cleanPath = null;
            for (int i = 0; i < TextArray.Length; i++)
            {
                cleanPath = Links[i];
                if (Links[i].EndsWith(".aspx"))
                    cleanPath = Links[i].Remove(Links[i].Length - 5);
                // Every link must start with the current web root, or Remove cuts the wrong part
                // or throws when the link is shorter than the root.
                cleanPath = cleanPath.Remove(0, WebRoots.GetWebRoot().Length).ToLower();
                // Every link whose trimmed path appears anywhere in the lowercased current URL
                // gets the "current" id.
                if (currentUrl.ToLower().Contains(cleanPath))
                    output.AppendFormat(currentLine, Links[i], TextArray[i]);
                else
                    output.AppendFormat(normalLine, Links[i], TextArray[i]);

            }
            output.Append("</ul>");
            return output.ToString();
        } 
        #endregion
    }
}

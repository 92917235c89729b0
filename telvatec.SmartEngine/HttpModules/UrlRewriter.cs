using System;
using System.Web;
using System.Collections;
using telvatec.SmartEngine.Site;
using telvatec.SmartEngine.Utility;

namespace telvatec.SmartEngine.HttpModules
{
    /// <summary>
    /// Sends requests for Default.aspx and Designer.aspx to a PageId, using the site front page
    /// when none is given.
    /// </summary>
    public class UrlRewriter : IHttpModule
    {
       
        public void Dispose()
        {

        }

        // url rewriter works for files only not directories
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }

        void context_BeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            // The path is lowercased, so the switch in HandleURL matches without regard to case.
            string url = context.Request.Url.AbsolutePath.ToLower();
            string newurl = HandleURL(url, context);
            // Runs for every request; paths that are not handled are left as they are, so a
            // rewrite made by another module stands.
            if (newurl != url)
                context.RewritePath(newurl);
        }

        private string HandleURL(string url, HttpContext context)
        { 
            string root = WebRoots.GetRelativeWebRoot();
            // Assumes the path starts with the relative web root; a shorter path is left as it is.
            if (url.Length < root.Length)
                return url;
            string rel = url.Remove(0, root.Length);

            // Only the first segment after the root is checked; "sub/default.aspx" is not matched.
            string[] pages = rel.Split('/');
            IEnumerator enu = pages.GetEnumerator();

            enu.MoveNext();

            switch (((string)enu.Current).ToLower())
            {
                case "default.aspx":
                    return HandleDefaultPage(enu, context, root, rel, url);

                case "designer.aspx":
                    return HandleDesignerPage(enu, context, root, rel, url); 
            }

            return url;
        }

        /// <summary>
        /// This function handles default page for the 
        /// site. Default.aspx?PageId=0 etc
        /// </summary>
        /// <param name="enu"></param>
        /// <param name="context"></param>
        /// <param name="root"></param>
        /// <param name="rel"></param>
        /// <param name="url"></param>
        private string HandleDefaultPage(IEnumerator enu, HttpContext context,
                                            string root, string rel, string url)
        {

            // With no PageId, SiteSettings.FrontPage is used, so a front page of 7 gives root +
            // "Default.aspx?PageId=7"; the request's other query values are kept.
            if (context.Request.QueryString["PageId"] == null)
                return root + "Default.aspx?PageId=" + SiteSettings.FrontPage + (context.Request.Url.Query.Length > 0 ? "&" + context.Request.Url.Query.Substring(1) : "");
            else
                return root + "Default.aspx" + context.Request.Url.Query;
        }

        /// <summary>
        /// This function handles the designer page which is used to render the 
        /// scripting engine
        /// </summary>
        /// <param name="enu"></param>
        /// <param name="context"></param>
        /// <param name="root"></param>
        /// <param name="rel"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private string HandleDesignerPage(IEnumerator enu, HttpContext context,
                                            string root, string rel, string url)
        {

            // Works the same way as HandleDefaultPage, but targets Designer.aspx.
            if(context.Request.QueryString["PageId"] == null)
                return root + "Designer.aspx?PageId=" + SiteSettings.FrontPage + (context.Request.Url.Query.Length > 0 ? "&" + context.Request.Url.Query.Substring(1) : "");
            else
                return root + "Designer.aspx" + context.Request.Url.Query;
        }
    }
}

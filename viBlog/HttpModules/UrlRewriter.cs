/*
 * Rewrites friendly blog paths under the application's relative web root into query strings on
 * Default.aspx before the request is handled. Init hooks BeginRequest, and the handler lowercases
 * the request path. HandleURL strips the web root and walks the '/'-separated segments with an
 * enumerator, and the path is rewritten only when the result differs from the input. Paths whose
 * first segment is not "blog", with or without ".aspx", come back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Web;
using telvatec.SmartEngine.Utility;
using viBlog.Controllers;

namespace viBlog.HttpModules
{
    /// <summary>
    /// Handles URL Rewriting for viBlog modules
    /// </summary>
    public class UrlRewriter : IHttpModule
    {
        /// <summary>
        /// The module keeps no fields, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }

        void context_BeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            // AbsolutePath excludes the query string. Lowercasing makes segment matching
            // case-insensitive, but it also lowercases the values copied into the new query
            // string.
            string url = context.Request.Url.AbsolutePath.ToLower();
            string temp = HandleURL(url, context);
            // Unchanged paths are not rewritten, so non-blog requests pass through as they came.
            if (temp != url)
                context.RewritePath(temp);
            
        }

        /// <summary>
        /// Handles the URL Rewriting along the virtual path of the application.
        /// </summary>
        /// <param name="url">Request URL</param>
        /// <returns>Real internal URL</returns>
        private string HandleURL(string url, HttpContext context)
        {
            string vpath = WebRoots.GetRelativeWebRoot();
            // Assumes the path starts with the relative web root; for example, root "/site/" with
            // "/site/blog/post/12/x.aspx" leaves "blog/post/12/x.aspx". A shorter path is left as
            // it is.
            if (url.Length < vpath.Length)
                return url;
            string fullpath = url.Remove(0, vpath.Length);

            string[] parts = fullpath.Split('/');

            System.Collections.IEnumerator enu = parts.GetEnumerator();

            // Split always yields at least one element, so this first MoveNext succeeds; for an
            // empty remainder the segment is the empty string.
            enu.MoveNext();
            if (TrimExtension(((string)enu.Current)).ToLower() == "blog")
            {
                // A bare "blog" or "blog.aspx" maps to the blog page with no further parameters.
                // "blog/" instead yields an empty next segment, which matches no case and leaves
                // the URL unchanged.
                if (!enu.MoveNext())
                    return vpath + "Default.aspx?PageId=" + BlogController.BlogPageId;

                switch (((string)enu.Current).ToLower())
                {
                    // For "blog/post/12/x.aspx", the next segment "12" becomes PostId=12, and the
                    // slug after it is ignored.
                    case "post":
                        if (enu.MoveNext())
                            return vpath + "Default.aspx?PageId=" + BlogController.BlogPageId + "&PostId=" + TrimExtension((string)enu.Current);
                        break;
                    case "category":
                        if (enu.MoveNext())
                            return vpath + "Default.aspx?PageId=" + BlogController.BlogPageId + "&Category=" + TrimExtension((string)enu.Current);
                        break;
                    case "tag":
                        if (enu.MoveNext())
                            return vpath + "Default.aspx?PageId=" + BlogController.BlogPageId + "&Tag=" + TrimExtension((string)enu.Current);
                        break;
                    case "author":
                        if (enu.MoveNext())
                            return vpath + "Default.aspx?PageId=" + BlogController.BlogPageId + "&Author=" + TrimExtension((string)enu.Current);
                        break;
                    case "archive":
                        // This case needs both a year segment and a month segment, and only the
                        // month has ".aspx" trimmed. With only a year present, the URL is left
                        // unchanged.
                        if (enu.MoveNext())
                        {
                            string y = (string)enu.Current;
                            if (enu.MoveNext())
                            {
                                string m = TrimExtension((string)enu.Current);
                                return vpath + "Default.aspx?PageId=" + BlogController.BlogPageId + "&Year=" + y + "&Month=" + m;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            return url;
        }

        /// <summary>
        /// Drops everything from the last dot, but only for names ending in ".aspx", so "x.aspx"
        /// becomes "x" and "x.html" is kept.
        /// </summary>
        private string TrimExtension(string url)
        {
            if (url.EndsWith(".aspx"))
                return url.Remove(url.LastIndexOf('.'));

            return url;
        }
    }
}

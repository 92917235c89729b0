/*
 * An HTTP module that, at the start of each request, maps friendly forum paths to Default.aspx
 * query strings, with PageId values read from BaseController settings. The handler lower-cases the
 * path, and HandleURL strips the web root and walks the slash-separated segments. It recognises
 * forum, forum/id, forum/thread/id and the two editor forms, and returns either a rewritten URL or
 * the path unchanged. RewritePath is called only when the result differs.
 */
using System;
using System.Web;
using viForum.Controllers;
using viForum.Classes;
using System.Collections;

using telvatec.SmartEngine.Utility;

namespace viForum.HttpModules
{
    public class UrlRewriter : IHttpModule
    {
        public void Dispose()
        {

        }
        /// <summary>
        /// Hooking BeginRequest lets the path be rewritten before the request is mapped to a page
        /// handler.
        /// </summary>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }
        private void context_BeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            
            // Lower-casing the path here makes every later segment match regardless of case; a
            // path that nothing matches is left as it is.
            string path = context.Request.Url.AbsolutePath.ToLower();
            string pathAndQuery = HandleURL(path, context);
            if (pathAndQuery != path)
                context.RewritePath(pathAndQuery);
        }

        private string HandleURL(string url, HttpContext context)
        {
            string webRootRelativePath = WebRoots.GetRelativeWebRoot();
           
            // Assumes every request path begins with the relative web root; a shorter path, such as
            // the application folder without its slash, is left as it is.
            if (url.Length < webRootRelativePath.Length)
                return url;
            // Drops as many leading characters as the web root has. With a web root of /app/, the
            // path /app/forum/5.aspx becomes forum/5.aspx and splits into forum and 5.aspx.
            string relativeUrl = url.Remove(0, webRootRelativePath.Length);
            
            string[] urlParts = relativeUrl.Split('/');
            IEnumerator urlPartsEnum = urlParts.GetEnumerator();
            // Split always yields at least one element, so this MoveNext succeeds. An empty
            // relative path gives one empty segment, which matches nothing.
            urlPartsEnum.MoveNext();

            if (TrimExtension((string)urlPartsEnum.Current).ToLower() == "forum")
            {
                // With no segment after forum, the request goes to the front page. A trailing
                // slash, as in forum/, adds an empty segment instead, which matches nothing below.
                if (!urlPartsEnum.MoveNext())
                    return webRootRelativePath + "Default.aspx?PageId=" + viForum.Controllers.BaseController.ForumPageId;

                int forumId = 0;
                // A numeric segment is a forum id, and the path is rewritten only if GetForum
                // finds that forum. For example, forum/5.aspx gives Default.aspx?PageId=(thread
                // list page id)&ForumId=5.
                if (Int32.TryParse(TrimExtension((string)urlPartsEnum.Current), out forumId))
                {
                    Forum forum = ForumController.GetForum(forumId);
                    if (forum != null)
                        return webRootRelativePath + "Default.aspx?PageId=" + BaseController.ForumThreadListPageId + "&ForumId=" + forumId;
                }
                else
                {
                    if (TrimExtension((string)urlPartsEnum.Current).ToLower() == "thread")
                    {
                        if (urlPartsEnum.MoveNext())
                        {
                            int threadId = 0;
                            if (Int32.TryParse(TrimExtension((string)urlPartsEnum.Current), out threadId))
                            {
                                // ForumId is taken from the thread record, not the URL. An unknown
                                // thread falls through to the editor check, which cannot match a
                                // number, so the path is returned unchanged.
                                Thread thread = ThreadController.GetThread(threadId);
                                if (thread != null)
                                    return webRootRelativePath + "Default.aspx?PageId=" + BaseController.ForumThreadPageId + "&ThreadId=" + threadId + "&ForumId=" + thread.ForumId;
                            }
                        }

                    }

                    if (TrimExtension((string)urlPartsEnum.Current).ToLower() == "editor")
                    {
                        if (urlPartsEnum.MoveNext())
                        {
                            // The action segment is compared without TrimExtension, so
                            // addthread.aspx matches neither case.
                            switch (((string)urlPartsEnum.Current).ToLower())
                            {
                                case "addthread":
                                    if (urlPartsEnum.MoveNext())
                                        return webRootRelativePath + "Default.aspx?PageId=" + BaseController.ForumEditorPageId + "&AddThread=True&ForumId=" + TrimExtension((string)urlPartsEnum.Current);
                                    break;
                                // Expects editor/addreply/3/15.aspx, which gives ForumId=3 and
                                // ThreadId=15. Neither id is parsed or looked up, and with only
                                // one segment after addreply no rewrite happens.
                                case "addreply":
                                    string fId = "";
                                    if (urlPartsEnum.MoveNext())
                                        fId = (string)urlPartsEnum.Current;
                                    if (urlPartsEnum.MoveNext())
                                        return webRootRelativePath + "Default.aspx?PageId=" + BaseController.ForumEditorPageId + "&AddReply=True&ForumId=" + fId + "&ThreadId=" + TrimExtension((string)urlPartsEnum.Current);

                                    break;
                            }
                        }
                    }
                }


            }
            return url;
        }

        /// <summary>
        /// Strips only a trailing .aspx, cutting at the last dot, so 5.aspx becomes 5 while 5.htm
        /// is returned as is.
        /// </summary>
        private string TrimExtension(string url)
        {
            if (url.EndsWith(".aspx"))
                return url.Remove(url.LastIndexOf('.'));
            else 
                return url;
        }

    }
}

/*
 * Rewrites lowercase request paths under the site's web root that start with a "news" segment into
 * Default.aspx query strings, hooking BeginRequest and calling RewritePath. HandleURL walks the
 * path segments in order: category, then either a numeric news id or a subcategory, then
 * optionally a news id under that subcategory. Each segment is looked up through the controllers.
 * A failed lookup, a page id of zero or an unexpected shape returns the path unchanged, so no
 * rewrite happens.
 */
using System;
using System.Collections.Generic;

using System.Web;

using System.Collections;

using viNews.Classes;
using viNews.Controllers;
using telvatec.SmartEngine.Utility;

namespace viNews.HttpModules
{
    public class UrlRewriter : IHttpModule
    {
        public void Dispose()
        {

        }

        /// <summary>
        /// Hooking BeginRequest lets the rewrite happen before the request path is mapped to a
        /// handler.
        /// </summary>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }

        void context_BeginRequest(object sender, EventArgs e)
        {
            // Every request passes through here, including static files; unmatched paths are
            // left as they are.
            HttpContext context = ((HttpApplication)sender).Context;

            // Lowering makes slug and "news" matching case-insensitive; AbsolutePath excludes the
            // query string.
            String url = context.Request.Url.AbsolutePath.ToLower();

            String rewriteUrl = HandleURL(url, context);

            //The following code example changes the path to a .aspx file.
            // This is possible because the HttpContext.RewritePath(String) method
            // changes the path internally, so all subsequent parsing of the request
            // is based on the new path.
            if (rewriteUrl != url)
                context.RewritePath(rewriteUrl);
        }

        String HandleURL(String url, HttpContext context)
        {

            String webRoot = WebRoots.GetRelativeWebRoot();

            // Assumes the lowered path starts with the relative web root; a shorter path is left
            // as it is.
            if (url.Length < webRoot.Length)
                return url;
            // For a web root of "/" and "/news/sports/42/title", this leaves
            // "news/sports/42/title", which splits into four segments.
            String absoluteURI = url.Remove(0, webRoot.Length);

            String[] arr = absoluteURI.Split('/');
            IEnumerator ie = arr.GetEnumerator();

            // Split always returns at least one element, so this first move succeeds even for an
            // empty remainder.
            ie.MoveNext();
            if (TrimExtension((string)ie.Current).ToLower() == "news")
            {
                // A bare "news" segment rewrites to the front page.
                if (!ie.MoveNext())
                    return webRoot + "Default.aspx?PageId=" + BaseController.FrontPageId;
                else
                {
                    // The second segment is the category slug, with any .aspx suffix removed.
                    Category category = CategoryController.GetCategory(TrimExtension((string)ie.Current), 0);
                    if (category == null)
                    {
                        return url;
                    }

                    int id;
                    News news;
                    String categorySlug;
                    Category subCategory;

                    if (!ie.MoveNext())
                    {
                        // A category with no page id of its own is not rewritten.
                        if (category.PageId > 0)
                            return webRoot + "Default.aspx?PageId=" + category.PageId + "&CategoryId=" + category.CategoryId;
                        else
                            return url;
                    }

                    // Exactly four segments means news/category/id/extra: the third segment must
                    // parse as an integer as it stands, with no .aspx trimmed, and the fourth is
                    // never read. Any other count, including three, is read as
                    // news/category/subcategory.
                    if (arr.Length == 4)
                    {
                        id = 0;
                        if (Int32.TryParse((string)ie.Current, out id))
                        {
                            news = NewsController.GetNews(id);
                            if (news != null)
                            {
                                // Zero means the category has no content page of its own, so the
                                // site-wide ContentPageId is used.
                                if (category.ContentPageId == 0)
                                    return webRoot + "Default.aspx?PageId=" + BaseController.ContentPageId + "&NewsId=" + news.NewsId + "&CategoryId=" + category.CategoryId;
                                else
                                    return webRoot + "Default.aspx?PageId=" + category.ContentPageId + "&NewsId=" + news.NewsId + "&CategoryId=" + category.CategoryId;
                            }
                        }
                    }
                    else
                    {
                        categorySlug = TrimExtension((string)ie.Current);
                        subCategory = CategoryController.GetCategory(categorySlug, category.CategoryId);
                        if (subCategory == null)
                        {
                            return url;
                        }

                        if (!ie.MoveNext())
                        {
                            if (subCategory.PageId > 0)
                                return webRoot + "Default.aspx?PageId=" + subCategory.PageId + "&CategoryId=" + category.CategoryId + "&SubCategoryId=" + subCategory.CategoryId;
                            else
                                return url;
                        }

                        // With five segments, the fourth is the news id and the fifth is not read.
                        if (arr.Length == 5)
                        {
                            id = 0;
                            if (Int32.TryParse((string)ie.Current, out id))
                            {
                                news = NewsController.GetNews(id);
                                if (news != null)
                                {
                                    // The parent category's ContentPageId, not the subcategory's,
                                    // chooses the content page here.
                                    if (category.ContentPageId == 0)
                                        return webRoot + "Default.aspx?PageId=" + BaseController.ContentPageId + "&NewsId=" + news.NewsId + "&CategoryId=" + category.CategoryId + "&SubCategoryId=" + subCategory.CategoryId;
                                    else
                                        return webRoot + "Default.aspx?PageId=" + category.ContentPageId + "&NewsId=" + news.NewsId + "&CategoryId=" + category.CategoryId + "&SubCategoryId=" + subCategory.CategoryId;
                                }
                            }
                        }
                    }
                }
            }

            return url;
        }

        String TrimExtension(String url)
        {
            // Only a lowercase ".aspx" suffix is removed, cut at the last dot: "sports.aspx"
            // becomes "sports", while "sports.html" is returned unchanged.
            if (url.EndsWith(".aspx"))
                return url.Remove(url.LastIndexOf('.'));
            else
                return url;
        }
    }
}

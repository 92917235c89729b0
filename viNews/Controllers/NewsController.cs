#region "references"
using System.Data;
using System.Collections.Generic;
using viNews.Providers;
using viNews.Classes;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Utility;
#endregion // references

namespace viNews.Controllers
{
    /// <summary>
    /// News Controller
    /// <para>Contains methods to access and manage News related data</para>
    /// </summary>
    public class NewsController
    {
        #region "constants"
        /// <summary>
        /// Key used for caching actual news data object
        /// </summary>
        private const string KEY_NEWS = "news_{0}";

        /// <summary>
        /// Key used for caching news draft object
        /// </summary>
        private const string KEY_DRAFT = "newsDraft_{0}";

        /// <summary>
        /// Time for which news object have to be cached (in minutes) 
        /// </summary>
        private const int NEWS_EXPIRY = 20;

        /// <summary>
        /// Key used for caching news description 
        /// </summary>
        private const string KEY_NEWS_DESCRIPTION = "newsDescription_{0}";

        /// <summary>
        /// Key used for caching draft news description
        /// </summary>
        private const string KEY_DRAFT_DESCRIPTION = "newsDraftDescription_{0}";

        /// <summary>
        /// Time for which news description have to be cached (in minutes) 
        /// </summary>
        private const int NEWS_DESCRIPTION_EXPIRY = 20;


        /// <summary>
        /// Key used for caching news url 
        /// </summary>
        private const string KEY_NEWS_URL = "newsUrl_{0}";

        /// <summary>
        /// Time for which news url have to be cached (in minutes) 
        /// </summary>
        private const int NEWS_BY_URL_EXPIRY = 20;

        /// <summary>
        /// Cache dependency marker
        /// </summary>
        private const string viNews = "news";

        /// <summary>
        /// URL Extension
        /// </summary>
        public const string viNewsExtension = ".aspx";
        #endregion // constants

        #region "public methods"
        #region "AddnNews"
        /// <summary>
        /// Add a News
        /// </summary>
        /// <param name="news">News Object</param>
        /// <param name="description">Description of the News</param>
        /// <returns>Unique NewsId</returns>
        public static int AddNews(News news, string description)
        {
            // The provider call is expected to return the new id in the first column; the
            // remaining fields travel in the order the provider signature expects.
            // Stays 0 when the reader yields no row or only nulls, so callers cannot tell a failed
            // insert from a missing id by anything but 0.
            int id = 0;
            using (IDataReader dr = viNewsDataProvider.Provider
                .AddNews(
                        news.Title,
                        news.Date,
                        news.Category,
                        news.ImageUrl,
                        news.Author,
                        news.Summary,
                        news.Publish,
                        news.Url,
                        description))
            {
                // Every row is read, so with several rows the last non-null first column wins.
                while (dr.Read())
                {
                    if (dr[0] != System.Convert.DBNull)
                        id = (int)dr[0];
                }
            }

            // Drops every cache entry tied to the "news" marker so lists, counts and links built
            // before the insert are not served stale.
            DataCache.DeleteCacheMultiple(viNews);

            return id;
        }
        #endregion // AddnNews

        #region "DeleteNews"
        /// <summary>
        /// Delete a News
        /// </summary>
        /// <param name="NewsId"> Unique Id of News</param>
        public static void DeleteNews(int NewsId)
        {
            // The cache is cleared only after the provider returns; if the delete throws, cached
            // copies remain.
            viNewsDataProvider.Provider.DeleteNews(NewsId);

            DataCache.DeleteCacheMultiple(viNews);
        }
        #endregion "DeleteNews"

        #region "UpdateNews"
        /// <summary>
        /// Update a News
        /// </summary>
        /// <param name="news">News</param>
        /// <param name="description">Description of the News</param>
        public static void UpdateNews(News news, string description)
        {
            // NewsId picks the row to change; all other fields overwrite the stored ones,
            // including Url, which the caller must supply raw rather than as the generated link.
            viNewsDataProvider.Provider
                .UpdateNews
                    (
                        news.NewsId,
                        news.Title,
                        news.Date,
                        news.Category,
                        news.ImageUrl,
                        news.Author,
                        news.Summary,
                        news.Publish,
                        news.Url,
                        description
                    );

            // The cached link for this item is keyed by NewsId and may still hold the old category
            // path until this clears it.
            DataCache.DeleteCacheMultiple(viNews);
        }
        #endregion "UpdateNews"

        #region "GetNews"
        /// <summary>
        /// Get News Based on NewsId
        /// <para>Returns null if news is unpublished</para>
        /// </summary>
        /// <param name="NewsId">Primary key for News</param>
        /// <returns>News</returns>
        public static News GetNews(int NewsId)
        {
            // use version of this method that ALWAYS returns Published ones
            return GetNews(NewsId, true);
        }
        /// <summary>
        /// The cache holds the item whatever its Publish flag, so the filter is applied after the
        /// lookup on every call, not when caching.
        /// </summary>
        public static News GetNews(int NewsId, bool PublishOnly)
        {
            string CacheKey = string.Format(KEY_NEWS, NewsId);

            News news = (News)DataCache.GetCache(CacheKey);

            if (news == null)
            {
                // A missing id returns null without caching anything, so repeated lookups of an
                // absent id go to the database each time.
                news = FillNews(viNewsDataProvider.Provider.GetNews(NewsId));

                if (news == null)
                    return null;

                // The cached object is shared; callers that change its fields change it for every
                // later reader until expiry.
                DataCache.SetCache(CacheKey, news, new System.TimeSpan(0, NEWS_EXPIRY, 0));
            }

            if (PublishOnly)
            {
                if (news.Publish)
                    return news;
                else
                    return null;
            }
            else
            {
                return news;
            }
        }
        #endregion // GetNews

        #region "GetNewsDescription"
        /// <summary>
        /// Get News Description  Based on NewsId
        /// <para>Returns null if news doesnt exists</para>
        /// </summary>
        /// <param name="NewsId">Primary key for News</param>
        /// <returns>String</returns>
        public static string GetNewsDescription(int NewsId)
        {
            // use version of this method that ALWAYS returns Published ones
            return GetNewsDescription(NewsId, true);
        }
        public static string GetNewsDescription(int NewsId, bool PublishOnly)
        {
            // The draft-description key is used even though published and draft reads share this
            // path; both flavours land under one entry per id.
            string CacheKey = string.Format(KEY_DRAFT_DESCRIPTION, NewsId);

            string news_Description = (string)DataCache.GetCache(CacheKey);

            if (news_Description == null)
            {
                // get data from the database
                // An absent row or a null column leaves the description null and nothing is
                // cached, so the next call queries again.
                using (IDataReader dr = viNewsDataProvider.Provider.GetNewsDescription(NewsId))
                {
                    if (dr.Read())
                    {
                        //storing data in object
                        if (!dr.IsDBNull(0))
                        {
                            // Image links are resolved once here before caching, so the cache holds
                            // the display-ready text, not the stored text.
                            news_Description = dr.GetString(0);
                            if (news_Description == null)
                                return null;

                            //resolve image urls
                            news_Description = ImageController.ResolveImagesForDisplay(news_Description);
                            DataCache.SetCache(CacheKey, news_Description, new System.TimeSpan(0, NEWS_DESCRIPTION_EXPIRY, 0));
                        }
                    }
                }
            }

            // Publish state is checked through GetNews, which may itself hit the database when the
            // item is not cached.
            if (PublishOnly)
            {
                // check the news is published also
                if (GetNews(NewsId) != null)
                    return news_Description;
                else
                    return null;
            }
            else
            {
                return news_Description;
            }
        }
        #endregion //GetNews

        #region "GetNews(start, count)"
        /// <summary>
        /// Get List of Published News from start - count
        /// </summary>
        /// <param name="start">Start index</param>
        /// <param name="count">Number of News</param>
        /// <returns>List of News</returns>
        public static List<News> GetNews(int start, int count)
        {
            // use version of this method that ALWAYS returns Published ones
            return GetNews(start, count, true);
        }
        /// <summary>
        /// Not cached here; each call reads the provider, though each row's link comes from the
        /// link cache.
        /// </summary>
        public static List<News> GetNews(int start, int count, bool PublishOnly)
        {
            return FillNewsList(
                    viNewsDataProvider.Provider.GetNews(start, count, PublishOnly));
        }
        #endregion //GetNews

        #region "GetNewsDataTable"
        /// <summary>
        /// Get List of News from start - count in Datatable Format. For TAs
        /// </summary>
        /// <param name="startRowIndex">Start index</param>
        /// <param name="maximumRows">Number of News</param>
        /// <returns>DataTable with news show</returns>
        public static DataTable GetNewsDataTable(int startRowIndex, int maximumRows)
        {
            // Columns are added untyped and in the exact order of the row values added below;
            // changing one order without the other misaligns the table.
            DataTable dt = new DataTable();
            DataColumn dc = new DataColumn();
            dc.ColumnName = "NewsId";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "Title";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "Date";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "Category";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "ImageUrl";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "Author";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "Summary";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "Publish";
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "Url";
            dt.Columns.Add(dc);

            // Unpublished items are included, so this table suits admin listings rather than
            // public pages.
            List<News> newsAll = GetNews(startRowIndex, maximumRows, false);
            if (newsAll == null)
                return dt;

            // The initial object is only a placeholder overwritten on the first pass.
            News newsOne = new News();
            for (int i = 0; i < newsAll.Count; i++)
            {
                newsOne = newsAll[i];
                dt.Rows.Add(newsOne.NewsId, newsOne.Title, newsOne.Date, newsOne.Category, newsOne.ImageUrl, newsOne.Author, 
                    newsOne.Summary, newsOne.Publish, newsOne.Url);
            }
            return dt;
        }
        #endregion // GetNewsDataTable

        #region "GetNewsCount"
        /// <summary>
        /// Get Total Number of News
        /// </summary>
        /// <returns>Number of Total News in the database</returns>
        public static int GetNewsCount()
        {
            // The count is cached under a fixed key that is not prefixed with the "news" marker,
            // so adds and deletes may not clear it; it can lag by up to NEWS_EXPIRY minutes.
            object CacheItem = DataCache.GetCache("newsCount");

            // check for the cache value is null or not
            if (CacheItem == null)
            {
                // Stays 0 when the query returns no row or null, and that 0 is cached like a real
                // count.
                int count = 0;

                // get data from the database
                using (IDataReader dr = viNewsDataProvider.Provider.GetNewsCount())
                {
                    if (dr.Read())
                    {
                        //storing data in object
                        if (!dr.IsDBNull(0))
                        {
                            count = dr.GetInt32(0);
                        }
                    }
                }
                DataCache.SetCache("newsCount", count, new System.TimeSpan(0, NEWS_EXPIRY, 0));
                CacheItem = count;
            }

            // The count just read, or the cached one.
            return (int)CacheItem;
        }
        #endregion // GetNewsCount

        #endregion //public methods

        #region "private methods"
        #region "GenerateUrl(news)"
        /// <summary>
        /// Generate Url For News
        /// </summary>
        /// <param name="news"> News</param>
        /// <returns>Relative Url of the News</returns>
        private static string GenerateUrl(News news)
        {
            // Links are built from category names, so renaming a category only shows in new links
            // after this cache entry expires or is cleared.
            string url;
            string CacheKey = string.Format(KEY_NEWS_URL, news.NewsId);

            url = (string)DataCache.GetCache(CacheKey);
            if (url == null)
            {
                // A parent id of 0 means the category is top level, giving
                // "news/{category}/{id}/{url}.aspx", e.g. "news/Sports/42/final-score.aspx".
                int parentId = CategoryController.GetParentCategoryId(news.Category);

                if (parentId == 0)
                {
                    Category catParent = CategoryController.GetCategory(news.Category);
                    // With no category found the link is null and nothing is cached, so the lookup
                    // is retried next time.
                    if (catParent == null)
                        return null;

                    string parent = catParent.Name;
                    string id = news.NewsId.ToString();
                    string newsUrl = news.Url;
                    url = "news/" + parent + "/" + id + "/" + newsUrl + viNewsExtension;
                }
                else
                {

                    // For a child category the path gains both names:
                    // "news/{parent}/{child}/{id}/{url}.aspx".
                    Category catParent = CategoryController.GetCategory(parentId);
                    if (catParent == null)
                        return null;

                    string parent = catParent.Name;
                    // Unlike the parent, the child category is not checked for null before Name is
                    // read.
                    string child = CategoryController.GetCategory(news.Category).Name;
                    string id = news.NewsId.ToString();
                    string newsUrl = news.Url;
                    url = "news/" + parent + "/" + child + "/" + id + "/" + newsUrl + viNewsExtension;
                }
                // The cached value is the relative path only; the web root is prepended by the
                // caller each time.
                DataCache.SetCache(CacheKey, url, new System.TimeSpan(0, NEWS_BY_URL_EXPIRY, 0));
            }

            return url;
        }
        #endregion // GenerateUrl(news)

        #region "FillNews"
        /// <summary>
        /// Fill a single News Data
        /// </summary>
        /// <param name="dr"> IDataReader</param>
        /// <returns> News</returns>
        internal static News FillNews(IDataReader dr)
        {
            // Only the first row is used; any further rows are ignored, and the reader is closed.
            using (dr)
            {
                while (dr.Read())
                {
                    return ActualRead(dr);
                }

                // datareader is empty return null
                return null;
            }
        }
        #endregion // FillNews

        #region "FillNewsList"
        /// <summary>
        /// Fill News data
        /// </summary>
        /// <param name="dr"> IDataReader</param>
        /// <returns> Collection of News</returns>
        internal static List<News> FillNewsList(IDataReader dr)
        {
            // all the new objects
            List<News> newsColl = new List<News>();

            // Rows keep the order the provider returns them in, which the paging code relies on as
            // newest first.
            using (dr)
            {
                while (dr.Read())
                {
                    newsColl.Add(ActualRead(dr));
                }
            }

            return newsColl;
        }
        #endregion // FillNewsList

        #region "ActualRead"
        /// <summary>
        /// Centralise the all news datareader used by
        /// this class
        /// </summary>
        /// <param name="dr"> IDataReader</param>
        /// <returns> News</returns>
        private static News ActualRead(IDataReader dr)
        {
            // new news object
            News news = new News();

            //storing data in object
            if (dr["NewsId"] != System.Convert.DBNull)
                news.NewsId = (int)dr["NewsId"];
            // Each column is copied only when not null, leaving the News default otherwise; a null
            // Publish therefore reads as unpublished.
            if (dr["Title"] != System.Convert.DBNull)
                news.Title = (string)dr["Title"];
            if (dr["Date"] != System.Convert.DBNull)
                news.Date = (System.DateTime)dr["Date"];
            if (dr["Category"] != System.Convert.DBNull)
                news.Category = (int)dr["Category"];
            if (dr["ImageUrl"] != System.Convert.DBNull)
                news.ImageUrl = (string)dr["ImageUrl"];
            if (dr["Author"] != System.Convert.DBNull)
                news.Author = (string)dr["Author"];
            if (dr["Summary"] != System.Convert.DBNull)
                news.Summary = (string)dr["Summary"];
            if (dr["Publish"] != System.Convert.DBNull)
                news.Publish = (bool)dr["Publish"];
            if (dr["Url"] != System.Convert.DBNull)
                news.Url = (string)dr["Url"];

            //while populating the news.Summary, resolve image paths
            news.Summary = ImageController.ResolveImagesForDisplay(news.Summary);

            //since Url's are resolved to full url when displaying in views,
            //we need to add root.
            news.Url = WebRoots.GetWebRoot() + GenerateUrl(news);

            // The returned Url is the full display link, not the stored slug, so these objects
            // must not be passed back to UpdateNews unchanged.
            return news;
        }
        #endregion // ActualRead
        #endregion // private methods

    }
}

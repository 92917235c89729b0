#region "references"
using System.Collections.Generic;
using System.Data;
using viNews.Classes;
using viNews.Providers;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Utility;
#endregion // references

namespace viNews.Controllers
{
    /// <summary>
    /// NewsAccessHelper Controller
    /// <para>A single class to perfom all the news access related tasks</para>
    /// </summary>
    public class NewsAccessHelper
    {
        #region "public methods"
        #region "GetNews(count)"
        /// <summary>
        /// Get List of News based on count
        /// </summary>
        /// <param name="count">Number of News</param>
        /// <returns>List of News with count</returns>
        public static List<News> GetNews(int count)
        {
            // Always starts at row 0 and only published items, so paging callers ask for enough
            // rows to cover earlier pages and slice.
            return NewsController.FillNewsList(
                    viNewsDataProvider.Provider.GetNews (0, count, true));
        }

        /// <summary>
        /// Get Number of News in Database
        /// </summary>
        /// <returns>int</returns>
        public static int GetNewsCount()
        {
            // Counts every item the provider counts, including unpublished ones if the provider
            // does, while the list above is published only.
            return NewsController.GetNewsCount();
        }
        #endregion // GetNews(count)

        #region "GetNews(category,count)"
        /// <summary>
        /// Get List of News based on count, news belonging a particular
        /// category
        /// </summary>
        /// <param name="category">Category Object the news is associated to</param>
        /// <param name="Count">Number of News</param>
        /// <returns>List of News with count</returns>
        public static List<News> GetNews(Category category, int Count)
        {
            // The category must not be null; its id alone is sent to the provider.
            return NewsController.FillNewsList(
                    viNewsDataProvider.Provider.GetNewsByCategory(category.CategoryId, Count));
        }

        /// <summary>
        /// Get Number of New in Database with specified category
        /// </summary>
        /// <param name="category">Category to filter news with</param>
        /// <returns>int</returns>
        public static int GetNewsCount(Category category)
        {
            // These per-category keys lack the "news" prefix, so adding or deleting news leaves
            // them until the 20-minute expiry.
            string CacheKey = string.Format("newsCountByCategory_{0}", category.CategoryId);
            object CacheItem = DataCache.GetCache(CacheKey);

            // check for the cache value is null or not
            if (CacheItem == null)
            {
                int count = 0;

                // get data from the database
                // No row or a null value caches a count of 0.
                using (IDataReader dr = viNewsDataProvider.Provider.GetNewsCountByCategory(category.CategoryId))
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
                DataCache.SetCache(CacheKey, count, new System.TimeSpan(0, 20, 0));
                CacheItem = count;
            }

            // The count just read, or the cached one.
            return (int)CacheItem;
        }
        #endregion // GetNews(category,count)

        #region "GetNews(tag,count)"
        /// <summary>
        /// Get List of News based on count, news belonging a particular
        /// tag.
        /// </summary>
        /// <param name="tag"> Tag object with which news to be filtered</param>
        /// <param name="Count">  Number of News</param>
        /// <returns>List of News with count</returns>
        public static List<News> GetNews(Tag tag, int Count)
        {
            return NewsController.FillNewsList(
                    viNewsDataProvider.Provider.GetNewsByTag(tag.TagId, Count));
        }
        /// <summary>
        /// Get Number of News in Database with specified Tag
        /// </summary>
        /// <param name="tag">Tag with which news to be filtered</param>
        /// <returns>int</returns>
        public static int GetNewsCount(Tag tag)
        {
            // Same pattern as the category count, with a separate key per tag id.
            string CacheKey = string.Format("newsCountByTag_{0}", tag.TagId);
            object CacheItem = DataCache.GetCache(CacheKey);

            // check for the cache value is null or not
            if (CacheItem == null)
            {
                int count = 0;

                // get data from the database
                using (IDataReader dr = viNewsDataProvider.Provider.GetNewsCountByTag(tag.TagId))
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
                DataCache.SetCache(CacheKey, count, new System.TimeSpan(0, 20, 0));
                CacheItem = count;
            }

            return (int)CacheItem;
        }
        #endregion //GetNews(tag,count)

        #region "GetNews(newslist,count)"
        /// <summary>
        /// Get List of News based on count & list of news
        /// </summary>
        /// <param name="NewsList"> Comma separated Ids of News</param>
        /// <param name="Count">  Number of News</param>
        /// <returns>List of News with count</returns>
        public static List<News> GetNews(string NewsList, int Count)
        {
            // Returns null for no list, while an all-empty list such as ",," returns an empty
            // list.
            if (string.IsNullOrEmpty(NewsList))
                return null;

            List<News> collNews = new List<News>();
            // Ids keep the order given, and duplicates are returned as many times as they appear.
            string[] ids = NewsList.Split(new char[] { ',' });
            foreach (string id in ids)
            {
                if (string.IsNullOrEmpty(id))
                    continue;

                // Convert.ToInt32 throws on a non-numeric entry such as "a" or " 5x"; only empty
                // entries are skipped.
                News newsItem = NewsController.GetNews(System.Convert.ToInt32(id));
                // Unpublished or missing ids are dropped silently, so the result can be shorter
                // than the list.
                if (newsItem != null)
                {
                    collNews.Add(newsItem);
                }
            }

            // take the range only from what we have 
            // if we dont do this and we ask for 8 items and we have
            // only 3 items, we get exception(argument out of range)
            if (collNews.Count < Count)
                Count = collNews.Count;

            // A negative Count still reaches GetRange and throws.
            return collNews.GetRange(0, Count);
        }

        /// <summary>
        /// Get Number of News in Database with specified news list
        /// </summary>
        /// <param name="NewsList"> Comma separated Ids of News</param>
        /// <returns>int</returns>
        public static int GetNewsCount(string NewsList)
        {
            // Must skip and filter exactly as GetNews(string, int) does, or page counts will
            // disagree with the pages served.
            if (string.IsNullOrEmpty(NewsList))
                return 0;

            List<News> collNews = new List<News>();
            string[] ids = NewsList.Split(new char[] { ',' });
            foreach (string id in ids)
            {
                if (string.IsNullOrEmpty(id))
                    continue;

                News newsItem = NewsController.GetNews(System.Convert.ToInt32(id));
                if (newsItem != null)
                {
                    collNews.Add(newsItem);
                }
            }

            return collNews.Count;
        }
        #endregion // GetNews(newslist,count)

        #endregion // public methods
  }
}

/*
 * Stores per-module post filters through a data provider and turns a module's filter into a list
 * or a page of posts. Filter rows are read into viBlogDataFilter objects and cached without
 * expiry, first as a whole list and then per module id. Every write goes to the provider and then
 * drops cache entries by the "postFilter" prefix. The post lookups choose a source from the filter
 * type and read the filter's Data text as a category id, a tag id or a comma-delimited post id
 * list before calling PostController. Page counts and page slices use the same ItemsCount
 * arithmetic, with pages numbered from zero.
 */
using System;
using System.Data;
using telvatec.SmartEngine.Cache;
using viBlog.Providers;
using System.Collections.Generic;
using viBlog.Classes;

namespace viBlog.Controllers
{
    public class DataFilterController
    {
        #region KEYS and EXPIRIES
        /// <summary>
        /// Format key for one filter's cached post list. The placeholder takes the FilterId, not
        /// the module id, and the list is kept for FILTERED_POSTS_EXPIRY minutes.
        /// </summary>
        private const string KEY_FILTERED_POSTS = "postFilterData_{0}";
        private const int FILTERED_POSTS_EXPIRY = 20;
        #endregion

        /// <summary>
        /// These numbers are the integers saved in the FilterType column. Writes pass them through
        /// Convert.ToInt32, and ActualRead casts the column back to this enum, so a stored value
        /// outside 1 to 4 matches no switch case below.
        /// </summary>
        public enum FILTER
        {
            LATEST_BY_DATE = 1,
            LATEST_BY_CATEGORY = 2,
            LATEST_BY_TAG = 3,
            POSTS_LIST = 4
        }

        /// <summary>
        /// Returns a List of viBlogDataFilter. Contains details of all available filters.
        /// </summary>
        /// <returns>List of viBlogDataFilter</returns>
        public static List<viBlogDataFilter> GetFilters()
        {
            // The full list is cached under a key that starts with the same "postFilter" prefix
            // that the write methods pass to DeleteCacheMultiple.
            List<viBlogDataFilter> filters = (List<viBlogDataFilter>)DataCache.GetCache("postFiltersAll");
            if (filters == null)
            {
                filters = FillFilters(viBlogDataProvider.Provider.GetFilters());
                DataCache.SetCache("postFiltersAll", filters); // cache indefinitely
            }

            return filters;
        }

        /// <summary>
        /// Returns a viBlogDataFilter. contains details of requested filter.
        /// </summary>
        /// <param name="ModuleId">ID of the module the filter belongs to</param>
        /// <returns>viBlogDataFilter class</returns>
        public static viBlogDataFilter GetFilter(int ModuleId)
        {
            // The per-module entry is built from the cached full list, so a miss here goes to the
            // provider only when the full list is also missing from the cache.
            string key = string.Format("postFilter_{0}", ModuleId);
            viBlogDataFilter filter = (viBlogDataFilter)DataCache.GetCache(key);
            if (filter == null)
            {
                // Find returns the first filter with this module id, or null when none matches;
                // callers treat a null as no data.
                filter = GetFilters().Find(p => p.ModuleId == ModuleId);
                DataCache.SetCache(key, filter); // cache indefinitely
            }

            return filter;
        }

        /// <summary>
        /// Adds a Filter.
        /// </summary>
        /// <param name="filter">New Filter to add</param>
        public static void AddFilter(viBlogDataFilter filter)
        {
            // FilterType goes to the provider as its int value; FilterId is not passed here.
            viBlogDataProvider.Provider.AddFilter(Convert.ToInt32(filter.FilterType), filter.ModuleId, filter.Data, filter.ItemsCount);

            // Cached entries are dropped after the provider call, using the "postFilter" prefix
            // that the full-list, per-module and per-filter post keys all share.
            DataCache.DeleteCacheMultiple("postFilter");
        }

        /// <summary>
        /// Updates a Filter.
        /// </summary>
        /// <param name="Filter">New Filter instance to update.</param>
        public static void UpdateFilter(viBlogDataFilter filter)
        {
            viBlogDataProvider.Provider.UpdateFilter(filter.FilterId, Convert.ToInt32(filter.FilterType), filter.ModuleId, filter.Data, filter.ItemsCount);

            DataCache.DeleteCacheMultiple("postFilter");
        }

        /// <summary>
        /// Deletes a Filter.
        /// </summary>
        /// <param name="FilterId">ID of the Filter to Delete.</param>
        public static void DeleteFilter(int FilterId)
        {
            viBlogDataProvider.Provider.DeleteFilter(FilterId);

            DataCache.DeleteCacheMultiple("postFilter");
        }

        /// <summary>
        /// Reads only the first row, then disposes the reader through the using block; a reader
        /// with no rows gives null.
        /// </summary>
        private static viBlogDataFilter FillFilter(IDataReader dr)
        {
            using (dr)
            {
                while (dr.Read())
                {
                    // normal read;
                    return ActualRead(dr);
                }

                return null;
            }
        }

        /// <summary>
        /// Reads every row into a new list and disposes the reader; an empty result gives an empty
        /// list, never null.
        /// </summary>
        private static List<viBlogDataFilter> FillFilters(IDataReader dr)
        {
            List<viBlogDataFilter> filterlist = new List<viBlogDataFilter>();
            using (dr)
            {
                while (dr.Read())
                {
                    // normal read;
                    filterlist.Add(ActualRead(dr));
                }

                return filterlist;
            }
        }

        /// <summary>
        /// Maps one row. A DBNull column leaves its property at the default, and any other column
        /// must hold exactly the cast type or the unboxing throws InvalidCastException.
        /// </summary>
        private static viBlogDataFilter ActualRead(IDataReader dr)
        {
            viBlogDataFilter filter = new viBlogDataFilter();

            if (dr["FilterId"] != DBNull.Value) filter.FilterId = (int)dr["FilterId"];
            if (dr["FilterType"] != DBNull.Value) filter.FilterType = (FILTER)dr["FilterType"];
            if (dr["ModuleId"] != DBNull.Value) filter.ModuleId = (int)dr["ModuleId"];
            if (dr["Data"] != DBNull.Value) filter.Data = (string)dr["Data"];
            if (dr["ItemsCount"] != DBNull.Value) filter.ItemsCount = (int)dr["ItemsCount"];

            return filter;
        }

        /// <summary>
        /// Returns viBlog Data.
        /// </summary>
        /// <param name="ModuleId">Module's unique id</param>
        /// <returns>List of Post</returns>
        public static List<Post> GetFilteredData(int ModuleId)
        {
            // A missing filter or a filter asking for zero items gives null rather than an empty
            // list.
            viBlogDataFilter df = GetFilter(ModuleId);
            if (df == null) return null;
            if (df.ItemsCount == 0) return null;

            string key = string.Format(KEY_FILTERED_POSTS, df.FilterId);
            List<Post> posts = (List<Post>)DataCache.GetCache(key);
            // A cache hit returns the stored list before the type switch runs.
            if (posts != null) return posts;
            
            int temp = 0;
            switch (GetFilter(ModuleId).FilterType)
            {
                case FILTER.LATEST_BY_DATE:
                    // Asks PostController for ItemsCount posts by count alone and caches the
                    // result under the filter's key.
                    posts = PostController.GetPosts(df.ItemsCount);
                    DataCache.SetCache(key, posts, new TimeSpan(0, FILTERED_POSTS_EXPIRY, 0));
                    break;

                case FILTER.LATEST_BY_CATEGORY:
                    // Data must parse as a category id; unparsable text or an unknown category
                    // gives null, and nothing is cached.
                    if (int.TryParse(df.Data, out temp))
                    {
                        Category c = CategoryController.GetCategory(temp);
                        if (c == null) return null;
                        posts = PostController.GetPosts(c, df.ItemsCount);
                        DataCache.SetCache(key, posts, new TimeSpan(0, FILTERED_POSTS_EXPIRY, 0));
                    }
                    else
                        return null;
                    break;

                case FILTER.LATEST_BY_TAG:
                    // Data is a tag id, looked up by searching the full tag list.
                    if (int.TryParse(df.Data, out temp))
                    {
                        Tag t = TagController.GetTags().Find(p => p.TagId == temp);
                        if (t == null) return null;
                        posts = PostController.GetPosts(t, df.ItemsCount);
                        DataCache.SetCache(key, posts, new TimeSpan(0, FILTERED_POSTS_EXPIRY, 0));
                    }
                    else
                        return null;
                    break;

                case FILTER.POSTS_LIST:
                    // Data is passed as a comma-delimited list of post ids; PostController
                    // collects found posts in list order until it has ItemsCount of them.
                    if (string.IsNullOrEmpty(df.Data)) return null;

                    posts = PostController.GetPosts(df.Data, df.ItemsCount);
                    DataCache.SetCache(key, posts, new TimeSpan(0, FILTERED_POSTS_EXPIRY, 0));
                    break;

                // An unmatched filter type leaves posts null, and that null is what the method
                // returns.
                default:
                    break;
            }

            return posts;
        }

        /// <summary>
        /// Returns the number of pages in filter based on module id.
        /// </summary>
        /// <param name="ModuleId">Module ID</param>
        /// <returns>Number of pages</returns>
        public static int GetFilteredDataPagesCount(int ModuleId)
        {
            viBlogDataFilter df = GetFilter(ModuleId);
            // A missing filter or a zero ItemsCount returns 0 before any division, so the modulo
            // below never divides by zero.
            if (df == null) return 0;
            if (df.ItemsCount == 0) return 0;

            // The result is the index of the last page, not the number of pages. With 25 posts and
            // ItemsCount 10, 25 / 10 = 2, the remainder 5 adds one to make 3, and 3 - 1 = 2 covers
            // pages 0, 1 and 2. Exactly 20 posts give 1, and no posts give -1.
            int count = 0;
            int pagescount = 0;
            int temp = 0;
            switch (GetFilter(ModuleId).FilterType)
            {
                case FILTER.LATEST_BY_DATE:
                    count = PostController.GetPostsCount();

                    pagescount = count / df.ItemsCount;
                    if (count % df.ItemsCount > 0) pagescount++;

                    return (pagescount = pagescount - 1);

                case FILTER.LATEST_BY_CATEGORY:
                    // Same parsing rules as GetFilteredData: Data that does not parse, or an
                    // unknown category, gives 0.
                    if (int.TryParse(df.Data, out temp))
                    {
                        Category c = CategoryController.GetCategory(temp);
                        if (c == null) return 0;
                        count = PostController.GetPostsCount(c);

                        pagescount = count / df.ItemsCount;
                        if (count % df.ItemsCount > 0) pagescount++;

                        return (pagescount = pagescount - 1);
                    }
                    else
                        return 0;

                case FILTER.LATEST_BY_TAG:
                    if (int.TryParse(df.Data, out temp))
                    {
                        Tag t = TagController.GetTags().Find(p => p.TagId == temp);
                        if (t == null) return 0;
                        count = PostController.GetPostsCount(t);

                        pagescount = count / df.ItemsCount;
                        if (count % df.ItemsCount > 0) pagescount++;

                        return (pagescount = pagescount - 1);
                    }
                    else
                        return 0;

                case FILTER.POSTS_LIST:
                    // Ids in the list that GetPost cannot find are left out of the count.
                    if (string.IsNullOrEmpty(df.Data)) return 0;

                    count = PostController.GetPostsCount(df.Data);
                    pagescount = count / df.ItemsCount;
                    if (count % df.ItemsCount > 0) pagescount++;

                    return (pagescount = pagescount - 1);

                // Unknown filter types fall through to the final 0.
                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Returns one zero-based page by fetching ItemsCount * (PageNo + 1) posts and slicing off
        /// the page. PageNo must be zero or more, because a negative start makes GetRange throw.
        /// The slice itself is not cached here; the PostController calls cache the lists they
        /// fetch.
        /// </summary>
        public static List<Post> GetFilteredData(int ModuleId, int PageNo)
        {
            viBlogDataFilter df = GetFilter(ModuleId);
            // A missing filter or a zero ItemsCount gives null, as in the single-list overload.
            if (df == null) return null;
            if (df.ItemsCount == 0) return null;

            List<Post> posts = new List<Post>();
            int temp = 0;
            int count = 0;
            switch (GetFilter(ModuleId).FilterType)
            {
                case FILTER.LATEST_BY_DATE:
                    // Pages up to the last index returned above are served.
                    if (GetFilteredDataPagesCount(ModuleId) >= PageNo)
                    {
                        // For ItemsCount 10 and PageNo 2, this asks for 30 posts, and the page is
                        // items 20 to 29.
                        count = df.ItemsCount * PageNo + df.ItemsCount;
                        posts = PostController.GetPosts(count);

                        // A short last page takes the rest of the list from the page's start.
                        if (posts.Count < count)
                            return posts.GetRange(df.ItemsCount * PageNo, posts.Count - df.ItemsCount * PageNo);
                        else
                            return posts.GetRange(df.ItemsCount * PageNo, df.ItemsCount);
                    }
                    // Reached when PageNo is past the last page index, so the method ends with
                    // null.
                    break;

                case FILTER.LATEST_BY_CATEGORY:
                    if (int.TryParse(df.Data, out temp))
                    {
                        Category c = CategoryController.GetCategory(temp);
                        if (c == null) return null;
                        // No count query is made here; the bound is checked against the fetched
                        // list. A PageNo exactly at the end gives an empty list: with 20 posts,
                        // ItemsCount 10 and PageNo 2, the result is GetRange(20, 0).
                        count = df.ItemsCount * PageNo + df.ItemsCount;

                        posts = PostController.GetPosts(c, count);

                        // A page that starts past the posts fetched gives null.
                        if (posts.Count < df.ItemsCount * PageNo)
                            return null;
                        // With 25 of 30 requested posts fetched for PageNo 2, this returns
                        // GetRange(20, 5).
                        if (posts.Count < count)
                            return posts.GetRange(df.ItemsCount * PageNo, posts.Count - df.ItemsCount * PageNo);
                        else
                            return posts.GetRange(df.ItemsCount * PageNo, df.ItemsCount);
                    }
                    // Data that does not parse breaks out to the final null.
                    break;

                case FILTER.LATEST_BY_TAG:
                    if (int.TryParse(df.Data, out temp))
                    {
                        Tag t = TagController.GetTags().Find(p => p.TagId == temp);
                        // An unknown tag id gives null.
                        if (t == null) return null;
                        count = df.ItemsCount * PageNo + df.ItemsCount;
                        posts = PostController.GetPosts(t, count);

                        // A page that starts past the posts fetched gives null.
                        if (posts.Count < df.ItemsCount * PageNo)
                            return null;
                        if (posts.Count < count)
                            return posts.GetRange(df.ItemsCount * PageNo, posts.Count - df.ItemsCount * PageNo);
                        else
                            return posts.GetRange(df.ItemsCount * PageNo, df.ItemsCount);
                    }
                    break;

                case FILTER.POSTS_LIST:
                    if (string.IsNullOrEmpty(df.Data)) return null;

                    count = df.ItemsCount * PageNo + df.ItemsCount;
                    // GetPosts(string, int) skips ids with no post, so the page is taken from the
                    // found posts only. An id that is not a number makes Convert.ToInt32 throw
                    // FormatException.
                    posts = PostController.GetPosts(df.Data, count);

                    // A page that starts past the posts fetched gives null.
                    if (posts.Count < df.ItemsCount * PageNo)
                        return null;
                    if (posts.Count < count)
                        return posts.GetRange(df.ItemsCount * PageNo, posts.Count - df.ItemsCount * PageNo);
                    else
                        return posts.GetRange(df.ItemsCount * PageNo, df.ItemsCount);

                // An unknown filter type leaves through the final null.
                default:
                    break;
            }

            return null;
        }
    }
}

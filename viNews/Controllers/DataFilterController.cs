#region "references"
using System.Collections.Generic;
using System.Data;
using viNews.Classes;
using viNews.Providers;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Modules;
using telvatec.SmartEngine.Utility;
#endregion // references

namespace viNews.Controllers
{
	/// <summary>
	/// Controller Class for DataSourceFilter
    /// <para> contains methods to get and manage 
    /// data filter instances assocaited with modules</para>
	/// </summary>
	public class DataFilterController
	{
        #region "constants"

		#region "Key/Expiry Constant"
        /// <summary>
        /// Key used for caching filtered news data object
        /// </summary>
		private const string KEY_FILTERED_NEWS = "newsFilterData_{0}";

        /// <summary>
        /// Time for which news object have to be cached (in minutes) 
        /// </summary>
        private const int FILTERED_NEWS_EXPIRY = 20;
		#endregion // Key/Expiry Constants

        #endregion // constants

        #region "public methods"

        #region "DeleteDataFilters"
        /// <summary>
        /// A deletegate to handel when the module is deleted
        /// this will also delete the associated data filter of the module
        /// </summary>
        /// <param name="Source">Id of the module to be deleted</param>
        /// <param name="e">EventArgs</param>
        public static void DeleteDataFilters(object Source, System.EventArgs e)
        {
            // The event source is expected to be the boxed module id; any other type makes the
            // cast throw.
            int ModuleId = (int)Source;
            
            DataFilter filter = GetFilter(ModuleId);
            if (filter != null)
                DeleteFilter(filter.FilterId);
        }
        #endregion // DeleteDataFilters

        #region "filter managing"
		/// <summary>
        /// Get List of all data filters
		/// </summary>
        /// <returns>List of DataSourceFilter</returns>
        public static List<DataFilter> GetFilters()
		{
			// The new list here is discarded on a cache hit.
			List<DataFilter> collFilters = new List<DataFilter>();

            // Cached with no expiry, so it lives until a filter change clears keys with the
            // "newsFilter" prefix.
            if (DataCache.GetCache("newsFiltersAll") == null)
			{
                collFilters = FillFilters(viNewsDataProvider.Provider.GetFilters());
                DataCache.SetCache("newsFiltersAll", collFilters);
                return collFilters;
			}
			else
				return (List<DataFilter>) DataCache.GetCache("newsFiltersAll");
		}

		/// <summary>
        /// Returns DataFilter associated with a news module
		/// </summary>
		/// <param name="ModuleId">ModuleId</param>
		/// <returns>DataSourceFilter</returns>
        public static DataFilter GetFilter(int ModuleId)
		{
			// A module with no filter caches null, which reads as a miss, so every call for it
			// rescans the full list.
			string CacheKey = string.Format("newsFilter_{0}", ModuleId);

            // get from cache first
            DataFilter filter = (DataFilter)DataCache.GetCache(CacheKey);
			if (filter == null)
			{
                List<DataFilter> coll = GetFilters();
                filter = coll.Find(p => p.ModuleId == ModuleId);
				DataCache.SetCache(CacheKey, filter);
			}

			return filter;
		}

		/// <summary>
        /// Add data filter to a module
		/// </summary>
        /// <param name="filter">DataSourceFilter object to be added</param>
        public static void AddFilter(DataFilter filter)
		{
            viNewsDataProvider.Provider
                    .AddFilter(
                        System.Convert.ToInt32(filter.FilterType),
                        filter.ModuleId,
                        filter.Data,
                        filter.ItemsCount);

			// Clears both the full list and every per-module entry, since both keys start with
			// "newsFilter"; the cached filtered news keys ("newsFilterData_") start that way too.
			DataCache.DeleteCacheMultiple("newsFilter");
		}

		/// <summary>
		/// Update a data filter
		/// </summary>
        /// <param name="filter">DataSourceFilter</param>
		public static void UpdateFilter(DataFilter filter)
		{
            viNewsDataProvider.Provider
                        .UpdateFilter(
                            filter.FilterId,
                            System.Convert.ToInt32(filter.FilterType),
                            filter.ModuleId,
                            filter.Data,
                            filter.ItemsCount);

			DataCache.DeleteCacheMultiple("newsFilter");
		}

		/// <summary>
		/// Delete a filter
		/// </summary>
        /// <param name="FilterId">Unique ID of Filter</param>
        public static void DeleteFilter(int FilterId)
		{
            viNewsDataProvider.Provider.DeleteFilter(FilterId);

			DataCache.DeleteCacheMultiple("newsFilter");
		}
	
        #endregion // filter managing

        #region "data access"
		/// <summary>
        /// Get the News based on filter specification.
		/// </summary>
        /// <param name="ModuleId">ModuleId</param>
        /// <returns>List of News</returns>
        public static List<News> GetFilteredData(int ModuleId)
		{
            // register ModuleDeleted event
            // This makes sure this event is registered only once
            // when this method is accessed for first time
            lock (EventLock)
            {
                if (!bEventRegistered)
                {
                    ModuleController.ModuleDeleted +=
                        new System.EventHandler<System.EventArgs>(DeleteDataFilters);
                    bEventRegistered = true;
                }
            }

            DataFilter filter = GetFilter(ModuleId);

            // check if FilterType infact empty 
            // return null if not implemented
            if (filter == null)
                return null;

            // return null if items count is 0
			if (filter.ItemsCount == 0)
				return null;

            // check cache for filtered data
            string CacheKey = string.Format(KEY_FILTERED_NEWS, filter.FilterId);

            // Cached per filter id, not per module; only the first page of results uses this
            // cache.
            List<News> collNews = (List<News>)DataCache.GetCache(CacheKey);

            // return cached data if present
            if (collNews != null)
                return collNews;

            // get the news based on filter
            int temp = 0;

			// The filter is looked up a second time here; the result is the same object obtained
			// above while it stays cached.
			switch (GetFilter(ModuleId).FilterType)
			{
				case FILTER.LATEST_BY_DATE:
                    collNews = NewsAccessHelper.GetNews(filter.ItemsCount);

                    DataCache
                        .SetCache(
                            CacheKey,
                            collNews,
                            new System.TimeSpan(0, FILTERED_NEWS_EXPIRY, 0));

                    return collNews;

				case FILTER.LATEST_BY_CATEGORY:
                    // Data holds the category id as text for this filter type; bad text gives null
                    // rather than an error.
                    if (!int.TryParse(filter.Data, out temp))
						return null;

                    viNews.Classes.Category category = 
                        CategoryController.GetCategory(temp);

                    if (category == null)
						return null;

                    collNews = 
                        NewsAccessHelper.GetNews
                                (category, filter.ItemsCount);

                    DataCache
                        .SetCache(
                            CacheKey, 
                            collNews,
                            new System.TimeSpan(0, FILTERED_NEWS_EXPIRY, 0));

                    return collNews;

				case FILTER.LATEST_BY_TAG:
                    if (!int.TryParse(filter.Data, out temp))
						return null;

					// The tag is matched against the full tag list rather than fetched by id.
					List<Tag> collTags = TagController.GetTags();
                    Tag tag = collTags.Find(p => p.TagId == temp);
                    if (tag == null)
						return null;

                    collNews =
                        NewsAccessHelper.GetNews
                                (tag, filter.ItemsCount);

                    DataCache
                        .SetCache(
                            CacheKey, 
                            collNews,
                            new System.TimeSpan(0, FILTERED_NEWS_EXPIRY, 0));

                    return collNews;

                // Data holds the comma-separated news ids for this filter type.
                case FILTER.NEWS_LIST:
                    if (string.IsNullOrEmpty(filter.Data))
                        return null;

                    collNews =
                        NewsAccessHelper.GetNews
                                (filter.Data, filter.ItemsCount);

                    DataCache
                        .SetCache(
                            CacheKey,
                            collNews,
                            new System.TimeSpan(0, FILTERED_NEWS_EXPIRY, 0));

                    return collNews;
			}

			return null;
		}

		/// <summary>
		/// Get Number of Page with current filter
		/// </summary>
        /// <param name="ModuleId">ModuleId</param>
		/// <returns>Int</returns>
        public static int GetFilteredDataPagesCount(int ModuleId)
        {
            // Returns the highest zero-based page index, not the number of pages.
            DataFilter filter = GetFilter(ModuleId);

            // check if FilterType infact empty 
            // return 0 if not implemented
            if (filter == null)
                return 0;

            // return 0 if items count is 0
            if (filter.ItemsCount == 0)
                return 0;

            // get the news based on filter
            int Count = 0;
            // Pages round up: 23 items at 10 per page gives 2 full pages plus 1, so 3 pages and a
            // return value of 2.
            int PagesCount = 0;
            int temp = 0;

            switch (GetFilter(ModuleId).FilterType)
            {
                case FILTER.LATEST_BY_DATE:
                    // Uses the total count, which may include items the published-only list leaves
                    // out, so the last pages can come back short or empty.
                    Count = NewsAccessHelper.GetNewsCount();

                    PagesCount = Count / filter.ItemsCount;
                    if (Count % filter.ItemsCount > 0)
                        PagesCount++;

                    // With 0 items this returns -1, so no PageNo passes the ">= PageNo" check in
                    // the paged fetch.
                    return (PagesCount - 1);

                case FILTER.LATEST_BY_CATEGORY:
                    if (!int.TryParse(filter.Data, out temp))
                        return 0;

                    viNews.Classes.Category category =
                        CategoryController.GetCategory(temp);

                    if (category == null)
                        return 0;

                    Count =
                        NewsAccessHelper.GetNewsCount
                                (category);

                    PagesCount = Count / filter.ItemsCount;
                    if (Count % filter.ItemsCount > 0)
                        PagesCount++;

                    return (PagesCount - 1);


                case FILTER.LATEST_BY_TAG:
                    if (!int.TryParse(filter.Data, out temp))
                        return 0;

                    List<Tag> collTags = TagController.GetTags();
                    Tag tag = collTags.Find(p => p.TagId == temp);
                    if (tag == null)
                        return 0;

                    Count =
                        NewsAccessHelper.GetNewsCount
                                (tag);

                    PagesCount = Count / filter.ItemsCount;
                    if (Count % filter.ItemsCount > 0)
                        PagesCount++;

                    return (PagesCount - 1);


                case FILTER.NEWS_LIST:
                    if (string.IsNullOrEmpty(filter.Data))
                        return 0;

                    Count =
                        NewsAccessHelper.GetNewsCount
                                (filter.Data);

                    PagesCount = Count / filter.ItemsCount;
                    if (Count % filter.ItemsCount > 0)
                        PagesCount++;

                    return (PagesCount - 1);
            }

            return 0;
        }

		/// <summary>
        /// Get the News based on filter specification with pagination.
		/// </summary>
        /// <param name="ModuleId">ModuleId</param>
        /// <param name="PageNo">Page Number</param>
        /// <returns>List of News</returns>
        public static List<News> GetFilteredData(int ModuleId, int PageNo)
        {
            DataFilter filter = GetFilter(ModuleId);

            // check if FilterType infact empty 
            // return null if not implemented
            if (filter == null)
                return null;

            // return null if items count is 0
            if (filter.ItemsCount == 0)
                return null;

            // news to return
            List<News> collNews = new List<News>();

            // get the news based on filter
            int temp = 0;
            // Pages are served by fetching everything up to the end of the wanted page and
            // slicing: page 2 at 10 per page fetches 30 and keeps items 20 to 29.
            int ItemsToBeFetched = 0;
            int ItemsNeeded = 0;

            switch (GetFilter(ModuleId).FilterType)
            {
                case FILTER.LATEST_BY_DATE:
                    // Only this filter type checks the page bound, which takes in the last page
                    // index.
                    if (GetFilteredDataPagesCount(ModuleId) >= PageNo)
                    {
                        // For large PageNo and ItemsCount this product can overflow int.
                        ItemsToBeFetched =
                            (filter.ItemsCount * PageNo) + filter.ItemsCount;

                        ItemsNeeded = (filter.ItemsCount * PageNo);

                        // Paged results are not cached; each page reads the database.
                        collNews = NewsAccessHelper.GetNews(ItemsToBeFetched);

                        // we might fetch less news then what the pages says
                        // hence check here also so it doesnt throw exception;
                        // a page that starts past the news fetched gives null
                        if (collNews.Count < ItemsNeeded)
                            return null;
                        if (collNews.Count < ItemsToBeFetched)
                            return collNews.GetRange(
                                    (filter.ItemsCount * PageNo),
                                    (collNews.Count - ItemsNeeded));

                        // A full fetch means the whole page exists, so the slice is always in
                        // range.
                        return collNews.GetRange(
                                (filter.ItemsCount * PageNo),
                                filter.ItemsCount);
                    }
                    return null;

                case FILTER.LATEST_BY_CATEGORY:
                    if (!int.TryParse(filter.Data, out temp))
                        return null;

                    viNews.Classes.Category category =
                        CategoryController.GetCategory(temp);

                    if (category == null)
                        return null;

                    ItemsToBeFetched =
                            (filter.ItemsCount * PageNo) + filter.ItemsCount;

                    ItemsNeeded = (filter.ItemsCount * PageNo);

                    collNews =
                        NewsAccessHelper.GetNews
                                (category, ItemsToBeFetched);

                    // we might fetch less news then what the pages says
                    // hence check here also so it doesnt throw exception;
                    // a page that starts past the news fetched gives null
                    if (collNews.Count < ItemsNeeded)
                        return null;
                    if (collNews.Count < ItemsToBeFetched)
                        return collNews.GetRange
                                (
                                    (filter.ItemsCount * PageNo),
                                    (collNews.Count - ItemsNeeded)
                                );

                    // A full fetch means the whole page exists.
                    return collNews.GetRange
                            (
                                (filter.ItemsCount * PageNo),
                                filter.ItemsCount
                            );


                case FILTER.LATEST_BY_TAG:
                    if (!int.TryParse(filter.Data, out temp))
                        return null;

                    List<Tag> collTags = TagController.GetTags();
                    Tag tag = collTags.Find(p => p.TagId == temp);
                    if (tag == null)
                        return null;

                    ItemsToBeFetched =
                            (filter.ItemsCount * PageNo) + filter.ItemsCount;

                    ItemsNeeded = (filter.ItemsCount * PageNo);

                    collNews =
                        NewsAccessHelper.GetNews
                                (tag, ItemsToBeFetched);

                    // we might fetch less news then what the pages says
                    // hence check here also so it doesnt throw exception;
                    // a page that starts past the news fetched gives null
                    if (collNews.Count < ItemsNeeded)
                        return null;
                    if (collNews.Count < ItemsToBeFetched)
                        return collNews.GetRange
                                (
                                    (filter.ItemsCount * PageNo),
                                    (collNews.Count - ItemsNeeded)
                                );

                    return collNews.GetRange
                        (
                            (filter.ItemsCount * PageNo),
                            filter.ItemsCount
                        );

                // Each item in the list costs a separate GetNews lookup, and the list is rebuilt
                // for every page.
                case FILTER.NEWS_LIST:
                    if (string.IsNullOrEmpty(filter.Data))
                        return null;

                    ItemsToBeFetched =
                            (filter.ItemsCount * PageNo) + filter.ItemsCount;

                    ItemsNeeded = (filter.ItemsCount * PageNo);

                    collNews =
                            NewsAccessHelper.GetNews
                                    (filter.Data, ItemsToBeFetched);

                    // we might fetch less news then what the pages says
                    // hence check here also so it doesnt throw exception;
                    // a page that starts past the news fetched gives null
                    if (collNews.Count < ItemsNeeded)
                        return null;
                    if (collNews.Count < ItemsToBeFetched)
                        return collNews.GetRange
                                        (
                                            (filter.ItemsCount * PageNo),
                                            (collNews.Count - ItemsNeeded)
                                        );

                    return collNews.GetRange
                                (
                                    (filter.ItemsCount * PageNo),
                                    filter.ItemsCount
                                );
            }

            return null;
        }
        #endregion // data access

        #endregion // public methods

        #region "private methods"      
        #region "FillFilter"

        /// <summary>
        /// Fill a single DataFilter Data
        /// </summary>
        /// <param name="dr"> IDataReader</param>
        /// <returns>DataFilter</returns>
		private static DataFilter FillFilter(IDataReader dr)
		{
			// Only the first row becomes a filter; an empty reader gives null.
			using (dr)
			{
				while (dr.Read())
				{
					return ActualRead(dr);
				}

				return null;
			}
        }
        #endregion //FillFilter

        #region "FillFilters"

        /// <summary>
        /// Fill DataFilter data
        /// </summary>
        /// <param name="dr"> IDataReader</param>
        /// <returns> Collection of DataFilters</returns>
        private static List<DataFilter> FillFilters(IDataReader dr)
		{
            // all the new objects
            List<DataFilter> dataFilterColl = new List<DataFilter>();
            
            // One filter per row; several rows for one module leave GetFilter returning the first
            // found.
            using (dr)
            {
                while (dr.Read())
                {
                    dataFilterColl.Add(ActualRead(dr));
                }
            }

            return dataFilterColl;
        }

        #endregion //FillFilters

        #region "ActualRead"

		/// <summary>
        /// Actual Logic that pulls the values out of the database
		/// </summary>
		/// <param name="dr">IDataReader</param>
        /// <returns>DataFilter</returns>
		private static DataFilter ActualRead(IDataReader dr)
		{
            DataFilter filter = new DataFilter();

            // Null columns leave defaults, so a null ItemsCount reads as 0, which callers treat as
            // no data.
            if (dr["FilterId"] != System.Convert.DBNull)
                filter.FilterId = (int)dr["FilterId"];
            // The stored integer is cast straight to the enum; values outside 1 to 4 fall through
            // every switch and yield null or 0.
            if (dr["FilterType"] != System.Convert.DBNull)
                filter.FilterType = (FILTER)dr["FilterType"];
            if (dr["ModuleId"] != System.Convert.DBNull)
                filter.ModuleId = (int)dr["ModuleId"];
            if (dr["Data"] != System.Convert.DBNull)
                filter.Data = (string)dr["Data"];
            if (dr["ItemsCount"] != System.Convert.DBNull)
                filter.ItemsCount = (int)dr["ItemsCount"];

            return filter;
		}
        #endregion //ActualRead

        #region "private variables"
            /// <summary>
            /// Event registeration flay
            /// </summary>
        private static bool bEventRegistered = false;
        private static readonly object EventLock = new object();
        #endregion // private variables

        #endregion //private methods

        #region "public variables and property"
		/// <summary>
        /// Enum For DataFilter
		/// </summary>
		public enum FILTER
		{
            /// <summary>
            /// Latest News By Date
            /// </summary>
			LATEST_BY_DATE = 1,

            /// <summary>
            /// Latest News By Category
            /// </summary>
			LATEST_BY_CATEGORY = 2,

            /// <summary>
            /// Latest News By Tag
            /// </summary>
			LATEST_BY_TAG = 3,

            /// <summary>
            /// List of  News 
            /// </summary>
			NEWS_LIST = 4
		}
		#endregion // public variables
        
    }
}

/*
 * Declares the storage contract for news, categories, tags, filters, base settings and comments,
 * and hands out one shared concrete instance through the static Provider property. The instance is
 * built lazily on first access and reused afterwards. Reads return IDataReader objects that the
 * caller walks row by row and must dispose, as the controllers do with using blocks; most writes
 * return nothing, while AddNews and AddComment return readers.
 */
#region "references"
using System;
using System.Data;
using telvatec.SmartEngine.Providers;
#endregion // references

namespace viNews.Providers
{
    /// <summary>
    /// Abstract storage contract. The concrete type is created once through ProviderController
    /// under the names "DataProvider" and "viNews".
    /// </summary>
    public abstract class viNewsDataProvider
    {
        #region "provider instance"
        /// <summary>
        /// Null until the first successful creation; this class never resets it afterwards.
        /// </summary>
        private static viNewsDataProvider _provider;
        private static object _lock = new object();

        public static viNewsDataProvider Provider
        {
            get
            {
                // Every access runs the check; once the provider exists it costs a single null
                // test.
                InternalInitialize();
                return _provider;
            }
        }

        /// <summary>
        /// Double-checked lock, so that concurrent first requests create only one provider.
        /// </summary>
        private static void InternalInitialize()
        {
            if (_provider == null)
            {
                lock (_lock)
                {
                    // Checked again because another thread may have created the provider while
                    // this one waited for the lock.
                    if (_provider == null)
                    {
                        _provider = (viNewsDataProvider)ProviderController.Create("DataProvider", "viNews");
                        // A null result leaves _provider null, so the next access retries creation
                        // instead of keeping the failure.
                        if (_provider == null)
                            throw new Exception("Unable to load default viNewsDataProvider");
                    }
                }
            }
        }
        #endregion // provider instance

        #region "categories"
        /// <summary>
        /// CategoryController reads the columns CategoryId, Name, ParentId, PageId and
        /// ContentPageId, skipping DBNull values, and caches the whole list.
        /// </summary>
        public abstract IDataReader GetCategories();
        /// <summary>
        /// CategoryController refills its list only when its cache entry is missing, so a category
        /// change made here shows there only after that entry is cleared.
        /// </summary>
        public abstract void AddCategory(string Name, int ParentId, int PageId, int ContentPageId);
        public abstract void UpdateCategory(int CategoryId, string Name, int ParentId, int PageId, int ContentPageId);
        public abstract void DeleteCategory(int CategoryId);
        #endregion // categories

        #region "news"
        /// <summary>
        /// Returns a reader whose first column holds the new news id.
        /// </summary>
        public abstract IDataReader AddNews(string title, DateTime Date, int category, string imageurl, string author, string summary, bool draft, string url, string description);
        public abstract void DeleteNews(int NewsId);
        public abstract void UpdateNews(int NewsId, string title, DateTime date, int category, string imageurl, string author, string summary, bool draft, string url, string description);
        public abstract IDataReader GetNews(int NewsId);
        public abstract IDataReader GetNews(int start, int count, bool PublishOnly);
        public abstract IDataReader GetNewsCount();
        public abstract IDataReader GetNewsDescription(int NewsId);
        public abstract IDataReader GetNewsByCategory(int Category, int Count);
        public abstract IDataReader GetNewsByTag(int Tag, int Count);
        public abstract IDataReader GetNewsCountByCategory(int CategoryId);
        public abstract IDataReader GetNewsCountByTag(int TagId);
        #endregion // news

        #region "tags"
        /// <summary>
        /// TagController expects TagId and Name columns and caches the full list the same way.
        /// </summary>
        public abstract IDataReader GetTags();
        public abstract IDataReader GetTags(int NewsId);
        public abstract void InsertTag(int TagId, int NewsId);
        public abstract void RemoveTag(int TagId, int NewsId);
        public abstract void AddTag(string Name);
        public abstract void DeleteTag(int TagId);
        #endregion // tags

        #region "filters"
        public abstract IDataReader GetFilters();
        public abstract void AddFilter(int FilterType, int ModuleId, string Data, int ItemsCount);
        public abstract void UpdateFilter(int FilterId, int FilterType, int ModuleId, string Data, int ItemsCount);
        public abstract void DeleteFilter(int FilterId);
        #endregion // filters

        #region "base settings"
        /// <summary>
        /// BaseController caches the settings table under newsBaseSettings, so setting changes
        /// reach FrontPageId and ContentPageId only once that entry is gone.
        /// </summary>
        public abstract void AddBaseSetting(string key, string value);
        public abstract void DeleteBaseSetting(string key);
        public abstract void UpdateBaseSetting(string key, string value);
        /// <summary>
        /// BaseController expects SettingName and SettingValue columns; rows with a null name are
        /// skipped, a null value is stored as an empty string, and a later row with the same name
        /// overwrites an earlier one.
        /// </summary>
        public abstract IDataReader GetBaseSettings();
        #endregion // base settings

        #region "comments"
        public abstract IDataReader GetComments(int NewsId);
        public abstract IDataReader GetRecentComments(int Count);
        public abstract IDataReader GetUnapprovedComments();
        public abstract IDataReader GetApprovedComments();
        public abstract IDataReader GetCommentsCount();
        public abstract void ApproveComment(int CommentId);
        public abstract IDataReader AddComment(int NewsId, string Author, string Email, string Website, DateTime Date, string Content, bool IsApproved);
        public abstract void DeleteComment(int CommentId);
        public abstract void DeleteComments(int PostId);
        #endregion // comments
    }
}

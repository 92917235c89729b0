/*
 * Defines, as abstract methods, the data operations for posts, categories, tags, filters, settings
 * and comments that the controllers call. It hands out one shared concrete instance through
 * Provider. That instance is created lazily by ProviderController.Create("DataProvider", "viBlog")
 * under a lock and kept in a static field. Queries return an IDataReader that the caller must
 * dispose, as the controllers do with using blocks. Most writes return nothing, but AddPost and
 * AddComment return a reader.
 */
using System;
using System.Data;
using System.Configuration;
using telvatec.SmartEngine.Providers;

namespace viBlog.Providers
{
    
    public abstract class viBlogDataProvider
    {
        private static viBlogDataProvider _provider;
        /// <summary>
        /// Shared lock object, so only one thread runs the creation.
        /// </summary>
        private static object _lock = new object();

        public static viBlogDataProvider Provider
        {
            get {
                // Runs on every access, but after the first successful load it only does the outer
                // null check.
                InternalInitialize();
                return _provider;
            }
        }

        private static void InternalInitialize()
        {
            // Double-checked: the outer test skips the lock once loaded. The inner test stops a
            // thread that waited on the lock from creating a second provider.
            if (_provider == null)
            lock (_lock)
                if (_provider == null)
                {
 
                    _provider = (viBlogDataProvider)ProviderController.Create("DataProvider", "viBlog");
                    // A null result throws here, so Provider never returns null.
                    if (_provider == null)
                        throw new Exception("Unable to load default viBlogDataProvider");
                }
        }

        /// <summary>
        /// Protected, so only subclasses can be constructed.
        /// </summary>
        protected viBlogDataProvider()
        {       }

        #region Post Methods
        
        public abstract IDataReader GetPost(int PostId);
       
        public abstract IDataReader GetPosts();
        
        public abstract IDataReader GetPostDescription(int PostId);
        
        /// <summary>
        /// Unlike the other post writes, AddPost returns a reader.
        /// </summary>
        public abstract IDataReader AddPost(string Title, string Author, DateTime Date, string Summary, string Url, string Description);


        public abstract void UpdatePost(int PostId, string Title, string Author, DateTime Date, string Summary, string Url, string Description);

        public abstract void DeletePost(int PostId);


        public abstract IDataReader GetPosts(int count);

        public abstract IDataReader GetPostsByCategory(int CategoryId, int count);

        public abstract IDataReader GetPostsByTag(int TagId, int Count);

        public abstract IDataReader GetArchives();

        public abstract IDataReader GetPostsByDate(int Year, int Month);

        public abstract IDataReader GetPostsCount();

        public abstract IDataReader GetPostsCountByCategory(int CategoryId);

        public abstract IDataReader GetPostsCountByTag(int TagId);

        #endregion

        #region Category Methods

        public abstract IDataReader GetCategories();

        public abstract IDataReader GetCategories(int PostId);

        public abstract IDataReader GetCategoryPostsCount();

        public abstract void InsertCategory(int CategoryId, int PostId);

        public abstract void RemoveCategory(int CategoryId, int PostId);

        public abstract void AddCategory(string Category);

        public abstract void UpdateCategory(int CategoryId, string Category);

        public abstract void DeleteCategory(int CategoryId);

        #endregion

        #region Tag Methods

        public abstract IDataReader GetTags();

        public abstract IDataReader GetTags(int PostId);

        public abstract IDataReader GetTagCount();

        public abstract void InsertTag(int TagId, int PostId);

        public abstract void RemoveTag(int TagId, int PostId);

        public abstract void AddTag(string name);

        public abstract void DeleteTag(int TagId);

        #endregion

        #region Filter Methods

        public abstract IDataReader GetFilters();

        public abstract void AddFilter(int FilterType, int ModuleId, string Data, int ItemsCount);

        public abstract void UpdateFilter(int FilterId, int FilterType, int ModuleId, string Data, int ItemsCount);


        public abstract void DeleteFilter(int FilterId);

        #endregion

        #region Blog Setting Methods

        public abstract void AddBlogSetting(string key, string value);

        public abstract void UpdateBlogSetting(string key, string value);

        public abstract void DeleteBlogSetting(string key);

        /// <summary>
        /// Must return SettingName and SettingValue columns, as read by BlogController.
        /// </summary>
        public abstract IDataReader GetBlogSettings();

        #endregion

        #region Comment Methods

        public abstract IDataReader GetComments(int PostId);

        public abstract IDataReader GetRecentComments(int Count);

        public abstract IDataReader GetUnapprovedComments();

        public abstract IDataReader GetApprovedComments();

        /// <summary>
        /// Rows need DataId and Count columns; CommentController matches DataId against post ids.
        /// </summary>
        public abstract IDataReader GetCommentsCount();


        public abstract void ApproveComment(int CommentId);

        public abstract void DeleteComment(int CommentId);

        public abstract void DeleteComments(int PostId);

        /// <summary>
        /// CommentController reads the first column of this reader as the new comment's id.
        /// </summary>
        public abstract IDataReader AddComment(int PostId, string Author, string Email, string Website, DateTime Date, string Content, bool IsApproved);
        #endregion

    }
}

/*
 * Defines the data operations that a viForum storage back end must supply and hands out one shared
 * instance of it. The controllers call the abstract members through Provider. Query methods return
 * an open IDataReader, which the calling controller reads and disposes. The instance is created on
 * first access by ProviderController under the names "DataProvider" and "viForum", and it is never
 * replaced afterwards.
 */
using System;
using telvatec.SmartEngine.Providers;
using System.Data;

namespace viForum.Providers
{
    public abstract class viForumDataProvider
    {
        /// <summary>
        /// Set once by InternalInitialize; other code reaches it only through Provider.
        /// </summary>
        private static viForumDataProvider _provider;
        private static object _lock = new object();

        #region Forums
        public abstract void AddForum(int CategoryId, string Title, string Description);
        public abstract void UpdateForum(int ForumId, int CategoryId, string Title, string Description);
        public abstract void DeleteForum(int ForumId);
        public abstract IDataReader GetForums();
        public abstract IDataReader GetPostCount(int ForumId);
        #endregion

        #region Threads
        /// <summary>
        /// Returns a reader so the caller can read the new thread id from its first column;
        /// AddReply works the same way.
        /// </summary>
        public abstract IDataReader AddThread(int ForumId, string UserName, string Title, DateTime Date, string Content);
        public abstract void UpdateThread(int ThreadId, int ForumId, string UserName, string Title, DateTime Date, string Content);
        public abstract void DeleteThread(int ThreadId);
        public abstract IDataReader GetThreads(int ForumId);
        public abstract IDataReader GetThread(int ThreadId);
        public abstract IDataReader GetThreadCount(int ForumId);
        public abstract IDataReader GetLatestThread(int ForumId);
        public abstract IDataReader GetLatestThreads(int Count);
        #endregion

        #region Replies
        public abstract IDataReader AddReply(int ThreadId, string UserName, DateTime Date, string Content);
        public abstract void UpdateReply(int ReplyId, int ThreadId, string UserName, DateTime Date, string Content);
        public abstract void DeleteReply(int ReplyId);
        public abstract IDataReader GetReplies(int ThreadId);
        public abstract IDataReader GetReply(int ReplyId);
        public abstract IDataReader GetRepliesCount(int ThreadId);
        public abstract IDataReader GetLatestReply(int ThreadId);
        #endregion

        #region ForumSettings

        public abstract IDataReader GetForumSettings();
        public abstract void AddForumSetting(string key, string value);
        public abstract void UpdateForumSetting(string key, string value);
        public abstract void DeleteForumSetting(string key);
        #endregion

        #region Categories
        public abstract void AddCategory(string Title);
        public abstract void UpdateCategory(int CategoryId, string Title);
        public abstract void DeleteCategory(int CategoryId);
        public abstract IDataReader GetCategories();
        #endregion

        #region Users
        public abstract void AddUser(string UserName, int PostsCount);
        public abstract void DeleteUser(string UserName);
        public abstract void UpdateUser(string UserName, int PostsCount);
        public abstract IDataReader GetUser(string UserName);
        #endregion

        public static viForumDataProvider Provider
        {
            get
            {
                // Every access runs the initialization check, so the first caller bears the
                // creation cost.
                InternalInitialize();
                return _provider;
            }
        }

        private static void InternalInitialize()
        {
            // The outer check skips the lock once the instance exists; the inner check stops a
            // thread that waited on the lock from creating a second instance.
            if (_provider == null)
            {
                lock (_lock)
                {
                    if (_provider == null)
                    {
                        _provider = (viForumDataProvider)ProviderController.Create("DataProvider", "viForum");
                        // If Create returns null, this access throws and _provider stays null, so
                        // the next access tries again.
                        if (_provider == null) throw new Exception("Unable to load default viForumDataProvider");
                    }
                }
            }
        }
    }
}

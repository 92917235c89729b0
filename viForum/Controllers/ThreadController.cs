/*
 * Stores and reads threads through the shared data provider, caching each result under a key built
 * from a forum id, a thread id or a count. Per-forum lists, single threads, per-forum counts, a
 * forum's latest thread and the latest threads across forums each have their own provider query
 * and cache entry. Every thread read from a reader gets a Url made of the web root and an address
 * cached per thread id for twenty minutes. Adding and deleting clear by "vf"; updating clears by
 * "vf_thread", the start of every key format in this class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using viForum.Classes;
using viForum.Providers;
using telvatec.SmartEngine.Utility;
using telvatec.SmartEngine.Cache;

namespace viForum.Controllers
{
    public class ThreadController
    {
        private const string KEY_THREADS_BY_FORUM = "vf_thread_by_forum_{0}";
        private const string KEY_THREAD_COUNT_BY_FORUM = "vf_thread_Count_by_forum_{0}";
        private const string KEY_THREAD_BY_URL = "vf_thread_by_Url_{0}";
        private const string KEY_THREAD = "vf_thread_{0}";
        private const string KEY_LATEST_THREAD = "vf_thread_latest_{0}";
        /// <summary>
        /// There is no underscore before the count, so 5 gives "vf_thread_latest_AllForums5"; the
        /// key still begins with "vf_thread".
        /// </summary>
        private const string KEY_LATEST_THREADS = "vf_thread_latest_AllForums{0}";

        //methods
        public static int AddThread(Thread thread)
        {
            int ThreadId = 0;
            // The provider's reader carries the new id in its first column; the last non-null
            // value read is returned, or 0 if no row came back.
            using (IDataReader dr = viForumDataProvider.Provider.AddThread(thread.ForumId, thread.UserName, thread.Title, thread.Date, thread.Content))
            {
                while (dr.Read())
                {
                    if (dr[0] != DBNull.Value) ThreadId = (int)dr[0];
                }
            }

            // The clear runs after the reader is disposed. "vf" also begins the forum post-count
            // and reply keys in the other controllers.
            DataCache.DeleteCacheMultiple("vf");
            return ThreadId;
        }

        public static void UpdateThread(Thread thread)
        {
            viForumDataProvider.Provider.UpdateThread(thread.ThreadId, thread.ForumId, thread.UserName, thread.Title, thread.Date, thread.Content);
            // "vf_thread" begins all six key formats here, and the cached address key for each
            // thread is among them.
            DataCache.DeleteCacheMultiple("vf_thread");
        }

        public static void DeleteThread(int ThreadId)
        {
            viForumDataProvider.Provider.DeleteThread(ThreadId);
            DataCache.DeleteCacheMultiple("vf");
        }

        public static List<Thread> GetThreads(int ForumId)
        {
            string cacheKey = string.Format(KEY_THREADS_BY_FORUM, ForumId);
            List<Thread> Threads = (List<Thread>)DataCache.GetCache(cacheKey);
            if (Threads == null)
            {
                // Every row passes through ActualRead, so each listed thread also carries its Url.
                Threads = FillThreads(viForumDataProvider.Provider.GetThreads(ForumId));
                DataCache.SetCache(cacheKey, Threads);
            }
            return Threads;
        }

        public static Thread GetThread(int ThreadId)
        {
            string cacheKey = string.Format(KEY_THREAD, ThreadId);
            Thread thread = (Thread)DataCache.GetCache(cacheKey);
            if (thread == null)
            {
                // FillThread returns null when the provider finds no row for the id.
                thread = FillThread(viForumDataProvider.Provider.GetThread(ThreadId));
                DataCache.SetCache(cacheKey, thread);
            }
            return thread;
        }

        public static int GetThreadCount(int ForumId)
        {
            string cacheKey = string.Format(KEY_THREAD_COUNT_BY_FORUM, ForumId);
            object cached = DataCache.GetCache(cacheKey);
            if (cached == null)
            {
                int Count = 0;
                using (IDataReader dr = viForumDataProvider.Provider.GetThreadCount(ForumId))
                {
                    while (dr.Read())
                    {
                        // The last non-null first column wins and no rows give 0; the count is
                        // cached boxed and unboxed on return.
                        if (dr[0] != DBNull.Value) Count = (int)dr[0];
                    }
                }

                DataCache.SetCache(cacheKey, Count);
                cached = Count;
            }
            
            return (int)cached;
        }

        public static Thread GetLatestThread(int ForumId)
        {
            string cacheKey = string.Format(KEY_LATEST_THREAD, ForumId);
            Thread thread = (Thread)DataCache.GetCache(cacheKey);
            if (thread == null)
            {
                // Only the reader's first row is used; the provider's query decides which row
                // comes first.
                thread = FillThread(viForumDataProvider.Provider.GetLatestThread(ForumId));
                DataCache.SetCache(cacheKey, thread);
            }
            return thread;
        }

        public static List<Thread> GetLatestForumThreads(int Count)
        {
            // Each distinct Count has its own entry, so asking for 5 and then for 10 runs two
            // queries.
            string cacheKey = string.Format(KEY_LATEST_THREADS, Count);
            List<Thread> Threads = (List<Thread>)DataCache.GetCache(cacheKey);
            if (Threads == null)
            {
                Threads = FillThreads(viForumDataProvider.Provider.GetLatestThreads(Count));
                DataCache.SetCache(cacheKey, Threads);
            }
            return Threads;
        }

        private static string GenerateUrl(Thread thread)
        {
            string cacheKey = string.Format(KEY_THREAD_BY_URL, thread.ThreadId);
            string url = (string)DataCache.GetCache(cacheKey);

            if (url == null)
            {
                string threadid = thread.ThreadId.ToString();
                string threadtitle = thread.Title;
                // For thread 7 titled "Hello" the address is separator + "/Thread/7/Hello.aspx";
                // the title is escaped as one path segment.
                url = BaseController.viForumUrlSeparator + "/Thread/" + threadid + "/" + Uri.EscapeDataString(threadtitle ?? "") + ".aspx";
                // Cached for 20 minutes under the thread id alone; a null title yields an empty
                // segment, as in separator + "/Thread/7/.aspx".
                DataCache.SetCache(cacheKey, url, new TimeSpan(0, 20, 0));
            }
            return url;
        }

        #region Filling the object
        private static Thread FillThread(IDataReader dr)
        {
            using (dr)
            {
                while (dr.Read())
                {
                    // Returns on the first row read; the using block disposes the reader whether a
                    // row is found or null is returned.
                    return ActualRead(dr);
                }
                return null;
            }
        }

        private static List<Thread> FillThreads(IDataReader dr)
        {
            List<Thread> threads = new List<Thread>();
            using (dr)
            {
                while (dr.Read())
                {
                    threads.Add(ActualRead(dr));
                }
            }
            return threads;
        }

        private static Thread ActualRead(IDataReader dr)
        {
            Thread thread = new Thread();
            if (dr["ThreadId"] != DBNull.Value) thread.ThreadId = (int)dr["ThreadId"];
            if (dr["ForumId"] != DBNull.Value) thread.ForumId = (int)dr["ForumId"];
            if (dr["UserName"] != DBNull.Value) thread.UserName = (string)dr["UserName"];
            if (dr["Title"] != DBNull.Value) thread.Title = (string)dr["Title"];
            if (dr["Date"] != DBNull.Value) thread.Date = (DateTime)dr["Date"];
            if (dr["ThreadContent"] != DBNull.Value) thread.Content = (string)dr["ThreadContent"];
            // Must follow the ThreadId and Title assignments, which GenerateUrl reads to build and
            // key the address.
            thread.Url = WebRoots.GetWebRoot() + GenerateUrl(thread);
            return thread;
        }
        #endregion
    }
}

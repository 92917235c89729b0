/*
 * Stores and reads replies to threads through the shared data provider, caching each read under a
 * key built from a thread or reply id. Lists, single replies, counts and the latest reply each
 * have their own cache entry and their own provider query. Adding and deleting clear entries by
 * "vf", which begins every cache key in these controllers. Updating clears by "vf_reply", the
 * start of the four reply key formats.
 */
using System;
using System.Collections.Generic;
using System.Data;
using viForum.Classes;
using viForum.Providers;
using telvatec.SmartEngine.Cache;

namespace viForum.Controllers
{
    public class ReplyController
    {
        private const string KEY_REPLY_BY_THREAD="vf_reply_by_thread_{0}";
        private const string KEY_LATEST_REPLY = "vf_reply_latest_{0}";
        private const string KEY_REPLIES_COUNT_BY_THREAD = "vf_reply_count_by_thread_{0}";
        private const string KEY_REPLY = "vf_reply_{0}";

        //methods

        public static int AddReply(Reply reply)
        {
            // The provider returns the new row as a reader; the last non-null first column read
            // becomes the id, and 0 is returned if there were no rows.
            int ReplyId =0;
            using (IDataReader dr = viForumDataProvider.Provider.AddReply(reply.ThreadId, reply.UserName, reply.Date, reply.Content))
            {
                while (dr.Read())
                {
                    if (dr[0] != DBNull.Value) ReplyId = (int)dr[0];
                }
            }

            // "vf" begins every key format across the controllers, including thread counts, forum
            // post counts and latest-reply entries.
            DataCache.DeleteCacheMultiple("vf");
            return ReplyId;
        }

        public static void UpdateReply(Reply reply)
        {
            viForumDataProvider.Provider.UpdateReply(reply.ReplyId, reply.ThreadId, reply.UserName, reply.Date, reply.Content);
            // Only key formats starting with "vf_reply" are named by this string; thread and forum
            // entries are not.
            DataCache.DeleteCacheMultiple("vf_reply");
        }

        public static void DeleteReply(int ReplyId)
        {
            viForumDataProvider.Provider.DeleteReply(ReplyId);
            DataCache.DeleteCacheMultiple("vf");
        }

        public static List<Reply> GetReplies(int ThreadId)
        {
            string cacheKey = string.Format(KEY_REPLY_BY_THREAD, ThreadId);
            List<Reply> Replies = (List<Reply>)DataCache.GetCache(cacheKey);
            if (Replies == null)
            {
                // Cached per thread, such as "vf_reply_by_thread_7"; a thread with no replies
                // yields an empty list, which is non-null and is cached too.
                Replies = FillReplies(viForumDataProvider.Provider.GetReplies(ThreadId));
                DataCache.SetCache(cacheKey, Replies);
            }
            return Replies;
        }

        public static Reply GetReply(int ReplyId)
        {
            string cacheKey = string.Format(KEY_REPLY, ReplyId);
            Reply reply = (Reply)DataCache.GetCache(cacheKey);
            if (reply == null)
            {
                // FillReply returns null when no row matches.
                reply = FillReply(viForumDataProvider.Provider.GetReply(ReplyId));
                DataCache.SetCache(cacheKey, reply);
            }
            return reply;
        }

        public static int GetRepliesCount(int ThreadId)
        {
            string cacheKey = string.Format(KEY_REPLIES_COUNT_BY_THREAD, ThreadId);
            object cached = DataCache.GetCache(cacheKey);
            if (cached == null)
            {
                int Count = 0;
                using (IDataReader dr = viForumDataProvider.Provider.GetRepliesCount(ThreadId))
                {
                    while (dr.Read())
                    {
                        // The last non-null first column wins and no rows leave 0; the boxed int
                        // is cached and unboxed on return.
                        if (dr[0] != DBNull.Value) Count = (int)dr[0];
                    }
                }

                DataCache.SetCache(cacheKey, Count);
                cached = Count;
            }

            return (int)cached;
        }

        public static Reply GetLatestReply(int ThreadId)
        {
            string cacheKey = string.Format(KEY_LATEST_REPLY, ThreadId);
            Reply reply = (Reply)DataCache.GetCache(cacheKey);
            if (reply == null)
            {
                reply = FillReply(viForumDataProvider.Provider.GetLatestReply(ThreadId));
                DataCache.SetCache(cacheKey, reply);
            }
            return reply;
        }

        #region Filling the object

        private static Reply FillReply(IDataReader dr)
        {
            using (dr)
            {
                // Only the first row is read. The loop returns on its first pass, and the using
                // block disposes the reader on both returns.
                while (dr.Read())
                {
                    return ActualRead(dr);
                }
                return null;
            }
        }

        private static List<Reply> FillReplies(IDataReader dr)
        {
            List<Reply> replies = new List<Reply>();
            using (dr)
            {
                while (dr.Read())
                {
                    replies.Add(ActualRead(dr));
                }
            }
            return replies;
        }

        private static Reply ActualRead(IDataReader dr)
        {
            Reply objReply = new Reply();
            if (dr["ReplyId"] != DBNull.Value) objReply.ReplyId = (int)dr["ReplyId"];
            if (dr["ThreadId"] != DBNull.Value) objReply.ThreadId = (int)dr["ThreadId"];
            if (dr["UserName"] != DBNull.Value) objReply.UserName = (string)dr["UserName"];
            if (dr["Date"] != DBNull.Value) objReply.Date = (DateTime)dr["Date"];
            // Content comes from the ReplyContent column; missing values leave defaults such as 0,
            // null or DateTime.MinValue.
            if (dr["ReplyContent"] != DBNull.Value) objReply.Content = (string)dr["ReplyContent"];
            return objReply;
        }

        #endregion
        
    }
}

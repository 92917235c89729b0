/*
 * Reads and writes blog comments, caching each list in DataCache and loading it from
 * viBlogDataProvider on a miss. Every key starts with "viblogcomments", and every write clears the
 * "viblogcomment" prefix. So one add, delete or approval resets all per-post lists, recent lists,
 * approval lists and counts together. Rows are mapped to Comment and DataCount objects by the
 * private Fill and ActualRead helpers, which dispose the readers they are given.
 */
using System;
using System.Data;
using System.Collections.Generic;
using telvatec.SmartEngine.Cache;
using viBlog.Providers;
using viBlog.Classes;

namespace viBlog.Controllers
{
    public class CommentController
    {
         
         
        private const string KEY_COMMENTS_BY_POSTID = "viblogcommentsByPostId_{0}";
        /// <summary>
        /// {0} is the requested count, so each count has its own entry: GetRecentComments(5) uses
        /// "viblogcommentsByCount_5".
        /// </summary>
        private const string KEY_COMMENTS_BY_COUNT = "viblogcommentsByCount_{0}";
        private const string KEY_UNAPPROVED_COMMENTS = "viblogcommentsUnApproved";
        private const string KEY_APPROVED_COMMENTS = "viblogcommentsApproved";
        private const string KEY_COMMENTS_COUNT = "viblogcommentsCount";

        
        public static List<Comment> GetUnapprovedComments()
        {
            string key = string.Format(KEY_UNAPPROVED_COMMENTS);
            List<Comment> res = DataCache.GetCache(key) as List<Comment>;
            if (res == null)
            {
                res = FillComments(viBlogDataProvider.Provider.GetUnapprovedComments());
                // TimeSpan(0, 20, 0) is 20 minutes. The approval lists are cached with that span,
                // while the per-post, recent and count entries are set without one.
                DataCache.SetCache(key, res, new TimeSpan(0, 20, 0));
            }
            return res;
        }

        
        public static List<Comment> GetApprovedComments()
        {
            string key = string.Format(KEY_APPROVED_COMMENTS);
            List<Comment> res = DataCache.GetCache(key) as List<Comment>;
            if (res == null)
            {
                res = FillComments(viBlogDataProvider.Provider.GetApprovedComments());
                DataCache.SetCache(key, res, new TimeSpan(0, 20, 0));
            }
            return res;
        }

        
        /// <summary>
        /// Looks only in the approved list, so an unapproved or unknown id gives null.
        /// </summary>
        public static Comment GetApprovedComment(int CommentId)
        {
            return GetApprovedComments().Find(p => p.CommentId == CommentId);
        }

        
        public static int GetCommentsCount(int PostId)
        {
            // A post with no counts row, such as one without comments, returns 0.
            DataCount dc = GetCommentsCount().Find(p => p.DataId == PostId);
            if (dc != null)
                return dc.Count;
            return 0;
        }

        
        /// <summary>
        /// One cached list holds the counts for all posts; the public overload picks one post's row
        /// from it.
        /// </summary>
        private static List<DataCount> GetCommentsCount()
        {
            string key = string.Format(KEY_COMMENTS_COUNT);
            List<DataCount> res = DataCache.GetCache(key) as List<DataCount>;
            if (res == null)
            {
                res = FillCommentsCount(viBlogDataProvider.Provider.GetCommentsCount());
                DataCache.SetCache(key, res);
            }
            return res;
        }

        
        public static List<Comment> GetComments(int PostId)
        {
            string key = string.Format(KEY_COMMENTS_BY_POSTID, PostId);
            List<Comment> res = DataCache.GetCache(key) as List<Comment>;
            if (res == null)
            {
                res = FillComments(viBlogDataProvider.Provider.GetComments(PostId));
                DataCache.SetCache(key, res);
            }
            return res;
        }
        
        public static List<Comment> GetRecentComments(int Count)
        {
            string key = string.Format(KEY_COMMENTS_BY_COUNT, Count);
            List<Comment> res = DataCache.GetCache(key) as List<Comment>;
            if (res == null)
            {
                res = FillComments(viBlogDataProvider.Provider.GetRecentComments(Count));
                DataCache.SetCache(key, res);
            }
            return res;
        }
        public static int AddComment(Comment comment)
        {
            int id = 0;
            using (IDataReader dr = viBlogDataProvider.Provider.AddComment(comment.PostId, comment.Author, comment.Email, comment.Website, comment.Date, comment.Content, comment.IsApproved))
            {
                // Keeps the first column of the last row read. With no rows or a NULL value the
                // method returns 0.
                while (dr.Read())
                {
                    if (dr[0] != DBNull.Value)
                        id = (int)dr[0];
                }
            }

            // Runs after the reader is disposed and the insert is done, so later reads reload
            // lists and counts that include the new comment.
            DataCache.DeleteCacheMultiple("viblogcomment");
            return id;
        }

        
        public static void DeleteComment(int CommentId)
        {
            viBlogDataProvider.Provider.DeleteComment(CommentId);
            DataCache.DeleteCacheMultiple("viblogcomment");
        }

        /// <summary>
        /// Approval moves a comment between the approved and unapproved lists, so both cached lists
        /// are cleared along with the rest.
        /// </summary>
        public static void ApproveComment(int CommentId)
        {
            viBlogDataProvider.Provider.ApproveComment(CommentId);
            DataCache.DeleteCacheMultiple("viblogcomment");
        }

        /// <summary>
        /// Deletes every comment of the post in one provider call.
        /// </summary>
        public static void DeleteComments(int PostId)
        {
            viBlogDataProvider.Provider.DeleteComments(PostId);
            DataCache.DeleteCacheMultiple("viblogcomment");
        }
        
        
        
        
        
        private static List<DataCount> FillCommentsCount(IDataReader dr)
        {
            List<DataCount> results = new List<DataCount>();
            // Disposes the reader it is given; the caller hands it over.
            using (dr)
            {
                while (dr.Read())
                {
                    results.Add(ActualReadCommentsCount(dr));
                }
                return results;
            }
        }

        
        private static DataCount ActualReadCommentsCount(IDataReader dr)
        {
            DataCount c = new DataCount();
            if (dr["DataId"] != DBNull.Value)
                c.DataId = (int)dr["DataId"];
            if (dr["Count"] != DBNull.Value)
                c.Count = (int)dr["Count"];
            return c;
        }

        private static List<Comment> FillComments(IDataReader dr)
        {             
            List<Comment> results = new List<Comment>();
            using (dr)
            {
                while (dr.Read())
                {
                    results.Add(ActualRead(dr));
                }
                return results;
            }
        }

        /// <summary>
        /// Column CommentContent maps to Content. NULL columns leave the default value, e.g.
        /// IsApproved stays false.
        /// </summary>
        private static Comment ActualRead(IDataReader dr)
        {
            Comment c = new Comment();
            if (dr["CommentId"] != DBNull.Value)
                c.CommentId = (int)dr["CommentId"];
            if (dr["PostId"] != DBNull.Value)
                c.PostId = (int)dr["PostId"];
            if (dr["Author"] != DBNull.Value)
                c.Author = (string)dr["Author"];
            if (dr["Email"] != DBNull.Value)
                c.Email = (string)dr["Email"];
            if (dr["Website"] != DBNull.Value)
                c.Website = (string)dr["Website"];
            if (dr["Date"] != DBNull.Value)
                c.Date = (DateTime)dr["Date"];
            if (dr["CommentContent"] != DBNull.Value)
                c.Content = (string)dr["CommentContent"];
            if (dr["IsApproved"] != DBNull.Value)
                c.IsApproved = (Boolean)dr["IsApproved"];
            return c;
        }

         
    }
}

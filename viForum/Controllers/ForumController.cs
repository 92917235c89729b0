/*
 * Reads and changes forums through the shared data provider and caches the results. GetForums
 * loads every forum once. The by-category and single-forum lookups filter that cached list and
 * cache their own results under keys built from the id. Each row gets a Url from the web root and
 * a per-forum address that is itself cached for twenty minutes. Post counts come from a separate
 * provider query. Add, update and delete write first and then clear entries by "vf_forum", which
 * begins all five key formats here.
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
    public class ForumController
    {
        private const string KEY_ALL_FORUMS = "vf_forums";
        private const string KEY_FORUMS_BY_CATEGORY = "vf_forums_by_category_{0}";
        private const string KEY_FORUM = "vf_forum_{0}";
        private const string KEY_FORUM_BY_URL = "vf_forumByUrl_{0}";
        private const string KEY_POST_COUNT_BY_FORUM = "vf_forum_Count_by_forum_{0}";

        //methods
        public static void AddForum(Forum forum)
        {
            viForumDataProvider.Provider.AddForum(forum.CategoryId, forum.Title, forum.Description);
            // For example, KEY_FORUM for id 12 gives "vf_forum_12" and the address key gives
            // "vf_forumByUrl_12"; both begin with the string passed here.
            DataCache.DeleteCacheMultiple("vf_forum");
        }

        public static void UpdateForum(Forum forum)
        {
            viForumDataProvider.Provider.UpdateForum(forum.ForumId, forum.CategoryId, forum.Title, forum.Description);
            DataCache.DeleteCacheMultiple("vf_forum");
        }

        public static void DeleteForum(Forum forum)
        {
            viForumDataProvider.Provider.DeleteForum(forum.ForumId);
            DataCache.DeleteCacheMultiple("vf_forum");
        }

        public static List<Forum> GetForums()
        {
            List<Forum> forums = (List<Forum>)DataCache.GetCache(KEY_ALL_FORUMS);
            if (forums == null)
            {
                forums = FillForums(viForumDataProvider.Provider.GetForums());
                DataCache.SetCache(KEY_ALL_FORUMS, forums);
            }
            return forums;
        }

        public static List<Forum> GetForums(Category category)
        {
            // There is one entry per category id, such as "vf_forums_by_category_3". On a miss,
            // FindAll over the cached full list builds a new list, which may be empty.
            string cacheKey = string.Format(KEY_FORUMS_BY_CATEGORY, category.CategoryId);
            List<Forum> forums = (List<Forum>)DataCache.GetCache(cacheKey);
            if (forums == null)
            {
                forums = GetForums().FindAll(delegate(Forum p) { return p.CategoryId == category.CategoryId; });
                DataCache.SetCache(cacheKey, forums);
            }
            return forums;
        }

        public static Forum GetForum(int ForumId)
        {
            string cacheKey = string.Format(KEY_FORUM, ForumId);
            Forum forum = (Forum)DataCache.GetCache(cacheKey);
            if (forum == null)
            {
                // Find returns null when no forum has the id, and that null is what is handed to
                // SetCache and returned.
                forum = GetForums().Find(delegate(Forum p) { return p.ForumId == ForumId; });
                DataCache.SetCache(cacheKey, forum);
            }
            return forum;
        }

        public static int GetPostCount(int ForumId)
        {
            string cacheKey = string.Format(KEY_POST_COUNT_BY_FORUM, ForumId);
            object cached = DataCache.GetCache(cacheKey);
            if (cached == null)
            {
                int Count = 0;
                // The using block disposes the reader. If the reader yields several rows, the last
                // non-null first column wins, and no rows leave 0.
                using (IDataReader dr = viForumDataProvider.Provider.GetPostCount(ForumId))
                {
                    while (dr.Read())
                    {
                        if (dr[0] != DBNull.Value) Count = (int)dr[0];
                    }
                }

                // The count is stored boxed, which is why the lookup reads it as object and checks
                // for null before unboxing with (int).
                DataCache.SetCache(cacheKey, Count);
                cached = Count;
            }

            return (int)cached;
        }

        /// <summary>
        /// Builds a page address such as separator + "/12/General.aspx" for forum 12 titled
        /// "General"; the title is escaped as one path segment.
        /// </summary>
        private static string GenerateUrl(Forum forum)
        {
            string cacheKey = string.Format(KEY_FORUM_BY_URL, forum.ForumId);
            string url = (string)DataCache.GetCache(cacheKey);
            
            // The key depends only on the id, so the 20-minute entry holds the title that was
            // current when it was built; a null title gives separator + "/12/.aspx".
            if (url == null)
            {
                string forumid = forum.ForumId.ToString();
                string forumtitle = forum.Title;
                url = BaseController.viForumUrlSeparator + "/" + forumid + "/" + Uri.EscapeDataString(forumtitle ?? "") + ".aspx";
                DataCache.SetCache(cacheKey, url, new TimeSpan(0, 20, 0));
            }
            return url;
        }

        #region Data Filling
        private static List<Forum> FillForums(IDataReader dr)
        {
            List<Forum> forums = new List<Forum>();
            // The provider's reader is owned here and disposed once all rows are read.
            using (dr)
            {
                while (dr.Read())
                {
                    forums.Add(ActualRead(dr));
                }
            }
            return forums;
        }

        private static Forum ActualRead(IDataReader dr)
        {
            Forum forum = new Forum();
            if (dr["ForumId"] != DBNull.Value) forum.ForumId = (int)dr["ForumId"];
            if (dr["CategoryId"] != DBNull.Value) forum.CategoryId = (int)dr["CategoryId"];
            if (dr["Title"] != DBNull.Value) forum.Title = (string)dr["Title"];
            if (dr["Description"] != DBNull.Value) forum.Description = (string)dr["Description"];
            // Runs after ForumId and Title are set, because GenerateUrl builds and keys the
            // address from them.
            forum.Url = WebRoots.GetWebRoot() + GenerateUrl(forum);
            return forum;
        }
        #endregion
    }
}

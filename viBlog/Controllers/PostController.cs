using System;
using System.Collections.Generic;
using viBlog.Providers;
using System.Data;
using viBlog.Classes;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Utility;

namespace viBlog.Controllers
{
    /// <summary>
    /// Handles all operations related to Posts
    /// </summary>
    public class PostController
    {
        #region KEYS and EXPIRIES
        /// <summary>
        /// Single posts are cached under this key with no expiry, so only the "post" prefix wipe in
        /// AddPost, UpdatePost and DeletePost clears them.
        /// </summary>
        private const string KEY_POST = "post_{0}";

        /// <summary>
        /// Shares the "post" prefix, so any post add, update or delete also drops every cached
        /// description.
        /// </summary>
        private const string KEY_POST_DESCRIPTION = "postDescription_{0}";
        private const int POST_DESCRIPTION_EXPIRY = 20;

        /// <summary>
        /// Cached URL strings live 20 minutes and also share the "post" prefix; POST_BY_URL_EXPIRY
        /// is reused below as the expiry for every list and count cache.
        /// </summary>
        private const string KEY_POST_BY_URL = "postByUrl_{0}";
        private const int POST_BY_URL_EXPIRY = 20;
        #endregion

        #region CONSTANTS
        /// <summary>
        /// First path segment of generated post addresses; UrlRewriter matches the same word
        /// ("blog") when mapping them back.
        /// </summary>
        private const string viBlog = "Blog";
        public const string viBlogExtension = ".aspx";
        #endregion // Constants

        /// <summary>
        /// Returns a List of Post. Contains details of all available Posts.
        /// </summary>
        /// <returns>List of Post</returns>
        public static List<Post> GetPosts()
        {
            return FillPosts(viBlogDataProvider.Provider.GetPosts());
        }

        /// <summary>
        /// Returns a Post. contains details of requested Post.
        /// </summary>
        /// <param name="PostId">ID of the Post</param>
        /// <returns>Post class</returns>
        public static Post GetPost(int PostId)
        {
            // For example, post 7 is cached under "post_7".
            string key = string.Format(KEY_POST, PostId);
            Post post = (Post)DataCache.GetCache(key);
            if (post == null)
            {
                // A missing post gives null here, and the null is passed on to SetCache.
                post = FillPost(viBlogDataProvider.Provider.GetPost(PostId));
                DataCache.SetCache(key, post); // cache indefinitely
            }

            return post;
        }

        /// <summary>
        /// Returns a string containing details of the Post's Description
        /// </summary>
        /// <param name="PostId">ID of the Post</param>
        /// <returns>Description of the Post</returns>
        public static string GetPostDescription(int PostId)
        {
            string key = string.Format(KEY_POST_DESCRIPTION, PostId);
            string res = (string)DataCache.GetCache(key);
            if (res == null)
            {
                // Only the first row and first column are read; when there is no row or the value
                // is DBNull, nothing is cached and null is returned.
                using (IDataReader reader = viBlogDataProvider.Provider.GetPostDescription(PostId))
                {
                    if (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                        {
                            res = reader.GetString(0);

                            if (res == null)
                                return null;

                            // Images are resolved before caching, so the cache holds display-ready
                            // text.
                            res = ImageController.ResolveImagesForDisplay(res);
                            DataCache.SetCache(key, res, new TimeSpan(0, POST_DESCRIPTION_EXPIRY, 0));
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns a List of ArchiveData. Contains details of Post Archives.
        /// </summary>
        /// <returns>List of ArchiveData</returns>
        public static List<ArchiveData> GetArchives()
        {
            // The key "postArchives" starts with "post", so post changes invalidate the archive
            // list too.
            List<ArchiveData> archives = (List<ArchiveData>)DataCache.GetCache("postArchives");
            if (archives == null)
            {
                archives = FillArchives(viBlogDataProvider.Provider.GetArchives());
                DataCache.SetCache("postArchives", archives); // cache indefinitely
            }

            return archives;
        }

        #region Private Utility Methods
        /// <summary>
        /// Builds a root-relative address such as "Blog/Post/12/my-title.aspx" for post 12 with Url
        /// "my-title"; UrlRewriter turns it back into a page request.
        /// </summary>
        private static string GenerateUrl(Post post)
        {
            string key = string.Format(KEY_POST_BY_URL, post.PostId);

            string url = (string)DataCache.GetCache(key);
            if (url == null)
            {
                string postId = post.PostId.ToString();
                string postUrl = post.Url;

                // The raw post.Url is used here, so this must run before ActualRead overwrites
                // post.Url with the full address.
                url = viBlog + "/" + "Post" + "/" + postId + "/" + postUrl + viBlogExtension;

                DataCache.SetCache(key, url, new TimeSpan(0, POST_BY_URL_EXPIRY, 0));
            }

            return url;
        }

        /// <summary>
        /// Adds a Post.
        /// </summary>
        /// <param name="post">New Post to add</param>
        /// <returns>ID of the newly added Post</returns>
        public static int AddPost(Post post, string description)
        {

            int id = 0;
            // Reads every row and keeps the last non-null first column as the new ID; 0 is
            // returned when none is given.
            using (IDataReader dr = viBlogDataProvider.Provider.AddPost(post.Title, post.Author, post.Date, post.Summary, post.Url, description))
            {
                while (dr.Read())
                {
                    if (dr[0] != DBNull.Value) id = (int)dr[0];
                }
            }

            // Clears every cache key beginning with "post", including lists, counts, archives and
            // filter results, because any of them may now be stale.
            DataCache.DeleteCacheMultiple("post");

            return id;
        }

        /// <summary>
        /// Updates a Post.
        /// </summary>
        /// <param name="Post">New Post instance to update.</param>
        public static void UpdatePost(Post post, string description)
        {
            viBlogDataProvider.Provider.UpdatePost(post.PostId, post.Title, post.Author, post.Date, post.Summary, post.Url, description);

            DataCache.DeleteCacheMultiple("post");
        }

        /// <summary>
        /// Deletes a Post.
        /// </summary>
        /// <param name="PostId">ID of the Post to Delete.</param>
        public static void DeletePost(int PostId)
        {
            viBlogDataProvider.Provider.DeletePost(PostId);

            DataCache.DeleteCacheMultiple("post");
        }

        private static Post FillPost(IDataReader dr)
        {
            // Returns after the first row; null when the reader is empty.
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

        private static List<Post> FillPosts(IDataReader dr)
        {
            List<Post> postlist = new List<Post>();
            using (dr)
            {
                while (dr.Read())
                {
                    // normal read;
                    postlist.Add(ActualRead(dr));
                }

                return postlist;
            }
        }

        /// <summary>
        /// Columns that hold DBNull keep the Post defaults.
        /// </summary>
        private static Post ActualRead(IDataReader dr)
        {
            Post post = new Post();

            if (dr["PostId"] != DBNull.Value) post.PostId = (int)dr["PostId"];
            if (dr["Title"] != DBNull.Value) post.Title = (string)dr["Title"];
            if (dr["Author"] != DBNull.Value) post.Author = (string)dr["Author"];
            if (dr["Date"] != DBNull.Value) post.Date = (DateTime)dr["Date"];
            if (dr["Summary"] != DBNull.Value) post.Summary = (string)dr["Summary"];
            if (dr["Url"] != DBNull.Value) post.Url = (string)dr["Url"];

            // resolve images and urls
            post.Summary = ImageController.ResolveImagesForDisplay(post.Summary);
            // Must come after the Url column is read, because GenerateUrl builds the address from
            // the raw slug and the ID.
            post.Url = WebRoots.GetWebRoot() + GenerateUrl(post);

            return post;
        }

        private static List<ArchiveData> FillArchives(IDataReader dr)
        {
            List<ArchiveData> archivelist = new List<ArchiveData>();
            using (dr)
            {
                while (dr.Read())
                {
                    // normal read;
                    archivelist.Add(ActualReadArchive(dr));
                }

                return archivelist;
            }
        }

        private static ArchiveData ActualReadArchive(IDataReader dr)
        {
            ArchiveData ad = new ArchiveData();

            if (dr["YearNumber"] != DBNull.Value) ad.Year = (int)dr["YearNumber"];
            if (dr["MonthNumber"] != DBNull.Value) ad.Month = (int)dr["MonthNumber"];
            if (dr["MonthName"] != DBNull.Value) ad.MonthName = (string)dr["MonthName"];

            return ad;
        }
        #endregion

        /// <summary>
        /// Returns a list of Posts. Contains returns top Count Posts.
        /// </summary>
        /// <param name="Count">Number of Posts</param>
        /// <returns>List of Post class</returns>
        public static List<Post> GetPosts(int count)
        {
            // Caches one list per count value; for example, paging with 5 items per page on page 2
            // asks for 15 and caches "postByCount_15".
            string key = string.Format("postByCount_{0}", count);
            List<Post> posts = (List<Post>)DataCache.GetCache(key);
            if (posts == null)
            {
                posts = FillPosts(viBlogDataProvider.Provider.GetPosts(count));
                DataCache.SetCache(key, posts, new TimeSpan(0, POST_BY_URL_EXPIRY, 0));
            }

            return posts;
        }

        /// <summary>
        /// Returns a list of Posts. Contains posts of a certain Category and upto Count Posts.
        /// </summary>
        /// <param name="category">Category</param>
        /// <param name="count">Number of Posts</param>
        /// <returns>List of Post</returns>
        public static List<Post> GetPosts(Category category, int count)
        {
            string key = string.Format("postByCategoryCount_{0}_{1}", category.CategoryId, count);
            List<Post> posts = (List<Post>)DataCache.GetCache(key);
            if (posts == null)
            {
                posts = FillPosts(viBlogDataProvider.Provider.GetPostsByCategory(category.CategoryId, count));
                DataCache.SetCache(key, posts, new TimeSpan(0, POST_BY_URL_EXPIRY, 0));
            }

            return posts;
        }

        /// <summary>
        /// Returns a list of Posts. Contains posts of a certain Tag and upto Count Posts.
        /// </summary>
        /// <param name="Tag">Tag</param>
        /// <param name="Count">Number of Posts</param>
        /// <returns>List of Post</returns>
        public static List<Post> GetPosts(Tag tag, int Count)
        {
            string key = string.Format("postByTagsCount_{0}_{1}", tag.TagId, Count);
            List<Post> posts = (List<Post>)DataCache.GetCache(key);
            if (posts == null)
            {
                posts = FillPosts(viBlogDataProvider.Provider.GetPostsByTag(tag.TagId, Count));
                DataCache.SetCache(key, posts, new TimeSpan(0, POST_BY_URL_EXPIRY, 0));
            }

            return posts;
        }

        /// <summary>
        /// Returns a list of Posts. Contains posts of a list of post ids and upto Count Posts.
        /// </summary>
        /// <param name="PostsList">Comma delimited string containing posts id</param>
        /// <param name="Count">Number of Posts</param>
        /// <returns>List of Post</returns>
        public static List<Post> GetPosts(string PostsList, int count)
        {
            // Null, not an empty list, is returned for empty input or a non-positive count, so
            // callers must check for null.
            if (string.IsNullOrEmpty(PostsList)) return null;
            if (count <= 0) return null;

            // The raw ID string is part of the key, so "1,2" and "2,1" are cached separately.
            string key = string.Format("postByListCount_{0}_{1}", PostsList, count);
            List<Post> posts = (List<Post>)DataCache.GetCache(key);
            if (posts == null)
            {
                posts = new List<Post>();
                // split the list
                string[] Ids = PostsList.Split(',');
                int i = 0;
                foreach (string Id in Ids)
                {
                    // Skips empty entries from doubled or trailing commas, such as "3,,4,".
                    if (string.IsNullOrEmpty(Id))
                        continue;

                    // Each entry goes through Convert.ToInt32, so a non-numeric ID throws a
                    // FormatException; IDs with no post are skipped and do not count toward the
                    // limit.
                    Post post = GetPost(Convert.ToInt32(Id));
                    if (post != null)
                    {
                        posts.Add(post);
                        i++;
                    }

                    // Stops once count posts are found; the order of the list is kept.
                    if (i == count) // reached limit
                        break;
                }

                DataCache.SetCache(key, posts, new TimeSpan(0, POST_BY_URL_EXPIRY, 0));
            }

            return posts;
        }

        /// <summary>
        /// Returns a list of Posts. Contains posts of a certain Date.
        /// </summary>
        /// <param name="date">Year and month</param>
        /// <returns>List of Post</returns>
        public static List<Post> GetPosts(DateTime date)
        {
            // Not cached; a fresh provider query runs on each call, and GetPostsCount(DateTime)
            // loads the full posts only to count them.
            return FillPosts(viBlogDataProvider.Provider.GetPostsByDate(date.Year, date.Month));
        }

        /// <summary>
        /// Returns the number of posts of a certain month.
        /// </summary>
        /// <param name="date">Year and month</param>
        /// <returns>No. of posts</returns>
        public static int GetPostsCount(DateTime date)
        {
            List<Post> posts = GetPosts(date);
            if (posts != null)
                return posts.Count;
            return 0;
        }

        /// <summary>
        /// Returns the number of posts chronologically.
        /// </summary>
        /// <returns>No. of posts.</returns>
        public static int GetPostsCount()
        {
            // A stored count of 0 is still a non-null boxed value, so it is cached like any other
            // count.
            object cached = DataCache.GetCache("postsCount");
            if (cached == null)
            {
                int count = 0;
                using (IDataReader dr = viBlogDataProvider.Provider.GetPostsCount())
                {
                    if (dr.Read())
                    {
                        if (!dr.IsDBNull(0))
                        {
                            count = dr.GetInt32(0);
                        }
                    }
                }
                DataCache.SetCache("postsCount", count, new TimeSpan(0, POST_BY_URL_EXPIRY, 0));
                cached = count;
            }

            return (int)cached;
        }

        /// <summary>
        /// Returns the number of posts for the parent category.
        /// </summary>
        /// <param name="category">Parent category</param>
        /// <returns>No. of posts</returns>
        public static int GetPostsCount(Category category)
        {
            string key = string.Format("postsCountByCategory_{0}", category.CategoryId);
            object cached = DataCache.GetCache(key);
            if (cached == null)
            {
                int count = 0;
                using (IDataReader dr = viBlogDataProvider.Provider.GetPostsCountByCategory(category.CategoryId))
                {
                    if (dr.Read())
                    {
                        if (!dr.IsDBNull(0))
                        {
                            count = dr.GetInt32(0);
                        }
                    }
                }
                DataCache.SetCache(key, count, new TimeSpan(0, POST_BY_URL_EXPIRY, 0));
                cached = count;
            }

            return (int)cached;
        }

        /// <summary>
        /// Returns the number of posts for the parent Tag.
        /// </summary>
        /// <param name="Tag">Parent Tag</param>
        /// <returns>No. of posts</returns>
        public static int GetPostsCount(Tag tag)
        {
            string key = string.Format("postsCountByTag_{0}", tag.TagId);
            object cached = DataCache.GetCache(key);
            if (cached == null)
            {
                int count = 0;
                using (IDataReader dr = viBlogDataProvider.Provider.GetPostsCountByTag(tag.TagId))
                {
                    if (dr.Read())
                    {
                        if (!dr.IsDBNull(0))
                        {
                            count = dr.GetInt32(0);
                        }
                    }
                }
                DataCache.SetCache(key, count, new TimeSpan(0, POST_BY_URL_EXPIRY, 0));
                cached = count;
            }

            return (int)cached;
        }

        /// <summary>
        /// Returns the number of posts in list of post id's.
        /// </summary>
        /// <returns>No. of posts.</returns>
        public static int GetPostsCount(string PostsList)
        {
            if (string.IsNullOrEmpty(PostsList)) return 0;

            // This uses the same per-ID lookups as GetPosts(string, int), but counts every valid
            // post with no limit.
            string key = string.Format("postCountByList_{0}", PostsList);
            object cached = DataCache.GetCache(key);
            if (cached == null)
            {
                List<Post> posts = new List<Post>();
                // split the list
                string[] Ids = PostsList.Split(',');
                foreach (string Id in Ids)
                {
                    if (string.IsNullOrEmpty(Id))
                        continue;

                    Post post = GetPost(Convert.ToInt32(Id));
                    if (post != null)
                    {
                        posts.Add(post);
                    }
                }

                DataCache.SetCache(key, posts.Count, new TimeSpan(0, POST_BY_URL_EXPIRY, 0));
                cached = posts.Count;
            }

            return (int)cached;
        }
    }
}

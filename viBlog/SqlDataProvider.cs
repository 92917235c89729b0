/*
 * Maps each blog data operation onto one stored procedure call through the SqlHelper class from
 * the Data Access Application Block. Every method passes the shared connection string, a procedure
 * name and its arguments. SqlHelper matches those arguments to the procedure's parameters by
 * position. Reads return an open IDataReader for the caller to consume. Writes use ExecuteNonQuery
 * and discard the affected-row count. A SqlDataProvider instance must be constructed before any
 * call, because the constructor is what loads the connection string.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using telvatec.SmartEngine.Providers;
using viBlog.Providers;
using Microsoft.ApplicationBlocks.Data;

namespace viBlog
{
    public class SqlDataProvider : viBlogDataProvider
    {
        /// <summary>
        /// Static, so every instance shares one value, and each new instance overwrites it with a
        /// fresh lookup. It stays null until the first constructor runs.
        /// </summary>
        private static string _sqlConnectionString = null;

        /// <summary>
        /// Reads the "DataProvider" connection string from ProviderController and stores it in the
        /// shared static field, so the most recent construction decides which database all
        /// instances use.
        /// </summary>
        public SqlDataProvider()
        {
            _sqlConnectionString = ProviderController.GetConnectionString("DataProvider");
        }

        /// <summary>
        /// Every method below reads the connection through this property, so changing the source
        /// here redirects all procedure calls.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _sqlConnectionString;
            }
        }

        /// <summary>
        /// ExecuteReader opens its own connection and hands back a live reader tied to it. The
        /// caller must close or dispose the reader, or the connection stays open.
        /// </summary>
        public override IDataReader GetPost(int PostId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPost", PostId);
        }

        /// <summary>
        /// This parameterless overload calls a different procedure from GetPosts(int count) below,
        /// so the two overloads are not interchangeable.
        /// </summary>
        public override IDataReader GetPosts()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPosts");
        }

        public override IDataReader GetPostDescription(int PostId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPostDescription", PostId);
        }

        /// <summary>
        /// Uses ExecuteReader rather than ExecuteNonQuery, so whatever the procedure selects after
        /// inserting comes back to the caller. The argument order must follow the procedure's
        /// declared parameter order, because values are bound by position: Title first, then
        /// Author, Date, Summary, Url, Description.
        /// </summary>
        public override IDataReader AddPost(string Title, string Author, DateTime Date, string Summary, string Url, string Description)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogAddPost", Title, Author, Date, Summary, Url, Description);
        }

        /// <summary>
        /// PostId leads the argument list here, unlike AddPost, so the procedure's first parameter
        /// must be the post key. Swapping any two same-typed strings would silently store them in
        /// the wrong columns.
        /// </summary>
        public override void UpdatePost(int PostId, string Title, string Author, DateTime Date, string Summary, string Url, string Description)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogUpdatePost", PostId, Title, Author, Date, Summary, Url, Description);
        }

        public override void DeletePost(int PostId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogDeletePost", PostId);
        }

        /// <summary>
        /// The count is forwarded unchanged, so any limit, or handling of zero or negative values,
        /// is decided by the procedure.
        /// </summary>
        public override IDataReader GetPosts(int count)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPostsByCount", count);
        }

        /// <summary>
        /// CategoryId is bound first and count second, matching the order that
        /// viBlogGetPostsByCategory declares.
        /// </summary>
        public override IDataReader GetPostsByCategory(int CategoryId, int count)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPostsByCategory", CategoryId, count);
        }

        public override IDataReader GetPostsByTag(int TagId, int Count)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPostsByTag", TagId, Count);
        }

        public override IDataReader GetArchives()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogArchives");
        }

        public override IDataReader GetPostsByDate(int Year, int Month)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPostsByDate", Year, Month);
        }

        /// <summary>
        /// Returns the count as a reader row rather than a scalar, so callers must Read() once and
        /// pull the column themselves.
        /// </summary>
        public override IDataReader GetPostsCount()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPostsCount");
        }

        public override IDataReader GetPostsCountByCategory(int CategoryId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPostsCountByCategory", CategoryId);
        }

        public override IDataReader GetPostsCountByTag(int TagId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetPostsCountByTag", TagId);
        }

        /// <summary>
        /// Overloaded on PostId: this version lists only the categories linked to one post, while
        /// the parameterless one lists all categories.
        /// </summary>
        public override IDataReader GetCategories(int PostId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetCategoriesByPost", PostId);
        }

        public override IDataReader GetCategories()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetCategories");
        }

        public override IDataReader GetCategoryPostsCount()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetCategoryPostsCount");
        }

        /// <summary>
        /// Links an existing category to a post. RemoveCategory undoes the link with the same
        /// (CategoryId, PostId) order. Adding a duplicate link is left to the procedure's rules.
        /// </summary>
        public override void InsertCategory(int CategoryId, int PostId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogInsertCategory", CategoryId, PostId);
        }

        public override void RemoveCategory(int CategoryId, int PostId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogRemoveCategory", CategoryId, PostId);
        }

        public override void AddCategory(string Category)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogAddCategory", Category);
        }

        public override void UpdateCategory(int CategoryId, string Category)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogUpdateCategory", CategoryId, Category);
        }

        public override void DeleteCategory(int CategoryId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogDeleteCategory", CategoryId);
        }

        public override IDataReader GetTags()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetTags");
        }

        public override IDataReader GetTags(int PostId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetTagsByPostId", PostId);
        }

        public override IDataReader GetTagCount()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetTagCount");
        }

        /// <summary>
        /// Mirrors InsertCategory for tags, with the tag id bound before the post id.
        /// </summary>
        public override void InsertTag(int TagId, int PostId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogInsertTag", TagId, PostId);
        }

        public override void RemoveTag(int TagId, int PostId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogRemoveTag", TagId, PostId);
        }

        public override void AddTag(string Name)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogAddTag", Name);
        }

        public override void DeleteTag(int TagId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogDeleteTag", TagId);
        }

        public override IDataReader GetFilters()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetFilters");
        }

        /// <summary>
        /// FilterType, ModuleId, Data and ItemsCount are passed through unchanged. UpdateFilter
        /// prepends FilterId in the same positional scheme.
        /// </summary>
        public override void AddFilter(int FilterType, int ModuleId, string Data, int ItemsCount)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogAddFilter", FilterType, ModuleId, Data, ItemsCount);
        }

        public override void UpdateFilter(int FilterId, int FilterType, int ModuleId, string Data, int ItemsCount)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogUpdateFilter", FilterId, FilterType, ModuleId, Data, ItemsCount);
        }

        public override void DeleteFilter(int FilterId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogDeleteFilter", FilterId);
        }

        public override IDataReader GetBlogSettings()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetBlogSettings");
        }

        /// <summary>
        /// Settings are keyed by string. Whether adding an existing key fails or replaces it
        /// depends on viBlogAddBlogSetting, not on this code.
        /// </summary>
        public override void AddBlogSetting(string key, string value)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogAddBlogSetting", key, value);
        }

        public override void UpdateBlogSetting(string key, string value)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogUpdateBlogSetting", key, value);
        }

        public override void DeleteBlogSetting(string key)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogDeleteBlogSetting", key);
        }

        public override IDataReader GetComments(int PostId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetComments", PostId);
        }

        public override IDataReader GetRecentComments(int Count)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetRecentComments", Count);
        }

        public override IDataReader GetUnapprovedComments()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetUnapprovedComments");
        }

        public override IDataReader GetApprovedComments()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetApprovedComments");
        }

        public override IDataReader GetCommentsCount()
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogGetCommentsCount");
        }

        public override void ApproveComment(int CommentId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogApproveComment", CommentId);
        }

        /// <summary>
        /// The IsApproved flag is stored with the comment, and ApproveComment can set it later.
        /// Like AddPost, this returns a reader so the caller can read any row the procedure selects
        /// after the insert.
        /// </summary>
        public override IDataReader AddComment(int PostId, string Author, string Email, string Website, DateTime Date, string Content, bool IsApproved)
        {
            return SqlHelper.ExecuteReader(ConnectionString, "viBlogAddComment", PostId, Author, Email, Website, Date, Content, IsApproved);
        }

        public override void DeleteComment(int CommentId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogDeleteComment", CommentId);
        }

        /// <summary>
        /// Removes comments by post id rather than comment id. It is the bulk counterpart of
        /// DeleteComment.
        /// </summary>
        public override void DeleteComments(int PostId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, "viBlogDeleteComments", PostId);
        }

    }
}

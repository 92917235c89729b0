/*
 * Implements the news module's data access by turning every overridden provider operation into one
 * call to a SQL Server stored procedure, made through the Data Access Application Block's
 * SqlHelper. The constructor resolves a connection string once per instance into a static field,
 * and every method reads it through the ConnectionString property before calling SqlHelper.
 * Methods that return rows pass back the open IDataReader, so the caller owns it and must close
 * it. Methods that only change data use ExecuteNonQuery and discard the affected-row count. No
 * method validates its arguments; the stored procedures alone decide how bad ids, nulls or
 * duplicates are handled.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using viNews.Providers;
using telvatec.SmartEngine.Providers;

namespace viNews
{
    /// <summary>
    /// Concrete SQL Server backend for the abstract viNewsDataProvider contract; callers work
    /// through the base type, so every public operation here is an override and no method can be
    /// added for callers without also declaring it on the base.
    /// </summary>
    public class SqlDataProvider : viNewsDataProvider
    {
        /// <summary>
        /// Each construction reads the "DataProvider" entry again and overwrites the static field,
        /// so the most recently created instance decides the connection string for all instances.
        /// </summary>
        public SqlDataProvider()
        {
            _sqlConnectionString = ProviderController.GetConnectionString("DataProvider");
        }

        /// <summary>
        /// Read-only, with no setter; the only way to change the target database is the
        /// constructor's lookup.
        /// </summary>
        public string ConnectionString
        {
            get { return _sqlConnectionString; }
        }

        /// <summary>
        /// With no parameter values, SqlHelper runs the name as a stored procedure without deriving
        /// any parameters.
        /// </summary>
        public override IDataReader GetCategories()
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetCategories");
        }

        /// <summary>
        /// SqlHelper matches parameter values to the procedure's parameters by position, not by
        /// name, so these arguments must stay in the same order as the procedure declares them;
        /// swapping PageId and ContentPageId here would silently store each in the other's column.
        /// </summary>
        public override void AddCategory(string Name, int ParentId, int PageId, int ContentPageId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsAddCategory",
                                      Name, ParentId, PageId, ContentPageId);
        }

        /// <summary>
        /// CategoryId comes first, ahead of the same four values AddCategory sends, which matches
        /// the procedure's parameter order.
        /// </summary>
        public override void UpdateCategory(int CategoryId, string Name, int ParentId, int PageId, int ContentPageId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsUpdateCategory",
                                      CategoryId, Name, ParentId, PageId, ContentPageId);
        }

        public override void DeleteCategory(int CategoryId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsDeleteCategory",
                                      CategoryId);
        }

        /// <summary>
        /// Unlike the other insert methods, this returns a reader over whatever the procedure
        /// selects after inserting, so the caller gets rows back from the same call and must close
        /// the reader.
        /// </summary>
        public override IDataReader AddNews(string title, DateTime Date, int category, string imageurl, string author, string summary, bool draft, string url, string description)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsAddNews",
                                           title, Date, category, imageurl, author, summary, draft, url, description);
        }

        public override void DeleteNews(int NewsId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsDeleteNews",
                                      NewsId);
        }

        /// <summary>
        /// Same argument order as AddNews with NewsId added at the front; the draft flag is passed
        /// as a bool and mapped to the procedure's parameter by position.
        /// </summary>
        public override void UpdateNews(int NewsId, string title, DateTime date, int category, string imageurl, string author, string summary, bool draft, string url, string description)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsUpdateNews",
                                      NewsId, title, date, category, imageurl, author, summary, draft, url, description);
        }

        /// <summary>
        /// The single-argument overload fetches one item by id; the three-argument overload below
        /// fetches a list, and the compiler chooses between them by argument count.
        /// </summary>
        public override IDataReader GetNews(int NewsId)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetNews",
                                           NewsId);
        }

        /// <summary>
        /// start, count and PublishOnly go to viNewsGetNewsList unchanged; any paging arithmetic,
        /// and what a zero or negative count means, is left to the procedure.
        /// </summary>
        public override IDataReader GetNews(int start, int count, bool PublishOnly)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetNewsList",
                                           start, count, PublishOnly);
        }

        /// <summary>
        /// The total comes back as a result set, not as a scalar, so the caller must read the value
        /// from the reader and then close it to release the connection.
        /// </summary>
        public override IDataReader GetNewsCount()
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetNewsCount");
        }

        public override IDataReader GetNewsDescription(int NewsId)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetNewsDescription",
                                           NewsId);
        }

        /// <summary>
        /// Count is passed straight through as the limit on rows returned for the category; no
        /// default or cap is applied here.
        /// </summary>
        public override IDataReader GetNewsByCategory(int Category, int Count)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetNewsByCategory",
                                           Category, Count);
        }

        public override IDataReader GetNewsByTag(int Tag, int Count)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetNewsByTag",
                                           Tag, Count);
        }

        /// <summary>
        /// Like GetNewsCount, this returns the per-category count as a reader rather than as a
        /// number.
        /// </summary>
        public override IDataReader GetNewsCountByCategory(int CategoryId)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetNewsCountByCategory",
                                           CategoryId);
        }

        public override IDataReader GetNewsCountByTag(int TagId)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetNewsCountByTag",
                                           TagId);
        }

        public override IDataReader GetTags()
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetTags");
        }

        /// <summary>
        /// Overload of GetTags: with a news id it calls a different procedure that returns only the
        /// tags attached to that item.
        /// </summary>
        public override IDataReader GetTags(int NewsId)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetTagsByNewsId",
                                           NewsId);
        }

        /// <summary>
        /// Links an existing tag to a news item; TagId comes before NewsId here and in RemoveTag,
        /// and the positional binding depends on that order.
        /// </summary>
        public override void InsertTag(int TagId, int NewsId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsInsertTag",
                                      TagId, NewsId);
        }

        public override void RemoveTag(int TagId, int NewsId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsRemoveTag",
                                      TagId, NewsId);
        }

        /// <summary>
        /// Creates a tag by name only; whether a duplicate name is refused or stored twice is
        /// decided by the procedure.
        /// </summary>
        public override void AddTag(string Name)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsAddTag",
                                      Name);
        }

        public override void DeleteTag(int TagId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsDeleteTag",
                                      TagId);
        }

        public override IDataReader GetFilters()
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetFilters");
        }

        /// <summary>
        /// Data is an opaque string passed through as it is; its meaning depends on FilterType and
        /// is never interpreted in this class.
        /// </summary>
        public override void AddFilter(int FilterType, int ModuleId, string Data, int ItemsCount)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsAddFilter",
                                      FilterType, ModuleId, Data, ItemsCount);
        }

        public override void UpdateFilter(int FilterId, int FilterType, int ModuleId, string Data, int ItemsCount)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsUpdateFilter",
                                      FilterId, FilterType, ModuleId, Data, ItemsCount);
        }

        public override void DeleteFilter(int FilterId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsDeleteFilter",
                                      FilterId);
        }
        /// <summary>
        /// Base settings are string key and value pairs; whether an existing key is accepted or
        /// refused on add is up to the procedure.
        /// </summary>
        public override void AddBaseSetting(string key, string value)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsAddBaseSetting",
                                      key, value);
        }

        public override void DeleteBaseSetting(string key)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsDeleteBaseSetting",
                                      key);
        }

        public override void UpdateBaseSetting(string key, string value)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsUpdateBaseSetting",
                                      key, value);
        }

        public override IDataReader GetBaseSettings()
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetBaseSettings");
        }

        /// <summary>
        /// Returns the comments for one news item; any approval filtering happens in the procedure,
        /// since no flag is passed.
        /// </summary>
        public override IDataReader GetComments(int NewsId)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetComments",
                                           NewsId);
        }

        public override IDataReader GetRecentComments(int Count)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetRecentComments",
                                           Count);
        }

        /// <summary>
        /// Takes no parameters, like GetApprovedComments below, so the approval state it selects by
        /// is fixed in the procedure.
        /// </summary>
        public override IDataReader GetUnapprovedComments()
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetUnapprovedComments");
        }
        public override IDataReader GetApprovedComments()
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetApprovedComments");
        }

        public override IDataReader GetCommentsCount()
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsGetCommentsCount");
        }

        public override void ApproveComment(int CommentId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsApproveComment",
                                      CommentId);
        }

        /// <summary>
        /// IsApproved is chosen by the caller, so a comment can be stored already approved; the
        /// returned reader carries whatever the procedure selects after the insert.
        /// </summary>
        public override IDataReader AddComment(int NewsId, string Author, string Email, string Website, DateTime Date, string Content, bool IsApproved)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                                           "viNewsAddComment",
                                           NewsId, Author, Email, Website, Date, Content, IsApproved);
        }

        public override void DeleteComment(int CommentId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsDeleteComment",
                                      CommentId);
        }

        /// <summary>
        /// Deletes by news item id rather than by comment id, so it removes every comment the
        /// procedure matches to PostId, unlike DeleteComment above.
        /// </summary>
        public override void DeleteComments(int PostId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
                                      "viNewsDeleteComments",
                                      PostId);
        }

        /// <summary>
        /// Static, so one value is shared by every SqlDataProvider instance; it stays null until
        /// the first constructor runs.
        /// </summary>
        private static string _sqlConnectionString = null;
    }
}

/*
 * Implements the forum data provider by mapping each operation on forums, categories, threads,
 * replies, settings and users onto one SQL Server stored procedure. Each procedure is called
 * through SqlHelper with the connection string read in the constructor. Write operations run as
 * non-queries and return nothing, while read operations and the thread and reply inserts hand back
 * an open IDataReader. Apart from the shared connection string no method keeps state, so once an
 * instance exists its methods may be called in any order.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using telvatec.SmartEngine.Providers;
using viForum.Providers;

namespace viForum
{
	/// <summary>
	/// Data provider that uses a Microsoft SQL database.
	/// </summary>
	public class SqlDataProvider : viForumDataProvider
	{
		/// <summary>
		/// Static, so every instance shares one value; each construction overwrites it for all
		/// instances, and it stays null until the first instance is built.
		/// </summary>
		private static string _sqlConnectionString = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public SqlDataProvider()
		{
			// Fetched under the provider key DataProvider on every construction rather than on
			// first use, so each new instance takes whatever ProviderController returns at that
			// moment.
			_sqlConnectionString = ProviderController.GetConnectionString("DataProvider");
		}

		/// <summary>
		/// Gets the connection string of the data provider
		/// </summary>
		public string ConnectionString
		{
			get { return _sqlConnectionString; }
		}
		
		public override void AddForum(int CategoryId, string Title, string Description)
		{
			// SqlHelper discovers the procedure's parameters and assigns these values by position,
			// so the array order must match the order the procedure declares, and a count mismatch
			// makes the call throw. The same holds for every call below.
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumAddForum", 
				new object[] {CategoryId, Title, Description});
		}

		public override void UpdateForum(int ForumId, int CategoryId, string Title, 
			string Description)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumUpdateForum", 
				new object[] {ForumId, CategoryId, Title, Description});
		}

		public override void DeleteForum(int ForumId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumDeleteForum", 
				new object[] {ForumId});
		}

		public override IDataReader GetForums()
		{
			// With no values passed, the procedure runs without any parameter assignment. The
			// caller owns the returned reader and must close it, which also releases the
			// connection SqlHelper opened for it.
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetForums");
		}

		public override IDataReader GetPostCount(int ForumId)
		{
			// The count comes back as a result set rather than a scalar, so callers read it from
			// the reader's row.
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetPostCount", 
				new object[] {ForumId});
		}

		public override IDataReader AddThread(int ForumId, string UserName, string Title, 
			DateTime Date, string Content)
		{
			// Unlike AddForum, this insert returns a reader that gives the caller whatever rows
			// the procedure selects, and it must be closed like any other reader here.
			return SqlHelper.ExecuteReader(ConnectionString, "viForumAddThread", 
				new object[] {ForumId, UserName, Title, Date, Content});
		}

		public override void UpdateThread(int ThreadId, int ForumId, string UserName, 
			string Title, DateTime Date, string Content)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumUpdateThread", 
				new object[] {ThreadId, ForumId, UserName, Title, Date, Content});
		}

		public override void DeleteThread(int ThreadId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumDeleteThread", 
				new object[] {ThreadId});
		}
		
		public override IDataReader GetThreads(int ForumId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetThreads", 
				new object[] {ForumId});
		}

		public override IDataReader GetThread(int ThreadId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetThread", 
				new object[] {ThreadId});
		}

		public override IDataReader GetThreadCount(int ForumId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetThreadCount", 
				new object[] {ForumId});
		}

		public override IDataReader GetLatestThread(int ForumId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetLatestThread", 
				new object[] {ForumId});
		}

		public override IDataReader GetLatestThreads(int Count)
		{
			// Count is forwarded unchanged, so any limit it imposes is applied inside the
			// procedure.
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetLatestThreads", 
				new object[] {Count});
		}
		
		public override IDataReader AddReply(int ThreadId, string UserName, DateTime Date, 
			string Content)
		{
			// Returns a reader for the same reason as AddThread.
			return SqlHelper.ExecuteReader(ConnectionString, "viForumAddReply", 
				new object[] {ThreadId, UserName, Date, Content});
		}

		public override void UpdateReply(int ReplyId, int ThreadId, string UserName, 
			DateTime Date, string Content)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumUpdateReply", 
				new object[] {ReplyId, ThreadId, UserName, Date, Content});
		}

		public override void DeleteReply(int ReplyId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumDeleteReply", 
				new object[] {ReplyId});
		}

		public override IDataReader GetReplies(int ThreadId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetReplies", 
				new object[] {ThreadId});
		}

		public override IDataReader GetReply(int ReplyId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetReply", 
				new object[] {ReplyId});
		}

		public override IDataReader GetRepliesCount(int ThreadId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetRepliesCount", 
				new object[] {ThreadId});
		}

		public override IDataReader GetLatestReply(int ThreadId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetLatestReply", 
				new object[] {ThreadId});
		}

		public override IDataReader GetForumSettings()
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetForumSettings");
		}

		public override void AddForumSetting(string key, string value)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumAddForumSetting",
				new object[] {key, value});
		}

		public override void UpdateForumSetting(string key, string value)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumUpdateForumSetting",
				new object[] {key, value});
		}

		public override void DeleteForumSetting(string key)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumDeleteForumSetting",
				new object[] {key});
		}

		public override void AddCategory(string Title)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumAddCategory", 
				new object[] {Title});
		}

		public override void UpdateCategory(int CategoryId, string Title)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumUpdateCategory", 
				new object[] {CategoryId, Title});
		}

		public override void DeleteCategory(int CategoryId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumDeleteCategory", 
				new object[] {CategoryId});
		}

		public override IDataReader GetCategories()
		{
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetCategories");
		}

		public override void AddUser(string UserName, int PostsCount)
		{
			// PostsCount is passed as given and the provider does no arithmetic on it, so any
			// increment must be computed by the caller before it calls UpdateUser.
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumAddUser", 
				new object[] {UserName, PostsCount});
		}

		public override void DeleteUser(string UserName)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumDeleteUser", 
				new object[] {UserName});
		}

		public override void UpdateUser(string UserName, int PostsCount)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, "viForumUpdateUser", 
				new object[] {UserName, PostsCount});
		}

		public override IDataReader GetUser(string UserName)
		{
			// Users are looked up by name alone, the same key that DeleteUser and UpdateUser use.
			return SqlHelper.ExecuteReader(ConnectionString, "viForumGetUser", 
				new object[] {UserName});
		}

	}
}

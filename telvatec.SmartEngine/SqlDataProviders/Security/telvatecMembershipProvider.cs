/*
 * Implements the ASP.NET membership contract over SQL Server stored procedures and stores each
 * password as the Base64 text of its SHA-256 digest. Initialize must run first, because it
 * resolves the configured connection string into a static field that every data call uses. Reads
 * go through SqlHelper readers that the private Fill helpers consume and dispose, turning rows
 * with Name and Email columns into MembershipUser objects. In those objects the user name also
 * serves as the provider key. Creating and deleting a user also raise events on
 * MembershipController after the database call.
 */
using System;
using System.Web;
using System.Data;
using System.Web.Security;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using System.Web.Configuration;

using telvatec.SmartEngine.Security;

namespace telvatec.SmartEngine.SqlDataProviders.Security
{
  public class telvatecMembershipProvider : MembershipProvider
  {

    private const string _ApplicationName = "telvatec";

    private static string _sqlConnectionString = null;
    public string ConnectionString
    {
      get
      {
        return _sqlConnectionString;
      }
    }

    /// <summary>
    /// The connectionString setting holds the name of an entry in the connectionStrings section,
    /// not the connection text itself. For an unknown name the indexer returns null, and reading
    /// ConnectionString from that null throws here.
    /// </summary>
    public override void Initialize(string name, NameValueCollection config)
    {
      if (config == null)
        throw new ArgumentNullException("config");

      // The base call records the provider name, which FillMembershipUser later passes as each
      // user's provider name.
      base.Initialize(name, config);

      string connectionStringName = config["connectionString"];


      _sqlConnectionString = WebConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
    }
    

    #region Methods
    public override bool ChangePassword(string username, string oldPassword, string newPassword)
    {
      throw new NotImplementedException();
    }
    public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
    {
      throw new NotImplementedException();
    }
    public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
      throw new NotImplementedException();
    }
    public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
      throw new NotImplementedException();
    }
    public override int GetNumberOfUsersOnline()
    {
      throw new NotImplementedException();
    }
    public override string GetPassword(string username, string answer)
    {
      throw new NotImplementedException();
    }

    public override int PasswordAttemptWindow
    {
      get { throw new NotImplementedException(); }
    }

    public override string PasswordStrengthRegularExpression
    {
      get { throw new NotImplementedException(); }
    }

    public override string ResetPassword(string username, string answer)
    {
      throw new NotImplementedException();
    }

    public override bool UnlockUser(string userName)
    {
      throw new NotImplementedException();
    }
    #endregion
    #region Properties

    public override string ApplicationName
    {
      get
      {
        return _ApplicationName;
      }
      set
      {
        throw new NotImplementedException();
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Only the user name, the hashed password and the email reach the database, and the returned
    /// user is built from the arguments rather than read back. status is set to Success whenever
    /// the insert returns without throwing, and OnUserAdded fires only after that.
    /// </summary>
    public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "SecurityCreateUser", username, HashPassword(password), email);
      status = MembershipCreateStatus.Success;
      MembershipController.OnUserAdded(username, new EventArgs());
      return FillMembershipUser(username, email);

    }
    public override bool DeleteUser(string username, bool deleteAllRelatedData)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "SecurityDeleteUser", username);
      MembershipController.OnUserDeleted(username, new EventArgs());
      return true;
    }

    public override bool EnablePasswordReset
    {
      get
      {
        return false;
      }
    }

    public override bool EnablePasswordRetrieval
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// totalRecords is the count of users in the collection built from the single procedure call.
    /// </summary>
    public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
    {
      MembershipUserCollection users = FillMembershipUserCollection(SqlHelper.ExecuteReader(ConnectionString, "SecurityGetAllUsers"));
      totalRecords = users.Count;
      
      return users;
    }

    /// <summary>
    /// Returns null when the procedure yields no row, and the first row's user when it yields
    /// several.
    /// </summary>
    public override MembershipUser GetUser(string username, bool userIsOnline)
    {
      return FillMembershipUser(SqlHelper.ExecuteReader(ConnectionString, "SecurityGetUser", username));
    }

    /// <summary>
    /// ToString of the key gives back the user name, because FillMembershipUser stores the user
    /// name as the provider key.
    /// </summary>
    public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
    {
      return GetUser(providerUserKey.ToString(), userIsOnline);
    }
    /// <summary>
    /// Returns an empty string, not null, when no row matches.
    /// </summary>
    public override string GetUserNameByEmail(string email)
    {
      return FillString(SqlHelper.ExecuteReader(ConnectionString, "SecurityGetUserNameByEmail", email));
    }



    public override int MaxInvalidPasswordAttempts
    {
      get
      {
        return 5;
      }
    }

    public override int MinRequiredNonAlphanumericCharacters
    {
      get { return 0; }
    }

    public override int MinRequiredPasswordLength
    {
      get { return 4; }
    }

    public override MembershipPasswordFormat PasswordFormat
    {
      get
      {
        return MembershipPasswordFormat.Hashed;
      }
    }

    public override bool RequiresQuestionAndAnswer
    {
      get
      {
        return false;
      }
    }

    public override bool RequiresUniqueEmail
    {
      get
      {
        return false;
      }
    }

    public override void UpdateUser(MembershipUser user)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "SecurityUpdateUser", user.UserName, user.Email);
    }

    /// <summary>
    /// The stored value is compared as text with HashPassword's output, so stored values must have
    /// been produced the same way. An unknown user gives an empty stored value and fails before any
    /// hashing.
    /// </summary>
    public override bool ValidateUser(string username, string password)
    {

      string storedPass = FillString(SqlHelper.ExecuteReader(ConnectionString, "SecurityValidateUser", username));
      if (!String.IsNullOrEmpty(storedPass))
      {
        if (storedPass == HashPassword(password))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the text with SHA-256 and returns the result in Base64. The
    /// 32-byte digest always becomes a 44-character string ending in a single '='.
    /// </summary>
    public static string HashPassword(string plainMessage)
    {
      byte[] data = Encoding.UTF8.GetBytes(plainMessage);

      using (HashAlgorithm sha = new SHA256Managed())
      {
        // TransformFinalBlock over the whole buffer completes the hash so that sha.Hash can be
        // read; reading Hash before this call throws.
        sha.TransformFinalBlock(data, 0, data.Length);

        return Convert.ToBase64String(sha.Hash);
      }
    }
    #endregion

    #region Helper functions


    // Each Fill helper closes the reader it is given.
    private MembershipUser FillMembershipUser(IDataReader dr)
    {
      // Returning from inside the using still disposes the reader, so only the first row is turned
      // into a user and later rows are never read.
      using (dr)
      {
        while (dr.Read())
        {
          return ActualRead(dr);
        }
        return null;
      }

    }

    private MembershipUserCollection FillMembershipUserCollection(IDataReader dr)
    {
      MembershipUserCollection users = new MembershipUserCollection();
      
      using (dr)
      {
        while (dr.Read())
        {
          users.Add(ActualRead(dr));
        }
      }
      
      return users;
    }

    /// <summary>
    /// A DBNull in Name or Email becomes an empty string. Any non-null value must be a string, or
    /// the cast throws.
    /// </summary>
    private MembershipUser ActualRead(IDataReader dr)
    {
      string name = "";
      string email = "";
      if (dr["Name"] != DBNull.Value) name = (string)dr["Name"];
      if (dr["Email"] != DBNull.Value) email = (string)dr["Email"];

      return FillMembershipUser(name, email);
    }

    private MembershipUser FillMembershipUser(string userName, string email)
    {
      // Arguments follow the MembershipUser constructor: provider name, user name, provider key
      // (the user name again), email, and empty question and comment. Then come approved true,
      // locked out false, the current time for the creation, login, activity and password-change
      // dates, and 1 January 1980 as the last lockout.
      MembershipUser membershipUser = new MembershipUser(this.Name, userName, userName, email, String.Empty, String.Empty, true, false, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, new DateTime(1980, 1, 1));
      return membershipUser;
    }

    /// <summary>
    /// Overwrites result on each row, so with several rows the last non-null first column wins. No
    /// rows, or only nulls, give an empty string.
    /// </summary>
    private string FillString(IDataReader dr)
    {
      string result = "";
      using (dr)
      {
        while (dr.Read())
        {
          if (dr[0] != DBNull.Value) result = (string)dr[0];
        }
      }
      return result;
    }

    #endregion

  }
}

/*
 * Implements the ASP.NET role contract by calling SQL Server stored procedures through SqlHelper.
 * Initialize resolves the configured connection string name into a static field that every call
 * uses, so it must run before any role operation. Bulk membership changes expand into one
 * procedure call per user and role pair. Role lists are read from the RoleName column of a reader
 * by FillRoles.
 */
using System;
using System.Web;
using System.Data;
using System.Web.Security;
using System.Collections.Specialized;
using System.Security.Cryptography;
using Microsoft.ApplicationBlocks.Data;
using System.Web.Configuration;
using System.Collections.Generic;

using telvatec.SmartEngine.Security;

namespace telvatec.SmartEngine.SqlDataProviders.Security
{
  public class telvatecRoleProvider : RoleProvider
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
    /// As in the membership provider, the connectionString setting names an entry of the
    /// connectionStrings section. This class keeps its own static copy of the resolved text.
    /// </summary>
    public override void Initialize(string name, NameValueCollection config)
    {
      if (config == null)
        throw new ArgumentNullException("config");

      base.Initialize(name, config);

      string connectionStringName = config["connectionString"];


      _sqlConnectionString = WebConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
    }



    #region Methods


    /// <summary>
    /// Pairs are sent one call at a time, so 3 users and 2 roles make 6 calls. If one call throws,
    /// the pairs before it have already been sent.
    /// </summary>
    public override void AddUsersToRoles(string[] usernames, string[] roleNames)
    {
      foreach (string username in usernames)
      {
        foreach (string rolename in roleNames)
        {
          SqlHelper.ExecuteNonQuery(ConnectionString, "SecurityAddUserToRole", username, rolename);
        }
      }
    }

    public override void CreateRole(string RoleName)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "SecurityCreateRole", RoleName);
    }

    public override bool DeleteRole(string RoleName, bool throwOnPopulatedRole)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "SecurityDeleteRole", RoleName);
      return true;
    }

    public override string[] FindUsersInRole(string roleName, string usernameToMatch)
    {
      throw new NotImplementedException();
    }

    public override string[] GetUsersInRole(string roleName)
    {
      throw new NotImplementedException();
    }

    public override bool IsUserInRole(string username, string roleName)
    {
      throw new NotImplementedException();
    }

    public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
    {
      foreach (string username in usernames)
      {
        foreach (string rolename in roleNames)
        {
          SqlHelper.ExecuteNonQuery(ConnectionString, "SecurityRemoveUserFromRole", username, rolename);
        }
      }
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

    public override string[] GetAllRoles()
    {
      // ToArray copies the list, so an empty result yields an empty array rather than null.
      return FillRoles(SqlHelper.ExecuteReader(ConnectionString, "SecurityGetAllRoles")).ToArray();
    }

    public override string[] GetRolesForUser(string username)
    {
      return FillRoles(SqlHelper.ExecuteReader(ConnectionString, "SecurityGetRolesForUser", username)).ToArray();
    }

    public override bool RoleExists(string roleName)
    {
      throw new NotImplementedException();
    }

    #region Helper functions

    /// <summary>
    /// Rows whose RoleName is DBNull are skipped. The using disposes the reader once all rows are
    /// read, or earlier if a cast throws.
    /// </summary>
    static private List<string> FillRoles(IDataReader dr)
    {
      List<string> roles = new List<string>();
      using (dr)
      {
        while (dr.Read())
        {
          if (dr["RoleName"] != DBNull.Value) roles.Add((string)dr["RoleName"]);
        }
      }
      return roles;
    }

    #endregion

  }
}

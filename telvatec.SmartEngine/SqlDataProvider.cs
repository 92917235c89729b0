/*
 * Maps each data operation of the engine onto one SQL Server stored procedure through the Data
 * Application Block's SqlHelper, and runs GO-separated SQL scripts over a direct connection. The
 * constructor fills a static connection string that every method reads through ConnectionString.
 * Because the field is static, all instances share whichever value the most recent construction
 * stored. Query methods return an open IDataReader that the caller must read and close. The other
 * methods run their procedure and return nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

using telvatec.SmartEngine.Providers;

using Microsoft.ApplicationBlocks.Data;

namespace telvatec.SmartEngine
{
  public class SqlDataProvider : SmartEngineDataProvider
  {
    private static string _sqlConnectionString = null;
    
    #region Constructors
    public SqlDataProvider()
    {
      // ProviderController supplies the text for the DataProvider entry, and until some instance
      // has been constructed, ConnectionString returns null.
      _sqlConnectionString = ProviderController.GetConnectionString("DataProvider");
    }
    #endregion

    #region Properties

    public string ConnectionString
    {
      get
      {
        return _sqlConnectionString;
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// SqlHelper matches these values to the procedure's parameters by position, so the argument
    /// order here must follow the order the procedure declares. The same holds for every call in
    /// this class.
    /// </summary>
    public override IDataReader AddModule(int ModuleInstalledId, string Title, string CssClass, int Width, int Height, int PageId, string Pane, int PaneOrder, int CacheTime)
    {
      return SqlHelper.ExecuteReader(ConnectionString, "ModulesAddModule", ModuleInstalledId, Title, CssClass, Width, Height, PageId, Pane, PaneOrder, CacheTime);
    }

    public override void DeleteModule(int ModuleId)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "ModulesDeleteModule", ModuleId);
    }

    public override void UpdateModule(int ModuleId, int ModuleInstalledId, string Title, string CssClass, int Width, int Height, int PageId, string Pane, int PaneOrder, int CacheTime)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "ModulesUpdateModule", ModuleId, ModuleInstalledId, Title, CssClass, Width, Height, PageId, Pane, PaneOrder, CacheTime);
    }

    public override IDataReader GetModule(Int32 ModuleId)
    {
      return SqlHelper.ExecuteReader(ConnectionString, "ModulesGetModule", ModuleId);
    }

    public override IDataReader GetModules(int PageId)
    {
      return SqlHelper.ExecuteReader(ConnectionString, "ModulesGetModules", PageId);
    }

    public override IDataReader GetModulePrivateSettings(int ModuleId)
    {
      return SqlHelper.ExecuteReader(ConnectionString, "ModulesGetModulePrivateSettings", ModuleId);
    }

    /// <summary>
    /// Adding and updating a setting go to separate procedures, so the caller decides which one
    /// applies for a given module and key.
    /// </summary>
    public override void AddModulePrivateSetting(int ModuleId, string Key, string Value)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "ModulesAddModulePrivateSetting", ModuleId, Key, Value);
    }

    public override void UpdateModulePrivateSetting(int ModuleId, string Key, string Value)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "ModulesUpdateModulePrivateSetting", ModuleId, Key, Value);
    }

    public override void DeleteModulePrivateSettings(int ModuleId)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "ModulesDeleteModulePrivateSettings", ModuleId);
    }

    public override void DeleteModulePrivateSetting(int ModuleId, string Key)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "ModulesDeleteModulePrivateSetting", ModuleId, Key);
    }

    public override IDataReader AddPage(string Name, string Title)
    {
      return SqlHelper.ExecuteReader(ConnectionString, "PagesAddPage", Name, Title);
    }

    public override void DeletePage(int PageId)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "PagesDeletePage", PageId);
    }

    public override void UpdatePage(int PageId, string Name, string Title)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "PagesUpdatePage", PageId, Name, Title);
    }

    public override IDataReader GetPages()
    {
      return SqlHelper.ExecuteReader(ConnectionString, "PagesGetPages");
    }

    public override IDataReader GetInstalledModules()
    {
      return SqlHelper.ExecuteReader(ConnectionString, "RepositoryGetInstalledModules");
    }

    public override IDataReader GetSiteSettings()
    {
      return SqlHelper.ExecuteReader(ConnectionString, "SiteGetSiteSettings");
    }

    public override void AddSiteSetting(string key, string value)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "SiteAddSiteSetting", key, value);
    }

    public override void UpdateSiteSetting(string key, string value)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "SiteUpdateSiteSetting", key, value);
    }

    public override void DeleteSiteSetting(string key)
    {
      SqlHelper.ExecuteNonQuery(ConnectionString, "SiteDeleteSiteSetting", key);
    }

    /// <summary>
    /// Returns true only when every non-empty batch ran without an exception, and a failing batch
    /// does not stop the later ones. With Multiline, ^ and $ match at each line, so only a line
    /// holding nothing but GO (in any case, with optional spaces) separates batches. For example,
    /// "CREATE TABLE T (x int)\nGO\nINSERT T VALUES (1)\ngo" splits into the two statements plus an
    /// empty tail. A word such as GOTO inside a line does not split.
    /// </summary>
    public override bool ExecuteScript(string script)
    {
      //execute the SQL script, batch by batch between lines that hold only GO
      string[] arrSQL = Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
      bool succeeded = true;
      // A single connection serves the whole script, so session settings made by one batch remain
      // in force for the batches after it.
      SqlConnection connection = new SqlConnection(ConnectionString);
      connection.Open();
      foreach (string strSQL in arrSQL)
      {
        // Skips pieces that are empty or whitespace only, such as the tail after a final GO line
        // or the text before a leading one.
        if (strSQL.Trim().Length == 0)
          continue;
        try
        {
          SqlCommand command = new SqlCommand(strSQL, connection);
          // A timeout of zero means the command waits without limit, so a long batch runs until it
          // finishes.
          command.CommandTimeout = 0;
          command.ExecuteNonQuery();
        }
        catch
        {
          //some error occurred: we continue with the next batch, and report false at the end
          succeeded = false;
        }
      }
      connection.Close();

      return succeeded;
    }
    #endregion
  }
}

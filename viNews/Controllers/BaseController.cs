#region "references"
using System;
using System.Collections;
using System.Data;
using viNews.Providers;
using telvatec.SmartEngine.Cache;
#endregion // references

namespace viNews.Controllers
{
    /// <summary>
    /// Base Controller
    /// <para>Holds the news page ids, read from the base settings table and kept in one cache
    /// entry</para>
    /// </summary>
    public class BaseController
    {
        public const string KEY_BASE_SETTINGS = "newsBaseSettings";

        /// <summary>
        /// Page that /news leads to; 0 when the setting is missing
        /// </summary>
        public static int FrontPageId
        {
            get { return Convert.ToInt32(Settings["FrontPageId"]); }
        }

        /// <summary>
        /// Page that shows a news item of a category without a content page of its own
        /// </summary>
        public static int ContentPageId
        {
            get { return Convert.ToInt32(Settings["ContentPageId"]); }
        }

        private static Hashtable Settings
        {
            get
            {
                // Each call fills its own table, so concurrent reloads do not share one.
                Hashtable settings = (Hashtable)DataCache.GetCache(KEY_BASE_SETTINGS);
                if (settings == null)
                {
                    settings = new Hashtable();
                    using (IDataReader reader = viNewsDataProvider.Provider.GetBaseSettings())
                    {
                        while (reader.Read())
                        {
                            if (reader["SettingName"] != DBNull.Value)
                            {
                                if (reader["SettingValue"] != DBNull.Value)
                                    settings[(string)reader["SettingName"]] = (string)reader["SettingValue"];
                                else
                                    settings[(string)reader["SettingName"]] = "";
                            }
                        }
                    }
                    DataCache.SetCache(KEY_BASE_SETTINGS, settings);
                }
                return settings;
            }
        }
    }
}

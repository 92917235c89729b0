using System;
using System.Data;
using System.Collections;
using System.Web;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Providers;

namespace telvatec.SmartEngine.Site
{
    /// <summary>
    /// This class/table is used to manipulate site settings like 
    /// FrontPage
    /// </summary>
    public class SiteSettings
    {
        /// <summary>
        /// The key starts with "site", so DeleteCacheMultiple("site") removes it.
        /// </summary>
        public const string KEY_SITE_SETTINGS = "siteSettings";

        /// <summary>
        /// This property is used to get/set the front page
        /// </summary>
        public static int FrontPage
        {
            set
            {
                AddSetting("FrontPage", value.ToString());
            }
            get
            {
                // Convert.ToInt32 turns a missing key into 0 and throws on text that is not a
                // number.
                return Convert.ToInt32(Settings["FrontPage"]);
            }
        }

        /// <summary>
        /// This property is used to get/set the theme
        /// </summary>
        public static string Theme
        {
            set
            {
                AddSetting("Theme", value);
            }
            get
            {
                // Returns null when no theme has been stored.
                return (string)Settings["Theme"];
            }
        }

        /// <summary>
        /// This function returns a setting, or an empty string if it is not set
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        
        public static string GetSetting(string key)
        {
            // A value stored as null in the database comes back as "", not null.
            if (Settings.Contains(key))
                return (string)Settings[key];
            
            return "";
        }


        /// <summary>
        ///  This function stores the sites settings ones 
        ///  retrieved in the cache to reduce access to the
        ///  db
        /// </summary>
        private static System.Collections.Hashtable Settings
        {

            get
            {
                // Always reads again from the cache; each call fills its own table, so concurrent
                // reloads do not share one.
                Hashtable settings = (Hashtable)DataCache.GetCache(KEY_SITE_SETTINGS);
                if (settings == null)
                {
                    settings = new Hashtable();
                    using (IDataReader dr = SmartEngineDataProvider.Provider.GetSiteSettings())
                    {
                        while (dr.Read())
                        {
                            // Rows without a name are skipped.
                            if (dr["SettingName"] != DBNull.Value)
                            {
                                if (dr["SettingValue"] != DBNull.Value)
                                    settings[(string)dr["SettingName"]] = (string)dr["SettingValue"];
                                else
                                    settings[(string)dr["SettingName"]] = "";
                            }
                        }
                    }
                    // Stored with no expiry time, so the entry lives until AddSetting or
                    // DeleteSetting clears it.
                    DataCache.SetCache(KEY_SITE_SETTINGS, settings);
                }
                return settings;
            }
        }

        public static void AddSetting(string key, string value)
        {
            // Whether to insert or update is decided from the cached table, so a row added since
            // the table was cached would be inserted a second time.
            if (Settings.ContainsKey(key))
                SmartEngineDataProvider.Provider.UpdateSiteSetting(key, value);
            else
                SmartEngineDataProvider.Provider.AddSiteSetting(key, value);

            // The cache is cleared after writing so the next read reloads from the database.
            DataCache.DeleteCacheMultiple("site");
        }

        public static void DeleteSetting(string key)
        {
            SmartEngineDataProvider.Provider.DeleteSiteSetting(key);
            DataCache.DeleteCacheMultiple("site");
        }
    }
}

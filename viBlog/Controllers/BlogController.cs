/*
 * Exposes blog-wide settings as static typed properties over one string-keyed Hashtable cached
 * under "blogSettings". Each getter goes through Settings, which loads every row from
 * viBlogDataProvider when the cache entry is missing. Each setter goes through AddSetting, which
 * writes to the provider and then clears cache entries under the "blog" prefix, so the next read
 * reloads the table. Values are held as strings and converted per property, so ints and bools
 * round-trip through ToString.
 */
using System;
using System.Web;
using System.Collections;
using System.Web.Caching;
using System.Data;
using viBlog.Providers;
using telvatec.SmartEngine.Cache;

namespace viBlog.Controllers
{
    public class BlogController
    {
 
        public const string KEY_BLOG_SETTINGS = "blogSettings";

 
        public static string BlogName
        {
 
            get { return (string)Settings["BlogName"]; }
 
            set { AddSetting("BlogName", value); }
        }
         
        public static string BlogTagLine
        {
 
            get { return (string)Settings["BlogTagLine"]; }
 
            set { AddSetting("BlogTagLine", value); }
        }
 
        public static string BlogPageName
        {
 
            // Fixed value, not stored in settings, so it has no setter.
            get { return "viBlogPage"; }
        }
 
        public static int BlogPageId
        {
 
            // A missing key yields null, which Convert.ToInt32 turns into 0; a non-numeric stored
            // value throws FormatException.
            get { return Convert.ToInt32(Settings["BlogPageId"]); }
 
            set { AddSetting("BlogPageId", value.ToString()); }
        }
 
        public static int PostsCountPerPage
        {
 
            get { return Convert.ToInt32(Settings["PostsCountPerPage"]); }
 
            set { AddSetting("PostsCountPerPage", value.ToString()); }
        }
 
        public static bool ModerateComments
        {
 
            get { return GetModerateComments(); }
 
            set { AddSetting("ModerateComments", value.ToString()); }
        }

        private static Boolean GetModerateComments()
        {
            // The setter stores bool.ToString(), "True" or "False", so the lowercase comparison
            // reads it back. Any other stored text, including "", gives false.
            if (Settings["ModerateComments"].ToString().ToLower() == "true")
            {
                return true;
            }
            return false;
        }

         
        public static string GetSetting(string key)
        {
            // Returns "" for an absent key. DB nulls are also stored as "", so callers cannot tell
            // the two apart.
            if (Settings.Contains(key))
                return (string)Settings[key];
            return "";
        }

        
        private static Hashtable Settings
        {
            get
            {
                // The table is read from the cache on every access; each call fills its own
                // table, so concurrent reloads do not share one.
                Hashtable settings = DataCache.GetCache(KEY_BLOG_SETTINGS) as Hashtable;

                if (settings == null)
                {
                    settings = new Hashtable();
                    using (IDataReader dr = viBlogDataProvider.Provider.GetBlogSettings())
                    {
                        while (dr.Read())
                        {
                            // Rows without a name are skipped and a null value becomes "". A
                            // repeated name keeps the last row's value.
                            if (dr["SettingName"] != DBNull.Value)
                            {
                                if (dr["SettingValue"] != DBNull.Value)
                                    settings[(string)dr["SettingName"]] = (string)dr["SettingValue"];
                                else settings[(string)dr["SettingName"]] = "";
                            }
                        }
                    }

                    DataCache.SetCache(KEY_BLOG_SETTINGS, settings);
                }

                return settings;
            }
        }

         
        public static void AddSetting(string key, string value)
        {
            // Reading Settings here may load the table first; its keys decide between an update
            // and an insert.
            if (Settings.ContainsKey(key))
                viBlogDataProvider.Provider.UpdateBlogSetting(key, value);
            else viBlogDataProvider.Provider.AddBlogSetting(key, value);

            DataCache.DeleteCacheMultiple("blog");
        }

        
        public static void DeleteSetting(string key)
        {
            viBlogDataProvider.Provider.DeleteBlogSetting(key);

            DataCache.DeleteCacheMultiple("blog");
        }
    }

}

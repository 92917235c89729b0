/*
 * Keeps forum-wide settings and the page names and page ids that forum URLs map to. Settings are
 * name/value rows from the forum data provider. They are loaded on demand into a Hashtable cached
 * under KEY_FORUM_SETTINGS. Readers go through that table, while AddSetting, DeleteSetting and the
 * page-id setters write to the provider and then drop the cached table so the next read reloads
 * it. The first instance also subscribes user cleanup to the membership user-deleted event.
 */
using System;
using System.Web;

using System.Data;
using System.Collections;

using telvatec.SmartEngine.Security;
using telvatec.SmartEngine.Cache;

namespace viForum.Controllers
{
    public class BaseController
    {
        #region Events
        /// <summary>
        /// Static, so the subscription below is made once per application domain and not once per
        /// instance; otherwise each new controller would add another handler.
        /// </summary>
        private static bool bEventRegistered = false;
        #endregion

        #region Constants

        public const string viForumExtension = ".aspx";

        public static string viForumUrlSeparator
        {
            get
            {
                return "Forum";
            }
        }

        public const string KEY_FORUM_SETTINGS = "vf_settings";
        #endregion
        #region Fields

        
        #endregion

        public BaseController()
        {
            if ( ! bEventRegistered )
            {
                // register with user delete event
                MembershipController.UserDeleted += new EventHandler<EventArgs>(UserController.DeleteUser);

                bEventRegistered = true;
            }
        }
        
        
        #region Page IDs
        

        /// <summary>
        /// The page names are fixed, but the matching PageId properties are stored as settings and
        /// can change at run time.
        /// </summary>
        public static string ForumPageName
        {
            get
            {
                return "vf_FrontPage";
            }
        }
        /// <summary>
        /// A missing setting comes back from the Hashtable as null, which Convert.ToInt32 turns
        /// into 0. The setter stores the id as text through AddSetting, and the other page ids
        /// follow the same pattern.
        /// </summary>
        public static int ForumPageId
        {
            get
            {
                return Convert.ToInt32(Settings["vf_ForumPageId"]);
            }
            set
            {
                AddSetting("vf_ForumPageId", value.ToString());
            }
        }



        public static string ForumThreadListPageName
        {
            get
            {
                return "vf_ThreadListPage";
            }
        }
        public static int ForumThreadListPageId
        {
            get
            {
                return Convert.ToInt32(Settings["vf_ForumThreadListPageId"]);
            }
            set
            {
                AddSetting("vf_ForumThreadListPageId", value.ToString());
            }
        }



        public static string ForumThreadPageName
        {
            get
            {
                return "vf_ThreadPage";
            }
        }
        public static int ForumThreadPageId
        {
            get
            {
                return Convert.ToInt32(Settings["vf_ForumThreadPageId"]);
            }

            set
            {
                AddSetting("vf_ForumThreadPageId", value.ToString());
            }
        }



        public static string ForumEditorPageName
        {
            get
            {
                return "vf_EditorPage";
            }
        }
        public static int ForumEditorPageId
        {
            get
            {
                return Convert.ToInt32(Settings["vf_ForumEditorPageId"]);
            }
            set
            {
                AddSetting("vf_ForumEditorPageId", value.ToString());
            }
        }


        #endregion

        #region Settings
        /// <summary>
        /// A missing key gives an empty string rather than null, and so does a row stored with a
        /// null value, because the loader maps DBNull to "".
        /// </summary>
        public static string GetSetting(string key)
        {
            if (Settings.Contains(key))
                return (string)Settings[key];
            else
                return "";
        }

        private static Hashtable Settings
        {
            get
            {
                // Each call fills its own table, so concurrent reloads do not share one.
                Hashtable settings = (Hashtable) DataCache.GetCache(KEY_FORUM_SETTINGS);
                
                if ( settings == null )
                {
                    // build hash table from the data reader
                    settings = new Hashtable();

                    using (IDataReader reader = Providers.viForumDataProvider.Provider.GetForumSettings())
                    {
                        while ( reader.Read() )
                        {
                            // Rows with a null SettingName are skipped. If two rows share a name,
                            // the later row's value overwrites the earlier one.
                            if ( reader["SettingName"] != DBNull.Value )
                            {
                                if (reader["SettingValue"] != DBNull.Value)
                                    settings[(string)reader["SettingName"]] = (string)reader["SettingValue"];
                                else
                                    settings[(string)reader["SettingName"]] = "";                           
                            }
                        }
                    }

                    // The table is cached only after the reader has been read to the end and
                    // disposed, so an exception while reading leaves nothing in the cache.
                    DataCache.SetCache(KEY_FORUM_SETTINGS, settings);
                }
                return settings;
            }
        }

        /// <summary>
        /// Reading Settings here decides between update and insert. For example, the first time
        /// vf_ForumPageId is set to 12, a new row with the value "12" is inserted.
        /// </summary>
        public static void AddSetting(string key, string value)
        {
            if (Settings.ContainsKey(key))
                Providers.viForumDataProvider.Provider.UpdateForumSetting(key,value);
            else
                Providers.viForumDataProvider.Provider.AddForumSetting(key, value);

            // Drops the cached table so the next Settings read reloads it with the new value.
            DataCache.DeleteCacheMultiple(KEY_FORUM_SETTINGS);
        }

        public static void DeleteSetting(string key)
        {
            Providers.viForumDataProvider.Provider.DeleteForumSetting(key);
            // Without this step the deleted key would stay visible through the cached table.
            DataCache.DeleteCacheMultiple(KEY_FORUM_SETTINGS);
        }


        #endregion
    }

}

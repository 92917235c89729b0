/*
 * Turns module rows from the data provider into ModuleInfo objects and caches them per module, per
 * page and per page pane. Reads check the cache first and fall back to the provider. Every add,
 * update or delete clears all module keys, so the next read reloads from the store. Private
 * settings pass straight through to the provider without caching.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Providers;
using System.Data;


namespace telvatec.SmartEngine.Modules
{
    public partial class ModuleController
    {
        public ModuleController()
        {
        }

        /// <summary>
        /// Filled with string.Format; page 3 gives "ModulesForPage_3", and the pane key with page 3
        /// and pane "Left" gives "ModulesForPage_3_Pane_Left".
        /// </summary>
        public const string KEY_MODULES = "ModulesForPage_{0}";
        /// <summary>
        /// Minutes of sliding expiry, so an entry read at least once every 20 minutes stays cached
        /// until a change clears it.
        /// </summary>
        public const int MODULES_EXPIRY = 20;

        public const string KEY_MODULES_BY_PAGE_PANE = "ModulesForPage_{0}_Pane_{1}";

        public const string KEY_MODULE = "Module_{0}";
        public const int MODULE_EXPIRY = 20;

        /// <summary>
        /// Raised after a delete, with the deleted module id boxed as the sender.
        /// </summary>
        public static event EventHandler<EventArgs> ModuleDeleted;

        public static void OnModuleDeleted(object sender, EventArgs arg)
        {
            if (ModuleDeleted != null)
            {
                ModuleDeleted(sender, arg);
            }
        }

        
        /// <summary>
        /// This function adds a module instance to the matching page
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static int AddModule(ModuleInfo module)
        {
            // Stays 0 when the reader returns no row or only nulls; with several rows, the last
            // non-null first column wins.
            int ModuleId = 0;
            using (IDataReader dr = SmartEngineDataProvider.Provider.AddModule(
                module.ModuleInstalledId, module.Title, module.CssClass, module.Width, module.Height,
                module.PageId, module.Pane, module.PaneOrder, module.CacheTime))
            {
                while (dr.Read())
                {
                    if (dr[0] != DBNull.Value)
                        ModuleId = (int)dr[0];
                }
            }
            // The prefix "Module" matches "Module_{0}", "ModulesForPage_{0}" and the pane keys
            // alike, so all cached module data is dropped.
            DataCache.DeleteCacheMultiple("Module");
            return ModuleId;
        }

        /// <summary>
        /// this function deletes a module instance
        /// </summary>
        /// <param name="ModuleId"></param>
        public static void DeleteModule(int ModuleId)
        {
            SmartEngineDataProvider.Provider.DeleteModule(ModuleId);
            DataCache.DeleteCacheMultiple("Module");

            // Subscribers run only after the row is deleted and the cache is cleared.
            OnModuleDeleted(ModuleId, new EventArgs());
            
        }


        /// <summary>
        /// This function updates the module settings
        /// </summary>
        /// <param name="module"></param>
        public static void UpdateModule(ModuleInfo module)
        {
            SmartEngineDataProvider.Provider.UpdateModule(module.ModuleId, module.ModuleInstalledId, module.Title, module.CssClass, module.Width, module.Height,
                               module.PageId, module.Pane, module.PaneOrder, module.CacheTime);
            DataCache.DeleteCacheMultiple("Module");
        }

        /// <summary>
        /// This function returns a module from its instance id
        /// </summary>
        /// <param name="ModuleId"></param>
        /// <returns></returns>
       
        public static ModuleInfo GetModule(int ModuleId)
        {
            // Module 7 is cached under "Module_7".
            string key = string.Format(KEY_MODULE, ModuleId);
            ModuleInfo module = (ModuleInfo)DataCache.GetCache(key);
            if (module == null)
            {
                module = FillModule(SmartEngineDataProvider.Provider.GetModule(ModuleId));
                // When no row exists, FillModule returns null and SetCache stores nothing, so each
                // later call queries the provider again.
                DataCache.SetCache(key, module,
                    TimeSpan.FromMinutes(MODULE_EXPIRY));
            }
            return module;
        }


        /// <summary>
        /// This function gets all the modules in a finite set of modules in a page
        /// </summary>
        /// <param name="PageId"></param>
        /// <returns></returns>
        
        public static List<ModuleInfo> GetModules(int PageId)
        {
            string key = string.Format(KEY_MODULES, PageId);
            List<ModuleInfo> modules = (List<ModuleInfo>)DataCache.GetCache(key);
            if (modules == null)
            {
                modules = FillModules(SmartEngineDataProvider.Provider.GetModules(PageId));
                DataCache.SetCache(key, modules,
                    TimeSpan.FromMinutes(MODULES_EXPIRY));
            }
            return modules;
        }


        /// <summary>
        /// This function returns the modules in a specified set of modules loaded in a page
        /// </summary>
        /// <param name="PageId"></param>
        /// <param name="Pane"></param>
        /// <returns></returns>
        public static List<ModuleInfo> GetModules(int PageId, string Pane)
        {
            // The pane list is cached under its own key, apart from the full page list it is built
            // from.
            string key = string.Format(KEY_MODULES_BY_PAGE_PANE, PageId, Pane);
            List<ModuleInfo> modules = (List<ModuleInfo>)DataCache.GetCache(key);
            if (modules == null)
            {
                // Pane names are compared with ordinal, case-sensitive equality, so "left" does
                // not match "Left"; the result shares its ModuleInfo objects with the cached page
                // list.
                modules = GetModules(PageId).FindAll(p => p.Pane == Pane);
                DataCache.SetCache(key, modules,
                    TimeSpan.FromMinutes(MODULES_EXPIRY));
            }
            return modules;
        }



        /// <summary>
        /// Actually builds the Module Object Model from the result of the executed query
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private static ModuleInfo FillModule(IDataReader dr)
        {
            // Only the first row is used; any later rows are ignored. The reader is closed here.
            using (dr)
            {
                if (dr.Read())
                {
                    return ActualRead(dr);
                }
                return null;
            }
        }

        private static List<ModuleInfo> FillModules(IDataReader dr)
        {
            List<ModuleInfo> Modules = new List<ModuleInfo>();
            using (dr)
            {
                while (dr.Read())
                {
                    Modules.Add(ActualRead(dr));
                }
            }
            return Modules;
        }


        /// <summary>
        /// Reads columns by name, and each column must be present in the reader. A NULL column
        /// leaves the property at 0 or null. The casts unbox, so a column must hold exactly an int
        /// or a string, or an InvalidCastException is thrown.
        /// </summary>
        private static ModuleInfo ActualRead(IDataReader dr)
        {

            ModuleInfo module = new ModuleInfo();

            if (dr["ModuleId"] != DBNull.Value)
                module.ModuleId = (int)dr["ModuleId"];

            if (dr["ModuleInstalledId"] != DBNull.Value)
                module.ModuleInstalledId = (int)dr["ModuleInstalledId"];

            if (dr["PageId"] != DBNull.Value)
                module.PageId = (int)dr["PageId"];

            if (dr["ModuleUrl"] != DBNull.Value)
                module.ModuleUrl = (string)dr["ModuleUrl"];

            if (dr["ModuleSettingsUrl"] != DBNull.Value)
                module.ModuleSettingsUrl = (string)dr["ModuleSettingsUrl"];

            if (dr["Title"] != DBNull.Value)
                module.Title = (string)dr["Title"];

            if (dr["Width"] != DBNull.Value)
                module.Width = (int)dr["Width"];

            if (dr["Height"] != DBNull.Value)
                module.Height = (int)dr["Height"];

            if (dr["CssClass"] != DBNull.Value)
                module.CssClass = (string)dr["CssClass"];

            if (dr["Pane"] != DBNull.Value)
                module.Pane = (string)dr["Pane"];

            if (dr["PaneOrder"] != DBNull.Value)
                module.PaneOrder = (int)dr["PaneOrder"];

            if (dr["CacheTime"] != DBNull.Value)
                module.CacheTime = (int)dr["CacheTime"];

            return module;
        }



        /// <summary>
        /// Column 0 is the key and column 1 is the value. A NULL value is stored as "", and a
        /// repeated key keeps the value of its last row.
        /// </summary>
        public static Hashtable GetModulePrivateSettings(int ModuleId)
        {
            Hashtable Settings = new Hashtable();
            using (IDataReader dr = SmartEngineDataProvider.Provider.GetModulePrivateSettings(ModuleId))
            {
                while (dr.Read())
                {
                    if (!dr.IsDBNull(1))
                    {
                        Settings[dr.GetString(0)] = dr.GetString(1);
                    }
                    else
                        Settings[dr.GetString(0)] = "";
                }
            }
            return Settings;
        }

        public static void AddModulePrivateSetting(int ModuleId, string Key, string Value)
        {
            SmartEngineDataProvider.Provider.AddModulePrivateSetting(ModuleId, Key, Value);
        }

        public static void UpdateModulePrivateSetting(int ModuleId, string Key, string Value)
        {
            SmartEngineDataProvider.Provider.UpdateModulePrivateSetting(ModuleId, Key, Value);
        }

        public static void DeleteModulePrivateSettings(int ModuleId)
        {
            SmartEngineDataProvider.Provider.DeleteModulePrivateSettings(ModuleId);
        }

        public static void DeleteModulePrivateSetting(int ModuleId, string Key)
        {
            SmartEngineDataProvider.Provider.DeleteModulePrivateSetting(ModuleId, Key);
        }
    }
   
}

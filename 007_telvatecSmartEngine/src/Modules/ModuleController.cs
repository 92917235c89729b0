using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Providers;


namespace telvatec.SmartEngine.Modules
{
    /// <summary>
    /// Module CRUD with cached lists; each write clears every cache key starting with "module".
    /// </summary>
    public class ModuleController
    {

        #region CRUD Methods
        public static int AddModule(int ModuleInstalledId, string Title, string CssClass, int Width, int Height, int PageId, string Pane, int PaneOrder, int CacheTime)
        {
            IDataReader dataReader = SmartEngineDataProvider.Provider.AddModule(ModuleInstalledId, Title, CssClass, Width, Height, PageId, Pane, PaneOrder, CacheTime);
            int NewId = 0;
            while (dataReader.Read())
            {

                if (dataReader[0] != DBNull.Value)
                    NewId = (int)dataReader[0];
            }

            // Clears both the all-modules list and the per-page lists, because both keys start
            // with "module".
            DataCache.DeleteCacheMultiple("module");
            return NewId;
        }

        public static void DeleteModule(int ModuleId)
        {
            SmartEngineDataProvider.Provider.DeleteModule(ModuleId);
            DataCache.DeleteCacheMultiple("module");

        }

        public static void UpdateModule(int ModuleId, int ModuleInstalledId, string Title, string CssClass, int Width, int Height, int PageId, string Pane, int PaneOrder, int CacheTime)
        {
            SmartEngineDataProvider.Provider.UpdateModule(ModuleId, ModuleInstalledId, Title, CssClass, Width, Height, PageId, Pane, PaneOrder, CacheTime);
            DataCache.DeleteCacheMultiple("module");
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Looks up the module in the cached list of all modules; returns null when it is not
        /// found.
        /// </summary>
        public static ModuleInfo GetModule(int ModuleId)
        {
            ModuleInfo module = null;
            List<ModuleInfo>  all_modules = GetModules();
            module =  all_modules.Find(delegate(ModuleInfo p) { return p.ModuleId == ModuleId; });
            return module;
        }


        public static  List<ModuleInfo> GetModules()
        {
            string key = "module_all";
            List<ModuleInfo> all_modules = (List<ModuleInfo>)DataCache.GetCache(key);

            if (all_modules == null)
            {
                // -1 asks the provider for the modules of all pages.
                IDataReader dr = SmartEngineDataProvider.Provider.GetModules(-1);
                all_modules = FillModules(dr);
                DataCache.SetCache(key, all_modules, new TimeSpan(0, 30, 0));
            }
            return all_modules;

        }
       
        public static List<ModuleInfo> GetModules(int PageId)
        {
            // For example, page 5 is cached as "modules_5", which the "module" prefix clear also
            // removes.
            string key = "modules_" + PageId.ToString();
            List<ModuleInfo> all_modules = (List<ModuleInfo>)DataCache .GetCache(key);
            if (all_modules == null)
            {
                IDataReader dr = SmartEngineDataProvider.Provider.GetModules(PageId);
                all_modules = FillModules(dr);
                DataCache.SetCache(key, all_modules, new TimeSpan(0, 30, 0));
            }
            return all_modules;


        }

        public static List<ModuleInfo> GetModules(int PageId,string Pane)
        {
            List<ModuleInfo> all_modules = GetModules(PageId);
            // Pane names are matched exactly and case-sensitively.
            return all_modules.FindAll(delegate(ModuleInfo p) { return p.Pane == Pane; });
        }
        #endregion

        #region Private Methods
        static List<ModuleInfo> FillModules(IDataReader dr)
        {
            List<ModuleInfo> modules = new List<ModuleInfo>();
            while (dr.Read())
            {
                modules.Add(ActualRead(dr));
            }
            return modules;

        }

        /// <summary>
        /// NULL columns among the nullable ones keep the defaults, 0 or null.
        /// </summary>
        static ModuleInfo ActualRead(IDataReader dr)
        {
            ModuleInfo m = new ModuleInfo();

            if ((int)dr["ModuleId"] != null) m.ModuleId = (int)dr["ModuleId"];
            if ((int)dr["ModuleInstalledId"] != null) m.ModuleInstalledId = (int)dr["ModuleInstalledId"];
            if ((string )dr["ModuleUrl"] != null ) m.ModuleUrl = (string )dr["ModuleUrl"];
            if ((string)dr["ModuleSettingsUrl"] != null) m.ModuleSettingsUrl = (string)dr["ModuleSettingsUrl"];
  


            if (dr["Title"] != DBNull.Value) m.Title = (string)dr["Title"];
            if (dr["CssClass"] != DBNull.Value) m.CssClass = (string)dr["CssClass"];
            if (dr["Width"] != DBNull.Value) m.Width = (int)dr["Width"];
            if (dr["Height"] != DBNull.Value) m.Height = (int)dr["Height"];
            if (dr["PageId"] != DBNull.Value) m.PageId = (int)dr["PageId"];
            if (dr["Pane"] != DBNull.Value) m.Pane = (string)dr["Pane"];
            if (dr["PaneOrder"] != DBNull.Value) m.PaneOrder = (int)dr["PaneOrder"];
            if (dr["CacheTime"] != DBNull.Value) m.CacheTime = (int)dr["CacheTime"];

            return m;

        } 
        #endregion

        #region Settings
        /// <summary>
        /// Read straight from the provider on each call and never cached; a duplicate key makes
        /// Hashtable.Add throw.
        /// </summary>
        public static Hashtable GetModulePrivateSettings(int ModuleId)
        {
            Hashtable settings = new Hashtable();
            IDataReader dr = SmartEngineDataProvider.Provider.GetModulePrivateSettings(ModuleId);
            while (dr.Read())
            {
                settings.Add((string)dr["Key"], (string)dr["Value"]);
            }
            return settings;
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
        #endregion
    }
}

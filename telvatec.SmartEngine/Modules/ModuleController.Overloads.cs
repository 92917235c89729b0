/*
 * Adds and updates page modules through SmartEngineDataProvider, and serves the full module list
 * from DataCache under the key "module_all" for 30 minutes. Each write then calls
 * DataCache.DeleteCacheMultiple("module"), and "module" is the start of the key GetModules caches
 * under.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Providers;


namespace telvatec.SmartEngine.Modules
{
    public partial class ModuleController
    {

        #region CRUD Methods
        public static int AddModule(int ModuleInstalledId, string Title, string CssClass, int Width, int Height, int PageId, string Pane, int PaneOrder, int CacheTime)
        {
            int NewId = 0;
            // The new id is taken from the first column of the rows the provider returns. With
            // several rows, the last non-null value wins; with no rows, or only DBNull, 0 is
            // returned.
            using (IDataReader dataReader = SmartEngineDataProvider.Provider.AddModule(ModuleInstalledId, Title, CssClass, Width, Height, PageId, Pane, PaneOrder, CacheTime))
            {
                while (dataReader.Read())
                {

                    if (dataReader[0] != DBNull.Value)
                        NewId = (int)dataReader[0];
                }
            }

            DataCache.DeleteCacheMultiple("module");
            return NewId;
        }

        public static void UpdateModule(int ModuleId, int ModuleInstalledId, string Title, string CssClass, int Width, int Height, int PageId, string Pane, int PaneOrder, int CacheTime)
        {
            SmartEngineDataProvider.Provider.UpdateModule(ModuleId, ModuleInstalledId, Title, CssClass, Width, Height, PageId, Pane, PaneOrder, CacheTime);
            DataCache.DeleteCacheMultiple("module");
        }
        #endregion

        #region Public Methods
        public static  List<ModuleInfo> GetModules()
        {
            string key = "module_all";
            List<ModuleInfo> all_modules = (List<ModuleInfo>)DataCache.GetCache(key);

            // Only a null from DataCache causes a reload from the provider. An empty list is not
            // null, so it is cached for the 30 minutes and handed back like any other.
            if (all_modules == null)
            {
                IDataReader dr = SmartEngineDataProvider.Provider.GetModules(-1);
                all_modules = FillModules(dr);
                DataCache.SetCache(key, all_modules, new TimeSpan(0, 30, 0));
            }
            return all_modules;

        }
       
        #endregion

    }
}

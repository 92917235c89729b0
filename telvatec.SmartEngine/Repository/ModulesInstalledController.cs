/*
 * Loads the list of installed module types from the data provider and caches it under one key with
 * a 20-minute sliding expiry. Single lookups by id scan that cached list. WebModule's designer
 * view uses the lookup to show each module type's name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using telvatec.SmartEngine.Cache;
using telvatec.SmartEngine.Providers;
using telvatec.SmartEngine.Modules;

namespace telvatec.SmartEngine.Repository
{
    public class ModulesInstalledController
    {

        public const string KEY_SITE_MODULES_INSTALLED = "siteInstalledModules";


        /// <summary>
        /// Returns null when no installed module has this id.
        /// </summary>
        public static ModuleInstalled GetInstalledModule(int ModuleInstalledId)
        {
            return GetInstalledModules().Find(delegate(ModuleInstalled p) { return p.ModuleInstalledId == ModuleInstalledId; });
        }


        public  static List<ModuleInstalled> GetInstalledModules()
        { 
            // A cache miss reads every installed module from the provider, and the new list
            // replaces the entry for the next 20 minutes of use.
            List<ModuleInstalled> list = (List<ModuleInstalled>)DataCache.GetCache(KEY_SITE_MODULES_INSTALLED);
            if (list == null)
            {
                IDataReader reader = SmartEngineDataProvider.Provider.GetInstalledModules();
                list = FillInstalledModules(reader);
                DataCache.SetCache(KEY_SITE_MODULES_INSTALLED, list, new TimeSpan(0, 20, 0));
            }

            return list;

        }

        /// <summary>
        /// NULL columns leave the matching property at its default, 0 or null. The reader is
        /// closed here.
        /// </summary>
        private static List<ModuleInstalled> FillInstalledModules(IDataReader dr)
        {
            List<ModuleInstalled> list = new List<ModuleInstalled>();
            using (dr)
            {
                while (dr.Read())
                {
                    ModuleInstalled current = new ModuleInstalled();
                    if (dr["ModuleInstalledId"] != DBNull.Value) current.ModuleInstalledId = (int)dr["ModuleInstalledId"];
                    if (dr["Package"] != DBNull.Value) current.Package = (string)dr["Package"];
                    if (dr["Name"] != DBNull.Value) current.Name = (string)dr["Name"];
                    if (dr["ModuleUrl"] != DBNull.Value) current.ModuleUrl = (string)dr["ModuleUrl"];
                    if (dr["ModuleSettingsUrl"] != DBNull.Value) current.ModuleSettingsUrl = (string)dr["ModuleSettingsUrl"];

                    list.Add(current);
                }
            }
            return list;
        }


    }
}

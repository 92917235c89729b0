using System;
using System.Data;
using telvatec.SmartEngine.Pages;

namespace telvatec.SmartEngine.Providers
{
    /// <summary>
    /// Base class for storage back ends; the single instance is created lazily from the
    /// "telvatec/DataProvider" configuration section.
    /// </summary>
    public abstract class SmartEngineDataProvider
    {
        #region Implementation of instance to the real data provider
      
        /// <summary>
        /// Shared by all callers for the life of the app domain once it is created.
        /// </summary>
        static private SmartEngineDataProvider _provider;

        public static SmartEngineDataProvider Provider
        {
            get
            {
                // Runs on every access, but it only takes the lock while the instance is still
                // null.
                InternalInitialize();
                return _provider;
             
            }

        }

        static private object _lock = new object();
        /// <summary>
        /// The second null check inside the lock stops two threads that both saw null from each
        /// creating an instance.
        /// </summary>
        private static void InternalInitialize()
        {
            if (_provider == null)
            {
                lock (_lock)
                {
                    if (_provider == null)
                    {
                        // ProviderController reads the "telvatec/DataProvider" section and creates
                        // an instance of the type named by its default provider; a null result
                        // stops startup with this exception.
                        _provider = (SmartEngineDataProvider)ProviderController.Create("DataProvider", "telvatec.SmartEngine");
                        if (_provider == null)
                            throw new Exception("Unable to load SmartEngineDataProvider");
                    }
                }


            }
        }
        #endregion
        #region Abstract Data Access Methods

        /// <summary>
        /// Returns a reader whose first column holds the new module id; ModuleController disposes
        /// the reader after reading it.
        /// </summary>
        public abstract IDataReader AddModule(int ModuleInstalledId, string Title, string CssClass, int Width, int Height, int PageId, string Pane, int PaneOrder, int CacheTime);
        public abstract void DeleteModule(int ModuleId);
        public abstract void UpdateModule(int ModuleId, int ModuleInstalledId, string Title, string CssClass, int Width, int Height, int PageId, string Pane, int PaneOrder, int CacheTime);
        public abstract IDataReader GetModule(int ModuleId);
        public abstract IDataReader GetModules(int PageId);

        /// <summary>
        /// The reader's column 0 must be the key string and column 1 the value string or NULL, as
        /// ModuleController reads them by position.
        /// </summary>
        public abstract IDataReader GetModulePrivateSettings(int ModuleId);
        public abstract void AddModulePrivateSetting(int ModuleId, string Key, string Value);
        public abstract void UpdateModulePrivateSetting(int ModuleId, string Key, string Value);
        public abstract void DeleteModulePrivateSettings(int ModuleId);
        public abstract void DeleteModulePrivateSetting(int ModuleId, string Key);
        /// <summary>
        /// Returns a reader whose first column holds the new page id.
        /// </summary>
        public abstract IDataReader AddPage(string Name, string Title);
        public abstract void DeletePage(int PageId);
        public abstract void UpdatePage(int PageId, string Name, string Title);
        public abstract IDataReader GetPages();
        public abstract IDataReader GetInstalledModules();
        #endregion
        #region SiteSettings

        public abstract IDataReader GetSiteSettings();
        public abstract void AddSiteSetting(string key, string value);
        public abstract void UpdateSiteSetting(string key, string value);
        public abstract void DeleteSiteSetting(string key);
        #endregion

        //Run script
        public abstract bool ExecuteScript(string script);
    }
}

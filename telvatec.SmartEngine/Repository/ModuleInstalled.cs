/*
 * Holds one installed module's record as plain get and set properties, each reading and writing
 * its own private field with no checks, so strings stay null and the id zero until set.
 */
namespace telvatec.SmartEngine.Repository
{
    public class ModuleInstalled
    {
        #region Public Fields
        /// <summary>
        /// Backing fields for the properties below; any value given, including null or a negative
        /// id, is kept as it is.
        /// </summary>
        private int _ModuleInstalledId;
        private string _Package;
        private string _Name;
        private string _ModuleUrl;
        private string _ModuleSettingsUrl;

       
        public int ModuleInstalledId
        {
            get { return _ModuleInstalledId; }
            set { _ModuleInstalledId = value; }
        }

        
        public string Package
        {
            get { return _Package; }
            set { _Package = value; }
        }

        
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string ModuleUrl
        {
            get { return _ModuleUrl; }
            set { _ModuleUrl = value; }
        }
        /// <summary>
        /// Module Settings Url
        /// </summary>
        public string ModuleSettingsUrl
        {
            get { return _ModuleSettingsUrl; }
            set { _ModuleSettingsUrl = value; }
        }

        #endregion
    }
}

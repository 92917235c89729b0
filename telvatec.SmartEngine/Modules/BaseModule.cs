/*
 * Base user control for page modules that carries the module's instance id and its private
 * key/value settings. Settings are read from the store through ModuleController on first use and
 * then kept for the control's lifetime. ModuleId must therefore be set before Settings, AddSetting
 * or DeleteSetting is used.
 */
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


namespace telvatec.SmartEngine.Modules
{
    public class BaseModule : UserControl
    {

        private int _ModuleId;
        private Hashtable _Settings;

        public int ModuleId
        {
            get { return _ModuleId; }
            set { _ModuleId = value; }
        }

        public Hashtable Settings
        {
            get
            {
                if (_Settings == null)
                {
                    _Settings = ModuleController.GetModulePrivateSettings(ModuleId);
                }
                return _Settings;
            }

        }

        /// <summary>
        /// Chooses between update and insert by whether the key is present in the loaded Settings;
        /// the write goes straight to the store and the loaded table is left unchanged.
        /// </summary>
        public void AddSetting(string Key, string Value)
        {
            if (Settings == null)
            {
                ModuleController.AddModulePrivateSetting(ModuleId, Key, Value);
            }
            else
                if (Settings.ContainsKey(Key))
                    ModuleController.UpdateModulePrivateSetting(ModuleId, Key, Value);
                else
                    ModuleController.AddModulePrivateSetting(ModuleId, Key, Value);
        }

        /// <summary>
        /// Keys absent from the loaded Settings are ignored, so no store call is made for them.
        /// </summary>
        public void DeleteSetting(string Key)
        {
            if (Settings == null)
                return;

            if (Settings.ContainsKey(Key))
                ModuleController.DeleteModulePrivateSetting(ModuleId, Key);
        }


    }
}

using System.Collections.Generic;

using System.Web.UI;

namespace telvatec.SmartEngine.Modules
{
    /// <summary>
    /// Adminbarcontrol code behind class
    /// </summary>
    public abstract class AdminBar : UserControl
    {
        /// <summary>
        /// Receives modules whose pane has no matching placeholder in the master page, so they can
        /// still be managed.
        /// </summary>
        public abstract void DataBindOrphanModules(List<ModuleInfo> modules);
    }
}

/*
 * Abstract base for module controls that edit a module's settings. Subclasses override
 * SaveSettings to store the submitted values; the base version does nothing.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections;

namespace telvatec.SmartEngine.Modules
{
    public abstract class WebSettingsModule : BaseModule
    {
        public virtual void SaveSettings(Hashtable data)
        { 
        
        
        }


    }
}

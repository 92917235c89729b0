/*
 * Renders a module control in one of two shapes, chosen by the mode the page controller stored for
 * this request. The user shape writes a div holding an optional title, the control's own children
 * and the subclass hook output. The designer shape wraps that same output in a drag box with a
 * title bar and links for configuring and deleting the module.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

using telvatec.SmartEngine.Repository;


namespace telvatec.SmartEngine.Modules
{
    /// <summary>
    /// Base control for page modules; renders either a plain wrapper or a draggable designer box
    /// depending on the request's mode.
    /// </summary>
    public class WebModule : BaseModule
    {
        /// <summary>
        /// Subclass hook whose output is written after the control's child markup and before the
        /// closing div.
        /// </summary>
        protected internal virtual void WebModuleRender(HtmlTextWriter writer)
        {

        }
         
        protected override void Render(HtmlTextWriter writer)
        {


            // The mode is the one this request's page set.
            if (WebPageController.CURRENT_MODE == WebPageController.MODES.DESIGNER)
            {
                writer.Write(DesignModeRender());
            }
            else
            {
                writer.Write(Render());
       
            }
        }

        private string Render()
        {

            StringWriter output = new StringWriter();
            ModuleInfo m = ModuleController.GetModule(ModuleId);

            // The div's id is the module id, so client code can find the module by its numeric id;
            // the CSS class and title are encoded, while numbers are written as they are.
            output.Write("<div class=\"" + HttpUtility.HtmlAttributeEncode(m.CssClass) + "\"  id=\"" + m.ModuleId + "\" style=\"");
            // Width 300 and height 0 give style=" width: 300px; ".
            if (m.Width > 0)
                output.Write(" width: " + m.Width + "px; ");
            if (m.Height > 0)
                output.Write(" height: " + m.Height + "px; ");
            output.Write("\" >");
            if (!string.IsNullOrEmpty(m.Title))
            {
                output.Write("<h2>" + HttpUtility.HtmlEncode(m.Title) + "</h2>");
            }
            // Both writers wrap the same StringWriter, so child markup and hook output land inside
            // the wrapper div in that order.
            base.Render(new HtmlTextWriter(output));
            WebModuleRender(new HtmlTextWriter(output));
            output.Write("</div>");
            return output.ToString();
        }

        private string DesignModeRender()
        {

            StringWriter output = new StringWriter();
            // It must return an identifying wrapper since it is used for drag and drop
            ModuleInfo m = ModuleController.GetModule(ModuleId);
            output.Write("<div class=\"dragbox\" id=\"" + m.ModuleId + "\">");
            output.Write("<div class=\"TitleBar\">" + HttpUtility.HtmlEncode(ModulesInstalledController.GetInstalledModule(m.ModuleInstalledId).Name));
            // The anchors carry the id in their hrefs, for module 7 "#Configure7" and "#Delete7".
            output.Write("<span class=\"ModuleButtons\" ><a title=\"Configure the module\" class=\"configure\" href=\"#Configure" + m.ModuleId + "\" >Configure</a><a  title=\"Delete the module\" class=\"delete\" href=\"#Delete" + m.ModuleId + "\" >Delete</a></span></div>");
            output.Write("<div class='dragbox-content'>");
            output.Write(Render());
            output.Write("</div>");
            output.Write("</div>");

            return output.ToString();


        }
    }
}

/*
 * Places module controls into a page's master layout, either for normal viewing or in a designer
 * layout. Both paths read module lists from ModuleController, load each control from the modules
 * root plus its ModuleUrl, and add it to the ContentPlaceHolder named by its pane. The mode is
 * stored per request in HttpContext.Items for WebModule to read when it renders. A load method
 * must therefore run before rendering.
 */
using System;
using System.Collections.Generic; 
using System.Threading;
using System.Web;
 
using System.Web.UI;
using System.Web.UI.WebControls;
using telvatec.SmartEngine.Utility;


namespace telvatec.SmartEngine.Modules
{
    public class WebPageController
    {
        /// <summary>
        /// Held in the current request's items, so each request has its own mode; USER until set.
        /// </summary>
        public static MODES CURRENT_MODE
        {
            get { object mode = HttpContext.Current.Items["telvatec_CurrentMode"]; return mode == null ? MODES.USER : (MODES)mode; }
            set { HttpContext.Current.Items["telvatec_CurrentMode"] = value; }
        }


        //Public static methods

        public static void LoadModules(int PageId, Page WebPage)
        {
            // Users in the designer or admin role also get the small admin bar at the top of the
            // form.
            if (Thread.CurrentPrincipal.IsInRole("designer") || Thread.CurrentPrincipal.IsInRole("admin"))
                LoadAdminBarMini(WebPage);
     

            // Set before the modules are added, so each WebModule renders its plain shape.
            CURRENT_MODE = MODES.USER;
            //Current mode here is always user
            if (CURRENT_MODE == MODES.USER)
            {

                List<ModuleInfo> modules = ModuleController.GetModules(PageId);
                foreach (ModuleInfo m in modules)
                {
                    // Modules whose pane has no matching placeholder on the master are skipped.
                    ContentPlaceHolder ContentPlaceHolder = (ContentPlaceHolder)WebPage.Master.FindControl(m.Pane);
                    if (ContentPlaceHolder != null)
                    {
                        // A control that fails to load or is not a WebModule throws, and the empty
                        // catch swallows it, so that module is silently left off the page.
                        try
                        {
                            WebModule moduleControl = (WebModule)WebPage.LoadControl(WebRoots.GetModulesRoot() + m.ModuleUrl);
                            moduleControl.ModuleId = m.ModuleId;
                            ContentPlaceHolder.Controls.Add(moduleControl);
                        }
                        catch
                        { }

                    }
                }


            }

        }


        /// <summary>
        /// This loads AdminBarMini Control
        /// </summary>
        static void LoadAdminBarMini(Page webPage)
        {
            Control adminBarCtrl = webPage.LoadControl(WebRoots.GetAdminRoot() + "Controls/AdminBarMini.ascx");

            Control parent = null;
            foreach (Control c in webPage.Master.Controls)
            {
                if (c.GetType().Name == "HtmlForm")
                {
                    parent = c;
                    break;
                }
            }
            if (parent != null)
                parent.Controls.AddAt(0,adminBarCtrl);

        }




        public static void LoadDesignerModeModules(int PageId, Page WebPage)
        {
            if (!(Thread.CurrentPrincipal.IsInRole("designer") || Thread.CurrentPrincipal.IsInRole("admin")))
                return;

            CURRENT_MODE = MODES.DESIGNER;
            //Current mode here is always designer
            if (CURRENT_MODE == MODES.DESIGNER)
            {
                int all_Pane_Modules = 0;
                // Looks only at the master's direct children and their direct children for
                // placeholders.
                foreach (Control Contents in WebPage.Master.Controls)
                {
                    foreach (Control ContentsEntry in Contents.Controls)
                    {

                        if (ContentsEntry is ContentPlaceHolder)
                        {

                            string PaneName = ContentsEntry.ID;

                            // The opening div, pane title, modules and closing div are added in
                            // this order, so the modules sit inside a column div whose id is the
                            // pane name.
                            LiteralControl startDrop = new LiteralControl("<div class=\"column\" id=\"" + PaneName + "\" >");
                            ContentsEntry.Controls.Add(startDrop);

                            string Pane = "<div class=\"PaneTitle\" >" + PaneName + "</div>";
                            LiteralControl  currentPane  = new LiteralControl(Pane);
                            ContentsEntry.Controls.Add(currentPane);

                            List<ModuleInfo> modules = ModuleController.GetModules(PageId, PaneName);
                            // Counts every module listed for a found pane, including any whose
                            // control failed to load.
                            all_Pane_Modules = all_Pane_Modules + modules.Count;
                            foreach (ModuleInfo m in modules)
                            {

                                try
                                {
                                    WebModule moduleControl = (WebModule)WebPage.LoadControl(WebRoots.GetModulesRoot() + m.ModuleUrl);
                                    moduleControl.ModuleId = m.ModuleId;
                                    ContentsEntry.Controls.Add(moduleControl);
                                }
                                catch
                                { }


                            }
                            LiteralControl stopDrop = new LiteralControl("</div>");
                            ContentsEntry.Controls.Add(stopDrop);
                        }
                    }

                }

                LoadAdminBar(PageId, WebPage, all_Pane_Modules);
                   
            }

        }


        // Private methods
        static List<ModuleInfo> LoadOrphanModules(int PageId, Page WebPage , int all_Pane_Modules)
        {

            List<ModuleInfo> orphanModules = new List<ModuleInfo>();
            List<ModuleInfo> all_Modules = ModuleController.GetModules(PageId);
            // The lookup runs only when some page modules were not counted in a pane; for example
            // 4 counted of 5 runs it, while 5 of 5 returns an empty list.
            if (all_Pane_Modules < all_Modules.Count)
            {
                foreach (ModuleInfo m in all_Modules)
                {
                    // FindControl on the master returns null when no control has this pane's ID,
                    // so such a module is reported as an orphan.
                    Control ContentPlaceHolder = WebPage.Master.FindControl(m.Pane);
                    if (ContentPlaceHolder == null)
                    {
                        orphanModules.Add(m);
                    }
                }

            }
            return orphanModules;
        }


        static void LoadAdminBar(int PageId, Page webPage,int all_Pane_Modules)
        {
            AdminBar adminBarCtrl = (AdminBar)webPage.LoadControl(WebRoots.GetAdminRoot() + "Controls/AdminBar.ascx");
            adminBarCtrl.DataBindOrphanModules(LoadOrphanModules(PageId, webPage,all_Pane_Modules));

            Control parent = null;
            foreach (Control c in webPage.Master.Controls)
            {
                // The form is found by the simple type name of a direct child of the master; with
                // no such child, the admin bar is not added.
                if (c.GetType().Name == "HtmlForm")
                {
                    parent = c;
                    break;
                }
            }
            // Inserting at index 0 makes the admin bar render first inside the form.
            if (parent != null)
                parent.Controls.AddAt(0, adminBarCtrl);

        }







        public enum MODES
        {
            USER,
            DESIGNER
        }


    }
}

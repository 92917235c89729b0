/*
 * Holds one module placement as plain data: which installed module it is, the page and pane it
 * sits on, its order there and its display options. ModuleController fills it from data rows, and
 * WebModule and WebPageController read it to load and render the control.
 */
namespace telvatec.SmartEngine.Modules
{
    /// <summary>
    /// Summary description for ModuleInfo
    /// </summary>
    public class ModuleInfo
    {
        private int _ModuleId;
        private int _ModuleInstalledId;


        private string _ModuleUrl;
        private string _ModuleSettingsUrl;

        private string _Title;
        private string _CssClass;
        /// <summary>
        /// A width or height of 0 or less adds no size to the style WebModule writes.
        /// </summary>
        private int _Width;
        private int _Height;
        private int _PageId;
        /// <summary>
        /// Matched against the ID of a ContentPlaceHolder on the page's master to decide where the
        /// module is placed.
        /// </summary>
        private string _Pane;
        private int _PaneOrder;
        private int _CacheTime;
        public ModuleInfo()
        {
            
        }
        /// <summary>
        /// Sets the defaults for a placement that is not yet stored. ModuleId stays 0 until
        /// AddModule returns the store's id.
        /// </summary>
        public ModuleInfo(int moduleInstalledId, int pageId, string pane)
        {
            ModuleInstalledId = moduleInstalledId;
            PageId = pageId;
            Pane = pane;
            Title = "New Module";
            CssClass = "";
            Width = 0;
            Height = 0;
            PaneOrder = 0;
            CacheTime = 0;
        }
        #region Properties
        public int ModuleId
        {
            get { return _ModuleId; }
            set { _ModuleId = value; }
        }
        public int ModuleInstalledId
        {
            get { return _ModuleInstalledId; }
            set { _ModuleInstalledId = value; }
        }


        public string ModuleUrl
        {
            get { return _ModuleUrl; }
            set { _ModuleUrl = value; }
        }
        public string ModuleSettingsUrl
        {
            get { return _ModuleSettingsUrl; }
            set { _ModuleSettingsUrl = value; }
        }


        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        public string CssClass
        {
            get { return _CssClass; }
            set { _CssClass = value; }
        }
        public int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }
        public int Height
        {
            get { return _Height; }
            set { _Height = value; }
        }
        public int PageId
        {
            get { return _PageId; }
            set { _PageId = value; }
        }
        public string Pane
        {
            get { return _Pane; }
            set { _Pane = value; }
        }
        public int PaneOrder
        {
            get { return _PaneOrder; }
            set { _PaneOrder = value; }
        }
        public int CacheTime
        {
            get { return _CacheTime; }
            set { _CacheTime = value; }
        }
        #endregion
    }
}

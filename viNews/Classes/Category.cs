namespace viNews.Classes
{
    /// <summary>
    /// Category Class
    /// </summary>
    public class Category
    {
        #region "Private variables"
        private int _CategoryId;
        private string _Name;
        private int _ParentId;
        private int _PageId;
        private int _ContentPageId;
        #endregion // private variables

        #region "Public Propeties"
        public int CategoryId
        {
            get { return _CategoryId; }
            set { _CategoryId = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// 0 for a top category
        /// </summary>
        public int ParentId
        {
            get { return _ParentId; }
            set { _ParentId = value; }
        }

        /// <summary>
        /// Page that lists the category's news
        /// </summary>
        public int PageId
        {
            get { return _PageId; }
            set { _PageId = value; }
        }

        /// <summary>
        /// Page that shows one news item of the category; 0 uses the site-wide content page
        /// </summary>
        public int ContentPageId
        {
            get { return _ContentPageId; }
            set { _ContentPageId = value; }
        }
        #endregion // Public Propeties
    }
}

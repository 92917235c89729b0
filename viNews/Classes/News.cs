namespace viNews.Classes
{
    /// <summary>
    /// News Class
    /// </summary>
    public class News
    {
        #region "Private variables"
        private int _NewsId;
        private string _Title;
        private System.DateTime _Date;
        private int _Category;
        private string _ImageUrl;
        private string _Author;
        private string _Summary;
        private bool _Publish;
        private string _Url;
        #endregion // private variables

        #region "Public Propeties"
        public int NewsId
        {
            get { return _NewsId; }
            set { _NewsId = value; }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        public System.DateTime Date
        {
            get { return _Date; }
            set { _Date = value; }
        }

        /// <summary>
        /// Id of the category the news belongs to
        /// </summary>
        public int Category
        {
            get { return _Category; }
            set { _Category = value; }
        }

        public string ImageUrl
        {
            get { return _ImageUrl; }
            set { _ImageUrl = value; }
        }

        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }

        public string Summary
        {
            get { return _Summary; }
            set { _Summary = value; }
        }

        /// <summary>
        /// Whether the news is shown to visitors
        /// </summary>
        public bool Publish
        {
            get { return _Publish; }
            set { _Publish = value; }
        }

        /// <summary>
        /// The stored slug; once loaded, the full link of the news
        /// </summary>
        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }
        #endregion // Public Propeties
    }
}

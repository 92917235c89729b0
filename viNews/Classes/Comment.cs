namespace viNews.Classes
{
    /// <summary>
    /// Comment Class
    /// </summary>
    public class Comment
    {
        #region "Private variables"
        /// <summary>
        /// Plain data holder for one comment; only Website applies any rule when read.
        /// </summary>
        private int _CommentId;
        private int _NewsId;
        private string _Author;
        private string _Email;
        private string _Website;
        private System.DateTime _Date;
        private string _Content;
        private bool _IsApproved;
        #endregion // private variables

        #region "Public Propeties"
        /// <summary>
        /// Unique Id of Comment
        /// </summary>
        public int CommentId
        {
            get { return _CommentId; }
            set { _CommentId = value; }
        }

        /// <summary>
        /// Unique Id of News
        /// </summary>
        public int NewsId
        {
            get { return _NewsId; }
            set { _NewsId = value; }
        }

        /// <summary>
        /// Name of person who commented
        /// </summary>
        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }

        /// <summary>
        /// Email id of person who commented
        /// </summary>
        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }

        /// <summary>
        /// Website of person who commented
        /// </summary>
        public string Website
        {
            get 
            {
                // if no website return null
                if (string.IsNullOrEmpty(_Website))
                    return null;

                // allow only http based websites
                if (_Website.ToLower().StartsWith("http://") || _Website.ToLower().StartsWith("https://"))
                    return _Website;
                else
                    return "http://" + _Website;
            }
            // The raw value is stored unchanged; the prefix is added only when read.
            set { _Website = value; }
        }

        /// <summary>
        /// Date on which comment was made
        /// </summary>
        public System.DateTime Date
        {
            get { return _Date; }
            set { _Date = value; }
        }

        /// <summary>
        /// Content of comment
        /// </summary>
        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }

        /// <summary>
        /// Whether the comment is approved or not
        /// </summary>
        public bool IsApproved
        {
            get { return _IsApproved; }
            set { _IsApproved = value; }
        }
        #endregion // Public Propeties
    }
}

/*
 * Holds one blog comment as a plain property bag, plus a small id and count pair. Every property
 * reads back what was set, except Website, which turns the stored text into a usable link each
 * time it is read.
 */
using System;

namespace viBlog.Classes
{
    public class Comment
    {
        private int _CommentId;
        private int _PostId;
        private string _Author;
        private string _Email;
        private string _Website;
        private DateTime _Date;
        private string _Content;
        private bool _IsApproved;

        public int CommentId
        {
            get { return _CommentId; }
            set { _CommentId = value; }
        }

        public int PostId
        {
            get { return _PostId; }
            set { _PostId = value; }
        }

        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }

        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }

        public string Website
        {
            get 
            {
                if (String.IsNullOrEmpty(_Website)) return null;
                else
                {
                    if (_Website.ToLower().StartsWith("http://") || _Website.ToLower().StartsWith("https://"))
                        return _Website;
                    else
                        return "http://" + _Website;
                }
            }
            // The raw value is stored as given. The scheme prefix is added on every read and never
            // written back to the field.
            set { _Website = value; }
        }

        public DateTime Date
        {
            get { return _Date; }
            set { _Date = value; }
        }

        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }

        public bool IsApproved
        {
            get { return _IsApproved; }
            set { _IsApproved = value; }
        }
    }

    /// <summary>
    /// Pairs an integer id with a count. The shown code sets no rule on either value.
    /// </summary>
    public class DataCount
    {
        private int _DataId;
        private int _Count;

        public int DataId
        {
            get { return _DataId; }
            set { _DataId = value; }
        }

        public int Count
        {
            get { return _Count; }
            set { _Count = value; }
        }
    }
}

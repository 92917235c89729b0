/*
 * Holds one blog post's id, title, author, date, summary and address as a plain property bag. None
 * of the setters checks or changes its value, so each getter returns exactly what was last
 * assigned, and unset strings stay null.
 */
using System;
using viBlog.Controllers;

namespace viBlog.Classes
{
    public class Post
    {
        private int _PostId;
        private string _Title;
        private string _Author;
        private DateTime _Date;
        private string _Summary;
        private string _Url;

        public int PostId
        {
            get { return _PostId; }
            set { _PostId = value; }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }

        public DateTime Date
        {
            get { return _Date; }
            set { _Date = value; }
        }

        public string Summary
        {
            get { return _Summary; }
            set { _Summary = value; }
        }

        /// <summary>
        /// Unlike Comment.Website, this address gets no scheme prefix on read.
        /// </summary>
        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }
    }
}

/*
 * Data holders for posts and users. BaseThread carries the fields that a thread and a reply share.
 * Thread adds the page address that ThreadController builds, and Reply adds its own id, while its
 * inherited ThreadId names the thread it answers. User pairs a user name with a post count and can
 * be built empty or with both values.
 */
using System;

namespace viForum.Classes
{
    public class BaseThread
    {
        private int _ForumId;
        private int _ThreadId;
        private string _UserName;
        private string _Title;
        private DateTime _Date;
        private string _Content;
        public int ForumId
        {
            get { return _ForumId; }
            set { _ForumId = value; }
        }

        public int ThreadId
        {
            get { return _ThreadId; }
            set { _ThreadId = value; }
        }

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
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
    }

    
    public class Thread : BaseThread
    {
        private string _Url;
        public Thread()
        {
        }

        /// <summary>
        /// Holds the web root plus the address from ThreadController.GenerateUrl, which is built
        /// from ThreadId and Title, so those must be set first.
        /// </summary>
        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }
    }

    public class User
    {
        private string _UserName;
        private int _PostsCount;

        public User()
        {
        }
        public User(string userName, int postsCount)
        {
            _UserName = userName;
            _PostsCount = postsCount;
        }

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        public int PostsCount
        {
            get { return _PostsCount; }
            set { _PostsCount = value; }
        }
    }
    
    
    public class Reply:BaseThread
    {
        /// <summary>
        /// Set from the ReplyId column; UpdateReply and DeleteReply identify the row by this value.
        /// </summary>
        private int _ReplyId;
        public Reply()
        {
        }

        public int ReplyId
        {
            get { return _ReplyId; }
            set { _ReplyId = value; }
        }

    }

}

/*
 * Plain data holder for one forum row: its id, its category's id, a title, a description and a
 * page address. ForumController fills every field from a data reader except Url, which it builds
 * from the web root, the id and the title.
 */
namespace viForum.Classes
{
    public class Forum
    {
        private int _ForumId;
        private int _CategoryId;
        private string _Title;
        private string _Description;
        private string _Url;

        public Forum()
        {
        }

        public int ForumId
        {
            get { return _ForumId; }
            set { _ForumId = value; }
        }

        public int CategoryId
        {
            get { return _CategoryId; }
            set { _CategoryId = value; }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }
    }
}

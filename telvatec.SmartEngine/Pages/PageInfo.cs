/*
 * Plain data holder for a page's id, name and title, filled by PageController from data rows. The
 * two-argument constructor leaves PageId at 0 until the store assigns one.
 */
namespace telvatec.SmartEngine.Pages
{
    public class PageInfo
    {
        private int _PageId;
        private string _Name;
        private string _Title;
   
        public PageInfo() { }
        public PageInfo(string name, string title) 
        {
            Name = name;
            Title = title;
        }

        public int PageId
        {
            get { return _PageId; }
            set { _PageId = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
    }
}

/*
 * Plain data holder for a tag id and name. TagController fills it from reader rows, and the
 * name-only constructor builds one for TagController.AddTag, which sends just the name.
 */
using System.Web;
using viBlog.Controllers;
using viBlog.Providers;

namespace viBlog.Classes
{
    public class Tag
    {
        private int _TagId;
        private string _Name;

        public Tag()
        {
        }

        public Tag(string name)
        {
            _Name = name;
        }

        
        public int TagId
        {
            get { return _TagId; }
            set { _TagId = value; }
        }
        
 
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        
    }
}

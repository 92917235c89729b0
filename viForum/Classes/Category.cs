/*
 * Plain data holder for a category: an integer id and a title, filled from database rows and
 * cached by CategoryController.
 */
namespace viForum.Classes
{
    public class Category
    {
        private int _CategoryId;
        private string _Title;

        public Category()
        {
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
    }


}

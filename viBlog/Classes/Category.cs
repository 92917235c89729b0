namespace viBlog.Classes
{
    /// <summary>
    /// A blog category. CategoryId stays 0 until the category is loaded from the data provider.
    /// </summary>
    public class Category
    {
        private int _CategoryId;
        private string _Name;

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
    }
}

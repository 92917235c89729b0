/*
 * Holds one news tag as a plain record with its numeric id and its name, both read and written
 * through simple properties over private fields.
 */
namespace viNews.Classes
{
    /// <summary>
    /// Tag Class
    /// </summary>
    public class Tag
    {
        #region "Private variables"
        private int _TagId;
        private string _Name;
        #endregion // private variables

        #region "Public Propeties"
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
        #endregion // Public Propeties
    }
}

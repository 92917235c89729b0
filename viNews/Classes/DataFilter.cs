using viNews.Controllers;

namespace viNews.Classes
{
    /// <summary>
    /// Content filter of a news module: which filter applies, its argument in Data, and how many
    /// items to show.
    /// </summary>
    public class DataFilter
    {
        #region "Private variables"
        private int _FilterId;
        private DataFilterController.FILTER _FilterType;
        private int _ModuleId;
        private string _Data;
        private int _ItemsCount;
        #endregion // private variables

        #region "Public Propeties"
        public int FilterId
        {
            get { return _FilterId; }
            set { _FilterId = value; }
        }

        public DataFilterController.FILTER FilterType
        {
            get { return _FilterType; }
            set { _FilterType = value; }
        }

        public int ModuleId
        {
            get { return _ModuleId; }
            set { _ModuleId = value; }
        }

        /// <summary>
        /// Category id, tag id or comma-separated news ids, as the filter type says
        /// </summary>
        public string Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public int ItemsCount
        {
            get { return _ItemsCount; }
            set { _ItemsCount = value; }
        }
        #endregion // Public Propeties
    }
}

/*
 * Describes one data filter: its kind, taken from DataFilterController.FILTER, the module it
 * belongs to, a free-form data string and an item count. The properties only store values.
 */
using System.Web;
using viBlog.Controllers;

namespace viBlog.Classes
{
    public class viBlogDataFilter
    {
        private int _FilterId;
        private DataFilterController.FILTER _FilterType;
        private int _ModuleId;
        private string _Data;
        private int _ItemsCount;

        public viBlogDataFilter() { }
        /// <summary>
        /// Copies only FilterType, Data and ItemsCount, so the new filter starts with FilterId and
        /// ModuleId at 0. Passing null throws a NullReferenceException when FilterType is read.
        /// </summary>
        public viBlogDataFilter(viBlogDataFilter copied)
        {
            this.FilterType = copied.FilterType;
            this.Data = copied.Data;
            this.ItemsCount = copied.ItemsCount;
        }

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
    }
}

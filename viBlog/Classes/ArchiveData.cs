/*
 * Holds one month of the blog's post archive: its year, its month number and the month's name, as
 * three plain properties that callers fill in and read.
 */
namespace viBlog.Classes
{
    /// <summary>
    /// One month of the post archive.
    /// </summary>
    public class ArchiveData
    {
        private int _Year;
        private int _Month;
        private string _MonthName;

        public int Year
        {
            get { return _Year; }
            set { _Year = value; }
        }

        public int Month
        {
            get { return _Month; }
            set { _Month = value; }
        }

        public string MonthName
        {
            get { return _MonthName; }
            set { _MonthName = value; }
        }
    }
}

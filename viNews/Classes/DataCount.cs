namespace viNews.Classes
{
	/// <summary>
	/// Number of items associated with a piece of data.
	/// </summary>
	public class DataCount
	{

		#region "Private Variables"
		/// <summary>
		/// Plain holder pairing an item id with how many entries belong to it; neither value is
		/// checked.
		/// </summary>
		private int _DataId;
		private int _Count;
		#endregion

		#region "Public Properties"
		/// <summary>
		/// Unique identifier for the data.
		/// </summary>
		public int DataId
		{
			get { return _DataId; }
			set { _DataId = value; }
		}
		/// <summary>
		/// Number of items for the data
		/// </summary>
		public int Count
		{
			get { return _Count; }
			set { _Count = value; }
		}
		#endregion
	}
}

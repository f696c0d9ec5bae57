using System;
using System.Collections;
using System.Windows.Forms;

namespace ProfileTool
{
	/// <summary>
	/// Compares list view items by the text of one column
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		private int sortColumn = 0;
		private SortOrder order = SortOrder.None;

		/// <summary>
		/// The column to sort by
		/// </summary>
		public int SortColumn
		{
			get { return sortColumn; }
			set { sortColumn = value; }
		}

		/// <summary>
		/// The sort direction; None keeps the order the items were added in
		/// </summary>
		public SortOrder Order
		{
			get { return order; }
			set { order = value; }
		}

		/// <summary>
		/// Compare two list view items by the text of the sort column
		/// </summary>
		public int Compare(object x, object y)
		{
			if (order == SortOrder.None)
				return 0;

			ListViewItem itemX = (ListViewItem)x;
			ListViewItem itemY = (ListViewItem)y;
			int result = String.Compare(itemX.SubItems[sortColumn].Text, itemY.SubItems[sortColumn].Text);

			if (order == SortOrder.Descending)
				return -result;

			return result;
		}
	}
}

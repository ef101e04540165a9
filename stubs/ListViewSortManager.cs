// Stand-in for the outside list-view sorting component (ListViewSortManager and its column
// sorters), which no package registry serves. Written from its callers in src/.
using System;
using System.Collections;
using System.Windows.Forms;

namespace Adressbook
{
	/// <summary>
	/// Sorts a ListView by the text of one column, with one sorter type per column position.
	/// A click on a column header sorts by that column; sorting the same column again reverses.
	/// The manager stays set as the item sorter, so rows added later keep the order.
	/// </summary>
	public class ListViewSortManager : IComparer
	{
		private ListView listView;
		private Type[] columnSorters;
		private IComparer sorter;
		private int column = -1;
		private bool descending;

		public ListViewSortManager(ListView listView, Type[] columnSorters)
		{
			this.listView = listView;
			this.columnSorters = columnSorters;
			listView.ColumnClick += new ColumnClickEventHandler(ColumnClicked);
		}

		public void Sort(int column)
		{
			descending = column == this.column && !descending;
			this.column = column;
			sorter = (IComparer)Activator.CreateInstance(columnSorters[column]);
			listView.ListViewItemSorter = this;
			listView.Sort();
		}

		private void ColumnClicked(object sender, ColumnClickEventArgs e)
		{
			Sort(e.Column);
		}

		public int Compare(object x, object y)
		{
			int result = sorter.Compare(CellText((ListViewItem)x), CellText((ListViewItem)y));
			return descending ? -result : result;
		}

		// A column hidden after sorting leaves rows without that cell; they compare as empty.
		private string CellText(ListViewItem item)
		{
			return column < item.SubItems.Count ? item.SubItems[column].Text : "";
		}
	}

	public class ListViewTextCaseInsensitiveSort : IComparer
	{
		public int Compare(object x, object y)
		{
			return String.Compare((string)x, (string)y, true);
		}
	}

	public class ListViewDateSort : IComparer
	{
		public int Compare(object x, object y)
		{
			return DateTime.Compare(ToDate((string)x), ToDate((string)y));
		}

		// An empty birthday cell sorts before every date.
		private DateTime ToDate(string text)
		{
			DateTime date;
			DateTime.TryParse(text, out date);
			return date;
		}
	}

	public class ListViewInt32Sort : IComparer
	{
		public int Compare(object x, object y)
		{
			return Int32.Parse((string)x).CompareTo(Int32.Parse((string)y));
		}
	}
}

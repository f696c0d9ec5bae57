/*
 * Drives the running profile form through App to check what its list view shows for each profile
 * and how clicks on a column header reorder the rows.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace ProfileTool.Tests
{
	public class ListTests
	{
		[Fact]
		public void ListsEveryProfileWithItsSize()
		{
			using (App app = new App())
			{
				string mandatory = app.AddProfile("kiosk", 1, null, -1);
				string roaming = app.AddProfile("alice", 0, @"\\server\alice", 1);
				string local = app.AddProfile("bob", 0x10, @"\\server\bob", 0);
				app.Start();

				Assert.Equal(3, app.Run(delegate { return app.Field<ListView>("profileListView").Items.Count; }));
				// Flat triples of a SID and the expected texts of sub-items 2 and 3, so the loop
				// steps by three and reads one triple per profile; for example, the roaming
				// profile expects "Roaming" then "Local".
				string[] expected = { mandatory, "Mandatory", "Mandatory", roaming, "Roaming", "Local", local, "Local", "Roaming" };
				for (int i = 0; i < expected.Length; i += 3)
				{
					ListViewItem row = app.Row(expected[i]);
					Assert.Equal(expected[i], row.Text);
					Assert.Equal(expected[i + 1], row.SubItems[2].Text);
					Assert.Equal(expected[i + 2], row.SubItems[3].Text);
					// Column 4 is expected to show today's date in the short format of the current
					// culture.
					Assert.Equal(DateTime.Now.ToShortDateString(), row.SubItems[4].Text);
					// The size column is polled rather than read once, because it is filled in
					// after the row first appears; every profile here is expected to reach "1000
					// bytes".
					App.WaitUntil(delegate { return app.Row(expected[i]).SubItems[1].Text == "1000 bytes"; });
				}
			}
		}

		[Fact]
		public void ColumnClickSortsAndSecondClickReverses()
		{
			using (App app = new App())
			{
				app.AddProfile("b", 0, null, -1);
				app.AddProfile("a", 0, null, -1);
				app.AddProfile("c", 0, null, -1);
				app.Start();

				Func<string> order = delegate
				{
					return (string)app.Run(delegate
					{
						string s = "";
						foreach (ListViewItem item in app.Field<ListView>("profileListView").Items)
							s += item.SubItems[5].Text.Substring(app.Root.Length + 1);
						return s;
					});
				};
				// The first click on column 5 sorts it ascending and the second reverses it.
				app.ClickColumn(5);
				Assert.Equal("abc", order());
				app.ClickColumn(5);
				Assert.Equal("cba", order());
			}
		}
	}
}

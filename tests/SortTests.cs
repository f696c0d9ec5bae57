using System;
using System.Collections;
using System.IO;
using Xunit;

namespace ProfileTool.Tests
{
	public class SortTests
	{
		[Fact]
		public void RowsKeepTheirProfileAfterASort()
		{
			using (App app = new App())
			{
				string backup = app.AddProfile("backup", 0, @"\\server\backup", 0);
				string local = app.AddProfile("local", 0, null, -1);
				File.WriteAllText(Path.Combine(app.Root, "backup", "big.txt"), new string('z', 1000));
				app.Start();

				// Reload and sort in one turn of the UI thread, while the sizes are still being
				// counted, and leave the rows in another order than ProfileList.
				app.Run(delegate
				{
					app.Form.LoadProfileList();
					app.Form.DisplayProfileList();
					app.ClickColumn(5);
					if (((Profile)app.Field<ArrayList>("ProfileList")[0]).SID == app.Row(backup).SubItems[6].Text
						== (app.Row(backup).Index == 0))
						app.ClickColumn(5);
					return null;
				});
				App.WaitUntil(delegate { return app.Row(backup).SubItems[1].Text == "1.95 KB" && app.Row(local).SubItems[1].Text == "1000 bytes"; });

				app.Click("menuLoadHive", backup);
				Assert.Equal("1011", JobTests.RightClick(app, backup));
				Assert.Equal("1000", JobTests.RightClick(app, local));
				foreach (Profile p in app.Field<ArrayList>("ProfileList"))
					Assert.Equal(p.SID == backup, p.IsHiveLoaded);
				app.Click("menuUnloadHive", backup);
			}
		}
	}
}

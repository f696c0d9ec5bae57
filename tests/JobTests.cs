/*
 * Drives the running main window through App to check its profile jobs: each test adds profiles to
 * the temporary ProfileList, starts the program, then posts menu clicks and answers the dialogs
 * they open. Because clicks are posted, each check waits on the row, registry key or folder
 * instead of reading at once.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ProfileTool.Tests
{
	public class JobTests
	{
		/// <summary>
		/// Right-click a row and return whether it is selected and the menu items
		/// roaming-to-local, local-to-roaming and unload hive are enabled, as 0s and 1s
		/// </summary>
		internal static string RightClick(App app, string sid)
		{
			ListView list = app.Field<ListView>("profileListView");
			Rectangle bounds = (Rectangle)app.Run(delegate { return app.Row(sid).Bounds; });
			// Posted rather than invoked so this thread is not held while the menu is up; the Run
			// below then reaches the UI thread while the menu shows.
			app.Form.BeginInvoke(new MethodInvoker(delegate
			{
				// OnMouseDown is protected, so reflection calls it; a point 5 right and 2 down
				// from the row's corner lies inside that row.
				typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list,
					new object[] { new MouseEventArgs(MouseButtons.Right, 1, bounds.X + 5, bounds.Y + 2, 0) });
			}));
			// This runs while the context menu shows; then it closes the menu.
			return (string)app.Run(delegate
			{
				ContextMenu menu = app.Field<ContextMenu>("contextMenu1");
				menu.GetType().GetMethod("Hide", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, null);
				return (app.Row(sid).Selected ? "1" : "0") + (app.Field<MenuItem>("menuChangeRoamingLocal").Enabled ? "1" : "0")
					+ (app.Field<MenuItem>("menuChangeLocalRoaming").Enabled ? "1" : "0")
					+ (app.Field<MenuItem>("menuUnloadHive").Enabled ? "1" : "0");
			});
		}

		[Fact]
		public void RightClickSelectsTheRowAndEnablesTheTypeChanges()
		{
			using (App app = new App())
			{
				string roaming = app.AddProfile("roaming", 0, @"\\server\r", 1);
				string backup = app.AddProfile("backup", 0, @"\\server\b", 0);
				string local = app.AddProfile("local", 0, null, -1);
				app.Start();

				// Digits are selected, roaming-to-local, local-to-roaming, unload hive:
				// UserPreference 1 enables only roaming-to-local, 0 with a CentralProfile only
				// local-to-roaming, and no CentralProfile neither; unload hive stays off for all
				// three.
				Assert.Equal("1100", RightClick(app, roaming));
				Assert.Equal("1010", RightClick(app, backup));
				Assert.Equal("1000", RightClick(app, local));
			}
		}

		[Fact]
		public void RenameDirectoryMovesTheFolder()
		{
			using (App app = new App())
			{
				string sid = app.AddProfile("old", 0, null, -1);
				app.AddProfile("taken", 0, null, -1);
				string old = Path.Combine(app.Root, "old"), taken = Path.Combine(app.Root, "taken"), moved = Path.Combine(app.Root, "new");
				app.Start();

				app.Click("menuRenameDirectory", sid);
				// The entry dialog's first control, its text box, is expected to come prefilled
				// with the current folder.
				Assert.Equal(old, app.WaitForDialog(null).Controls[0].Text);
				app.Answer(null, moved, "Cancel");
				app.Click("menuRenameDirectory", sid);
				app.Answer(null, taken, "OK");
				// The message box has an empty title and Answer returns its text; afterwards the
				// folder and ProfileImagePath must be unchanged.
				Assert.Equal("Cannot rename to " + taken + "; that directory exists.", app.Answer("", null, "OK"));
				Assert.True(Directory.Exists(old));
				Assert.Equal(old, App.ProfileKey(sid).GetValue("ProfileImagePath"));

				app.Click("menuRenameDirectory", sid);
				app.Answer(null, moved, "OK");
				// The rename is posted, so this waits for column 5, the path, to show the new
				// folder before checking disk and registry.
				App.WaitUntil(delegate { return app.Row(sid).SubItems[5].Text == moved; });
				Assert.False(Directory.Exists(old));
				Assert.True(File.Exists(Path.Combine(moved, "ntuser.dat")));
				Assert.Equal(moved, App.ProfileKey(sid).GetValue("ProfileImagePath"));
			}
		}

		[Fact]
		public void DeleteRemovesTheEntryAndTheFolderOnlyOnYes()
		{
			using (App app = new App())
			{
				string registryOnly = app.AddProfile("registry", 0, null, -1);
				string yes = app.AddProfile("yes", 0, null, -1);
				string no = app.AddProfile("no", 0, null, -1);
				app.Start();

				app.Click("menuDeleteFromRegistryOnly", registryOnly);
				App.WaitUntil(delegate { return app.Row(registryOnly) == null; });
				// Only the disk delete asks; Yes must remove the folder, while No must still drop
				// the registry entry and row but keep the folder.
				app.Click("menuDeleteFromRegistryAndDisk", yes);
				Assert.Equal("Are you sure you want to delete " + Path.Combine(app.Root, "yes") + "?", app.Answer("Confirm delete", null, "Yes"));
				App.WaitUntil(delegate { return !Directory.Exists(Path.Combine(app.Root, "yes")); });
				app.Click("menuDeleteFromRegistryAndDisk", no);
				app.Answer("Confirm delete", null, "No");
				App.WaitUntil(delegate { return app.Row(no) == null; });

				Assert.Equal(0, app.Run(delegate { return app.Field<ListView>("profileListView").Items.Count; }));
				Assert.Null(App.ProfileKey(registryOnly));
				Assert.Null(App.ProfileKey(yes));
				Assert.Null(App.ProfileKey(no));
				Assert.True(Directory.Exists(Path.Combine(app.Root, "registry")));
				Assert.True(Directory.Exists(Path.Combine(app.Root, "no")));
			}
		}

		[Fact]
		public void ChangeRoamingToLocalAndBack()
		{
			using (App app = new App())
			{
				string sid = app.AddProfile("roaming", 0, @"\\server\r", 1);
				app.Start();

				app.Click("menuChangeRoamingLocal", sid);
				// Column 2 shows the type; the switch is expected to write UserPreference 0 for
				// local and 1 for roaming.
				App.WaitUntil(delegate { return app.Row(sid).SubItems[2].Text == "Local"; });
				Assert.Equal(0, App.ProfileKey(sid).GetValue("UserPreference"));
				app.Click("menuChangeLocalRoaming", sid);
				App.WaitUntil(delegate { return app.Row(sid).SubItems[2].Text == "Roaming"; });
				Assert.Equal(1, App.ProfileKey(sid).GetValue("UserPreference"));
			}
		}

		[Fact]
		public void AboutShowsTheVersionAndExitEndsTheProgram()
		{
			using (App app = new App())
			{
				app.AddProfile("first", 0, null, -1);
				app.AddProfile("second", 0, null, -1);
				app.Start();

				app.Form.BeginInvoke(new MethodInvoker(app.Field<MenuItem>("menuHelpAbout").PerformClick));
				Form about = app.WaitForDialog("About ProfileTool");
				// Controls[1] is the version label, the second control the about box adds.
				Assert.Equal("Version " + typeof(ptMainDialog).Assembly.GetName().Version, about.Controls[1].Text);
				app.Answer("About ProfileTool", null, "OK");

				// Exit while the sizes are still being counted: their thread waits for this turn of
				// the UI thread, must not keep the program alive, and must end without its window.
				Thread sizing = null;
				Assert.True((bool)app.Run(delegate
				{
					// DisplayProfileList is expected to start a new FillSizesThread, so the field
					// is read after it, in the same UI turn as the exit click.
					app.Form.DisplayProfileList();
					sizing = app.Field<Thread>("FillSizesThread");
					app.Field<MenuItem>("menuItemProfileExit").PerformClick();
					return sizing.IsBackground;
				}));
				App.WaitUntil(delegate { return app.Form.IsDisposed; });
				// Once the window is disposed, the sizing thread must end within five seconds.
				Assert.True(sizing.Join(5000));
			}
		}
	}
}

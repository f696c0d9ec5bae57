/*
 * Exercises the change-owner and hive menus of the running form through App, answering each dialog
 * by its title and button. Every test adds profiles, starts the form, then clicks a menu item for
 * one row's SID. Results are checked in the list view, in the profile registry keys, in the
 * subkeys of HKEY_USERS, and in the text of the file that WIN32SECURITY_STORE names.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ProfileTool.Tests
{
	public class OwnerTests
	{
		/// <summary>
		/// SID that the list shows as BUILTIN\Users, as the assertion after the first owner change
		/// confirms.
		/// </summary>
		private const string Users = "S-1-5-32-545";

		[Fact]
		public void ChangeOwnerMovesTheProfileToTheNewAccount()
		{
			using (App app = new App())
			{
				string first = app.AddProfile("first", 0, null, -1);
				string second = app.AddProfile("second", 0, null, -1);
				app.Start();

				app.Click("menuChangeProfileOwner", first);
				app.Answer("Select User", "WinNT://WORKGROUP/BUILTIN/Users", "OK");
				App.WaitFor(delegate { return app.Row(Users); });
				Assert.Equal("BUILTIN\\Users", app.Row(Users).Text);
				Assert.Equal(Path.Combine(app.Root, "first"), app.Row(Users).SubItems[5].Text);
				// The old SID loses its profile key and has no hive loaded, while the store gains
				// a line for the folder and the new SID.
				Assert.Null(App.ProfileKey(first));
				Assert.False(HiveKey(first));
				Assert.Contains(Path.Combine(app.Root, "first") + "\t" + Users + " 1f01ff 3",
					AclStore());

				// The new owner has a profile now: both questions come, and Yes does what they say.
				app.Click("menuChangeProfileOwner", second);
				app.Answer("Select User", "LDAP://dc1/CN=Users,CN=Builtin,DC=example,DC=com", "OK");
				Assert.Contains("can no longer use the profile", app.Answer("ProfileTool", null, "Yes"));
				Assert.Contains("Delete the old profile data", app.Answer("ProfileTool", null, "Yes"));
				App.WaitUntil(delegate { return app.Row(second) == null; });
				Assert.Equal(Path.Combine(app.Root, "second"), app.Row(Users).SubItems[5].Text);
				Assert.False(Directory.Exists(Path.Combine(app.Root, "first")));
				// Only the main form is left open, so every dialog the change raised was closed.
				Assert.Equal(1, app.Run(delegate { return Application.OpenForms.Count; }));
			}
		}

		[Fact]
		public void ChangeOwnerErrorsChangeNothing()
		{
			using (App app = new App())
			{
				string sid = app.AddProfile("owner", 0, null, -1);
				// A profile key for Users whose path is app.Root gives the list a Users row, which
				// the "already owns" case below clicks.
				RegistryKey key = Registry.LocalMachine.CreateSubKey(App.ProfileListPath + "\\" + Users);
				key.SetValue("ProfileImagePath", app.Root);
				key.SetValue("State", 0);
				key.Close();
				app.Start();

				app.Click("menuChangeProfileOwner", sid);
				// Cancel shows no message, so the next Answer waits for the dialog of the
				// unresolvable account.
				app.Answer("Select User", "WinNT://WORKGROUP/BUILTIN/Users", "Cancel");
				app.Click("menuChangeProfileOwner", sid);
				app.Answer("Select User", "WinNT://WORKGROUP/PC/nobody-here", "OK");
				Assert.StartsWith("Could not resolve PC\\nobody-here.\nException:", app.Answer("", null, "OK"));
				app.Click("menuChangeProfileOwner", Users);
				app.Answer("Select User", "WinNT://WORKGROUP/BUILTIN/Users", "OK");
				Assert.StartsWith("This user already owns this profile.", app.Answer("ProfileTool", null, "OK"));
				// A registry permission that can't be written stops the change at once.
				string store = Environment.GetEnvironmentVariable("WIN32SECURITY_STORE");
				// Pointing the store at a directory makes writing to it fail; the variable is
				// restored before the assertion, so a failed assert cannot leave it changed.
				Environment.SetEnvironmentVariable("WIN32SECURITY_STORE", app.Root);
				app.Click("menuChangeProfileOwner", sid);
				app.Answer("Select User", "WinNT://WORKGROUP/BUILTIN/Users", "OK");
				app.Answer("ProfileTool", null, "Yes");
				string failed = app.Answer("", null, "OK");
				Environment.SetEnvironmentVariable("WIN32SECURITY_STORE", store);
				Assert.StartsWith("Profile renaming failed: System.UnauthorizedAccessException", failed);

				// After the failure the profile key is still there and the store holds no line for
				// the folder.
				Assert.NotNull(App.ProfileKey(sid));
				Assert.DoesNotContain(app.Root, AclStore());
			}
		}

		[Fact]
		public void DebugMenuLoadsTheHiveAndAddsOneFolderPermission()
		{
			using (App app = new App())
			{
				string sid = app.AddProfile("hive", 0, null, -1);
				app.Start();

				app.Click("menuLoadHive", sid);
				App.WaitUntil(delegate { return HiveKey(sid); });
				// The two OK answers and the Cancel together must still leave a store line for the
				// folder that ends in a newline.
				foreach (string button in new string[] { "OK", "OK", "Cancel" })
				{
					app.Click("menuAddFolderPermission", sid);
					app.Answer("Select User", "WinNT://WORKGROUP/BUILTIN/Users", button);
				}
				Assert.Contains(Path.Combine(app.Root, "hive") + "\t" + Users + " 1f01ff 3\n",
					AclStore());
				app.Click("menuUnloadHive", sid);
				App.WaitUntil(delegate { return !HiveKey(sid); });
			}
		}

		/// <summary>
		/// The text of the ACL stand-in's store
		/// </summary>
		private static string AclStore()
		{
			return File.ReadAllText(Environment.GetEnvironmentVariable("WIN32SECURITY_STORE"));
		}

		/// <summary>
		/// True when HKEY_USERS has a subkey with this name; the key is closed before the result is
		/// returned.
		/// </summary>
		private static bool HiveKey(string name)
		{
			RegistryKey key = Registry.Users.OpenSubKey(name);
			if (key != null)
				key.Close();
			return key != null;
		}
	}
}

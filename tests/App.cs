using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProfileTool.Tests
{
	/// <summary>
	/// Starts ProfileTool through its Main on a UI thread of its own, over a temp registry whose
	/// ProfileList holds the profiles a test adds, with their folders in a temp folder
	/// </summary>
	public class App : IDisposable
	{
		public const string ProfileListPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
		public readonly string Root = Path.Combine(Path.GetTempPath(), "pt-" + Guid.NewGuid().ToString("N"));
		public ptMainDialog Form;
		private Thread ui;

		static App()
		{
			string temp = Path.Combine(Path.GetTempPath(), "pt-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(temp, "registry"));
			Environment.SetEnvironmentVariable("WIN32SECURITY_STORE", Path.Combine(temp, "acl.txt"));
			Directory.CreateDirectory(temp);
			File.WriteAllText(Path.Combine(temp, "acl.txt"), "");
		}

		public App()
		{
			Directory.CreateDirectory(Root);
			Registry.LocalMachine.CreateSubKey(ProfileListPath).Close();
			Registry.LocalMachine.DeleteSubKeyTree(ProfileListPath);
			Registry.LocalMachine.CreateSubKey(ProfileListPath).Close();
		}

		/// <summary>
		/// Add a profile folder of 1000 bytes and its ProfileList key; returns its SID
		/// </summary>
		public string AddProfile(string name, int state, string centralProfile, int userPreference)
		{
			string sid = "S-1-5-21-1-2-3-" + (1000 + Directory.GetDirectories(Root).Length);
			string path = Path.Combine(Root, name);
			Directory.CreateDirectory(path);
			File.WriteAllText(Path.Combine(path, "ntuser.dat"), new string('x', 600));
			File.WriteAllText(Path.Combine(path, "ntuser.ini"), new string('y', 400));

			RegistryKey key = Registry.LocalMachine.CreateSubKey(ProfileListPath + "\\" + sid);
			key.SetValue("ProfileImagePath", path);
			key.SetValue("State", state);
			if (centralProfile != null)
				key.SetValue("CentralProfile", centralProfile);
			if (userPreference >= 0)
				key.SetValue("UserPreference", userPreference);
			key.Close();
			return sid;
		}

		/// <summary>
		/// Run Main as the program does and wait for its window
		/// </summary>
		public void Start()
		{
			ui = new Thread(delegate()
			{
				typeof(ptMainDialog).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			});
			// Mono's Exit can post its quit message to another thread's queue once the window
			// is gone, which leaves this loop idle; so the thread must not keep the test run alive.
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			Form = (ptMainDialog)WaitFor(delegate { return FindForm(typeof(ptMainDialog)); });
		}

		/// <summary>
		/// Poll until the function returns non-null, for at most ten seconds
		/// </summary>
		public static object WaitFor(Func<object> found)
		{
			for (int i = 0; i < 200; i++)
			{
				object result = found();
				if (result != null)
					return result;
				Thread.Sleep(50);
			}
			throw new TimeoutException();
		}

		/// <summary>
		/// Poll until the condition holds, for at most ten seconds
		/// </summary>
		public static void WaitUntil(Func<bool> condition)
		{
			WaitFor(delegate { return condition() ? "" : null; });
		}

		/// <summary>
		/// Run code on the UI thread and return its result
		/// </summary>
		public object Run(Func<object> code)
		{
			return Form.Invoke(code);
		}

		/// <summary>
		/// A private field of the main window, such as a menu item
		/// </summary>
		public T Field<T>(string name)
		{
			return (T)typeof(ptMainDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
		}

		/// <summary>
		/// Select the row of a SID and click a menu item, without waiting for the dialogs it opens
		/// </summary>
		public void Click(string menuItem, string sid)
		{
			Run(delegate { Row(sid).Selected = true; return null; });
			Form.BeginInvoke(new MethodInvoker(Field<MenuItem>(menuItem).PerformClick));
		}

		/// <summary>
		/// Click a column header of the list
		/// </summary>
		public void ClickColumn(int column)
		{
			Run(delegate
			{
				typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(Field<ListView>("profileListView"), new object[] { new ColumnClickEventArgs(column) });
				return null;
			});
		}

		/// <summary>
		/// The list view row of a SID, or null
		/// </summary>
		public ListViewItem Row(string sid)
		{
			return (ListViewItem)Run(delegate
			{
				foreach (ListViewItem item in Field<ListView>("profileListView").Items)
					if (item.SubItems[6].Text == sid)
						return item;
				return null;
			});
		}

		/// <summary>
		/// Wait for an open window of a type other than the main one, or with a title
		/// </summary>
		public Form WaitForDialog(string title)
		{
			return (Form)WaitFor(delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f != Form && f.Visible && (title == null || f.Text == title))
						return f;
				return null;
			});
		}

		private static Form FindForm(Type type)
		{
			foreach (Form f in Application.OpenForms)
				if (f.GetType() == type && f.Visible)
					return f;
			return null;
		}

		/// <summary>
		/// Wait for a dialog, put text into its text box if given, and press one of its buttons
		/// </summary>
		public string Answer(string title, string text, string button)
		{
			Form dialog = WaitForDialog(title);
			string shown = (string)dialog.Invoke(new Func<object>(delegate
			{
				// Mono's message box draws its text itself and keeps it in this field.
				FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
				string displayed = message != null ? (string)message.GetValue(dialog) : "";
				foreach (Control c in dialog.Controls)
					if (c is TextBox && text != null)
						c.Text = text;
				foreach (Control c in dialog.Controls)
					if (c is Button && c.Text.Replace("&", "") == button)
						((Button)c).PerformClick();
				return displayed;
			}));
			// Once the dialog is gone, the code that showed it has run on.
			WaitUntil(delegate { return !dialog.Visible; });
			return shown;
		}

		/// <summary>
		/// The registry key of a profile, or null
		/// </summary>
		public static RegistryKey ProfileKey(string sid)
		{
			return Registry.LocalMachine.OpenSubKey(ProfileListPath + "\\" + sid);
		}

		public void Dispose()
		{
			if (ui != null && ui.IsAlive)
				Form.BeginInvoke(new MethodInvoker(Application.Exit));
			if (ui != null)
				ui.Join(3000);
			Directory.Delete(Root, true);
		}
	}
}

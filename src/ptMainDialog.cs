using System;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Security.Principal;
using Microsoft.Win32.Security;

namespace ProfileTool
{
	public class ptMainDialog : System.Windows.Forms.Form
	{

		private ArrayList ProfileList;
		private Thread FillSizesThread;
		private delegate void FillSizesCallback(Profile p, string text);
		private ListViewColumnSorter lvwColumnSorter;

		private const uint HKEY_USERS = 0x80000003;

		#region MainDialog
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ListView profileListView;
		private System.Windows.Forms.MenuItem menuItemProfileExit;
		private System.Windows.Forms.MenuItem menuChangeProfileOwner;
		private System.Windows.Forms.MenuItem menuRenameDirectory;
		private System.Windows.Forms.MenuItem menuDeleteProfile;
		private System.Windows.Forms.MenuItem menuDeleteFromRegistryOnly;
		private System.Windows.Forms.MenuItem menuDeleteFromRegistryAndDisk;
		private System.Windows.Forms.MenuItem menuLoadHive;
		private System.Windows.Forms.MenuItem menuAddRegistryPermission;
		private System.Windows.Forms.MenuItem menuRemoveRegistryPermission;
		private System.Windows.Forms.MenuItem menuAddFolderPermission;
		private System.Windows.Forms.MenuItem menuRemoveOwnerPermission;
		private System.Windows.Forms.MenuItem menuUnloadHive;
		private System.Windows.Forms.StatusBar ptFormStatusBar;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuProfile;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuHelpUsing;
		private System.Windows.Forms.MenuItem menuHelpAbout;
		private System.Windows.Forms.MenuItem menuDebug;
		private System.Windows.Forms.MenuItem menuChangeRoamingLocal;
		private System.Windows.Forms.MenuItem menuChangeLocalRoaming;

		#endregion

		private System.ComponentModel.Container components = null;

		#region MainDialogProcedures

		/// <summary>
		/// Default constructor
		/// </summary>
		public ptMainDialog()
		{
			System.Console.WriteLine("ProfileTool "+
				System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() +
				" initializing.");

			InitializeComponent();
			HideDebugOptionsInReleaseMode();
			LoadProfileList();
			DisplayProfileList();
		}

		/// <summary>
		/// Hide debug options in release mode
		/// </summary>
		private void HideDebugOptionsInReleaseMode()
		{
			// hide the debug options
			menuDebug.Visible = false;
		}

		/// <summary>
		/// Clean up resources
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ptMainDialog));
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuChangeProfileOwner = new System.Windows.Forms.MenuItem();
			this.menuRenameDirectory = new System.Windows.Forms.MenuItem();
			this.menuDeleteProfile = new System.Windows.Forms.MenuItem();
			this.menuDeleteFromRegistryOnly = new System.Windows.Forms.MenuItem();
			this.menuDeleteFromRegistryAndDisk = new System.Windows.Forms.MenuItem();
			this.menuChangeRoamingLocal = new System.Windows.Forms.MenuItem();
			this.menuChangeLocalRoaming = new System.Windows.Forms.MenuItem();
			this.menuDebug = new System.Windows.Forms.MenuItem();
			this.menuLoadHive = new System.Windows.Forms.MenuItem();
			this.menuRemoveRegistryPermission = new System.Windows.Forms.MenuItem();
			this.menuAddRegistryPermission = new System.Windows.Forms.MenuItem();
			this.menuRemoveOwnerPermission = new System.Windows.Forms.MenuItem();
			this.menuAddFolderPermission = new System.Windows.Forms.MenuItem();
			this.menuUnloadHive = new System.Windows.Forms.MenuItem();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuProfile = new System.Windows.Forms.MenuItem();
			this.menuItemProfileExit = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuHelpUsing = new System.Windows.Forms.MenuItem();
			this.menuHelpAbout = new System.Windows.Forms.MenuItem();
			this.profileListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.ptFormStatusBar = new System.Windows.Forms.StatusBar();
			this.SuspendLayout();
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuChangeProfileOwner,
																						 this.menuRenameDirectory,
																						 this.menuDeleteProfile,
																						 this.menuChangeRoamingLocal,
																						 this.menuChangeLocalRoaming,
																						 this.menuDebug});
			this.menuChangeProfileOwner.Index = 0;
			this.menuChangeProfileOwner.Text = "Change profile owner";
			this.menuChangeProfileOwner.Click += new System.EventHandler(this.menuChangeProfileOwner_Click);
			this.menuRenameDirectory.Index = 1;
			this.menuRenameDirectory.Text = "Rename directory";
			this.menuRenameDirectory.Click += new System.EventHandler(this.menuRenameDirectory_Click);
			this.menuDeleteProfile.Index = 2;
			this.menuDeleteProfile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.menuDeleteFromRegistryOnly,
																							  this.menuDeleteFromRegistryAndDisk});
			this.menuDeleteProfile.Text = "Delete this profile";
			this.menuDeleteFromRegistryOnly.Index = 0;
			this.menuDeleteFromRegistryOnly.Text = "Delete from registry only";
			this.menuDeleteFromRegistryOnly.Click += new System.EventHandler(this.menuDeleteFromRegistryOnly_Click);
			this.menuDeleteFromRegistryAndDisk.Index = 1;
			this.menuDeleteFromRegistryAndDisk.Text = "Delete from registry and disk";
			this.menuDeleteFromRegistryAndDisk.Click += new System.EventHandler(this.menuDeleteFromRegistryAndDisk_Click);
			this.menuChangeRoamingLocal.Index = 3;
			this.menuChangeRoamingLocal.Text = "Change from roaming to local";
			this.menuChangeRoamingLocal.Click += new System.EventHandler(this.menuChangeRoamingLocal_Click);
			this.menuChangeLocalRoaming.Index = 4;
			this.menuChangeLocalRoaming.Text = "Change from local to roaming";
			this.menuChangeLocalRoaming.Click += new System.EventHandler(this.menuChangeLocalRoaming_Click);
			this.menuDebug.Index = 5;
			this.menuDebug.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuLoadHive,
																					   this.menuRemoveRegistryPermission,
																					   this.menuAddRegistryPermission,
																					   this.menuRemoveOwnerPermission,
																					   this.menuAddFolderPermission,
																					   this.menuUnloadHive});
			this.menuDebug.Text = "Debug";
			this.menuLoadHive.Index = 0;
			this.menuLoadHive.Text = "Load profile to HKEY_USERS";
			this.menuLoadHive.Click += new System.EventHandler(this.menuLoadHive_Click);
			this.menuRemoveRegistryPermission.Enabled = false;
			this.menuRemoveRegistryPermission.Index = 1;
			this.menuRemoveRegistryPermission.Text = "Remove owner registry permission";
			this.menuRemoveRegistryPermission.Click += new System.EventHandler(this.menuRemoveRegistryPermission_Click);
			this.menuAddRegistryPermission.Enabled = false;
			this.menuAddRegistryPermission.Index = 2;
			this.menuAddRegistryPermission.Text = "Add registry permission";
			this.menuAddRegistryPermission.Click += new System.EventHandler(this.menuAddRegistryPermission_Click);
			this.menuRemoveOwnerPermission.Index = 3;
			this.menuRemoveOwnerPermission.Text = "Remove owner folder permission";
			this.menuRemoveOwnerPermission.Click += new System.EventHandler(this.menuRemoveOwnerPermission_Click);
			this.menuAddFolderPermission.Index = 4;
			this.menuAddFolderPermission.Text = "Add folder permission";
			this.menuAddFolderPermission.Click += new System.EventHandler(this.menuAddFolderPermission_Click);
			this.menuUnloadHive.Enabled = false;
			this.menuUnloadHive.Index = 5;
			this.menuUnloadHive.Text = "Unload profile from registry";
			this.menuUnloadHive.Click += new System.EventHandler(this.menuUnloadHive_Click);
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuProfile,
																					  this.menuHelp});
			this.menuProfile.Index = 0;
			this.menuProfile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemProfileExit});
			this.menuProfile.Text = "&Profile";
			this.menuItemProfileExit.Index = 0;
			this.menuItemProfileExit.Text = "E&xit";
			this.menuItemProfileExit.Click += new System.EventHandler(this.menuItemProfileExit_Click);
			this.menuHelp.Index = 1;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuHelpUsing,
																					  this.menuHelpAbout});
			this.menuHelp.Text = "&Help";
			this.menuHelpUsing.Index = 0;
			this.menuHelpUsing.Text = "&Using";
			this.menuHelpUsing.Click += new System.EventHandler(this.menuHelpUsing_Click);
			this.menuHelpAbout.Index = 1;
			this.menuHelpAbout.Text = "&About";
			this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
			this.profileListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.columnHeader1,
																							  this.columnHeader2,
																							  this.columnHeader3,
																							  this.columnHeader4,
																							  this.columnHeader5,
																							  this.columnHeader6,
																							  this.columnHeader7});
			this.profileListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.profileListView.FullRowSelect = true;
			this.profileListView.Location = new System.Drawing.Point(0, 0);
			this.profileListView.MultiSelect = false;
			this.profileListView.Name = "profileListView";
			this.profileListView.Size = new System.Drawing.Size(720, 176);
			this.profileListView.TabIndex = 0;
			this.profileListView.View = System.Windows.Forms.View.Details;
			this.profileListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.profileListView_MouseDown);
			this.profileListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.profileListView_ColumnClick);
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 150;
			this.columnHeader2.Text = "Size";
			this.columnHeader2.Width = 75;
			this.columnHeader3.Text = "Type";
			this.columnHeader3.Width = 55;
			this.columnHeader4.Text = "Status";
			this.columnHeader4.Width = 50;
			this.columnHeader5.Text = "Modified";
			this.columnHeader5.Width = 80;
			this.columnHeader6.Text = "Path";
			this.columnHeader6.Width = 250;
			this.columnHeader7.Text = "SID";
			this.columnHeader7.Width = 300;
			this.ptFormStatusBar.Location = new System.Drawing.Point(0, 154);
			this.ptFormStatusBar.Name = "ptFormStatusBar";
			this.ptFormStatusBar.Size = new System.Drawing.Size(720, 22);
			this.ptFormStatusBar.TabIndex = 1;
			this.ptFormStatusBar.Text = "statusBar1";
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(720, 176);
			this.Controls.Add(this.ptFormStatusBar);
			this.Controls.Add(this.profileListView);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "ptMainDialog";
			this.Text = "ProfileTool";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Create main dialog and show it on the screen
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Everything below writes to HKLM, loads hives and changes ACLs, which needs
			// administrator rights.
			if (false == IsAdministrator)
			{
				System.Windows.Forms.MessageBox.Show("You must be an administrator to run ProfileTool.", "ProfileTool");
				System.Environment.Exit(255);
			}

			if (false == IsWindows2000Plus)
			{
				System.Windows.Forms.MessageBox.Show("ProfileTool requires Windows 2000 or greater.", "ProfileTool");
				System.Environment.Exit(255);
			}

			Application.EnableVisualStyles();
			Application.Run(new ptMainDialog());
		}

		/// <summary>
		/// Returns true if we're operating
		/// as an administrator or if we're
		/// operating on a Win9x box, where
		/// the concept of admin is unsupported
		/// </summary>
		static bool IsAdministrator
		{
			get
			{
				// SystemInformation.Secure is false on Win9x, which has no administrator role, so
				// the check passes there.
				if (SystemInformation.Secure)
				{
					WindowsIdentity wi = WindowsIdentity.GetCurrent();
					WindowsPrincipal wp = new WindowsPrincipal(wi);
					return wp.IsInRole(WindowsBuiltInRole.Administrator);
				}
				return true;
			}
		}

		static bool IsWindows2000Plus
		{
			get
			{
				OperatingSystem osinfo = System.Environment.OSVersion;
				Version os = osinfo.Version;
				// Major version 5 covers Windows 2000 and later. RegLoadKey, ACL editing and
				// object picking depend on NT.
				if (os.Major >= 5)
					return true;
				else
					return false;
			}
		}

		#endregion

		#region LoadList

		/// <summary>
		/// Enumerate the Profile keys in the registry
		/// and create a new ArrayList to store a collection of Profile() objects
		/// </summary>
		public void LoadProfileList()
		{
			ProfileList = new ArrayList();

			// Get the collection of Profiles
			RegistryKey profileListKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList");

			foreach (string profileKeyName in profileListKey.GetSubKeyNames())
			{
				// Only SID-shaped key names are kept. Short well-known SIDs of eight characters or
				// fewer, such as those of service accounts, are skipped.
				if (profileKeyName.Length > 8)
				{
					Profile p = new Profile(profileKeyName);
					RegistryKey profileKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + profileKeyName);

					// ProfileImagePath and State must exist. A subkey missing either one throws
					// here and aborts the whole load, since nothing catches it.
					p.Path = profileKey.GetValue("ProfileImagePath").ToString();
					// The modified date is taken from ntuser.ini in the profile folder. FileInfo
					// does not throw when the file is missing; LastWriteTime then reports a fixed
					// default date instead of failing.
					FileInfo pi = new FileInfo(p.Path + @"\ntuser.ini");
					p.Modified = pi.LastWriteTime;
					p.State = (int)profileKey.GetValue("State");

					try
					{
						// CentralProfile is absent for purely local profiles, so GetValue returns
						// null and ToString throws. The catch turns that into an empty roaming
						// path, which later code treats as "no roaming copy".
						p.RoamingPath = profileKey.GetValue("CentralProfile").ToString();
					}
					catch
					{
						p.RoamingPath = "";
					}

					// A missing UserPreference is read as -1, meaning not set. getType counts -1
					// as roaming whenever a roaming path exists.
					p.UserPreference = (int)profileKey.GetValue("UserPreference", -1);
					profileKey.Close();
					ProfileList.Add(p);
				}
			}
			profileListKey.Close();
		}

		/// <summary>
		/// Fill the list view with our collection of Profile() objects
		/// </summary>
		public void DisplayProfileList() 
		{ 
			// ListViewItemSorter
			lvwColumnSorter = new ListViewColumnSorter();
			this.profileListView.ListViewItemSorter = lvwColumnSorter;

			// clear the outer list view
			profileListView.Items.Clear();

			int index;

			foreach(Profile p in ProfileList)
			{
				profileListView.Items.Add(p.Username);
				// The new row is always last because the sorter is reset just before, so Count - 1
				// addresses it.
				index = this.profileListView.Items.Count - 1; // get an index for SubItems.Add()
				profileListView.Items[index].Tag = p; // each row carries its own profile
				profileListView.Items[index].SubItems.Add("Calculating..."); // see FillSizes()
				// Both the Type and Status columns are derived only from State, UserPreference and
				// CentralProfile as read by LoadProfileList.
				profileListView.Items[index].SubItems.Add(getType(p.State, p.UserPreference, p.RoamingPath));
				profileListView.Items[index].SubItems.Add(getStatus(p.State, p.RoamingPath));
				profileListView.Items[index].SubItems.Add(p.Modified.ToShortDateString());
				profileListView.Items[index].SubItems.Add(p.Path);
				profileListView.Items[index].SubItems.Add(p.SID);
			}

			// clear the status bar
			ptFormStatusBar.Text = "Ready.";

			// Measure the size of the directories
			FillSizesThread = new Thread(new ThreadStart(FillSizes));
			// Each reload starts another sizing thread and leaves the earlier one running. Both
			// walk ProfileList, which LoadProfileList replaces with a new ArrayList, so an older
			// thread keeps sizing the profiles it started with. A background thread does not keep
			// the program running once its window is closed.
			FillSizesThread.IsBackground = true;
			FillSizesThread.Start();
		}

		/// <summary>
		/// Return a string representation of the account type
		/// </summary>
		/// <returns>A string that represents the account type</returns>
		private string getType(int state, int pref, string path)
		{
			// Bit 0x1 of State marks a mandatory profile and wins over any roaming setting. For
			// example, a State of 0x11 shows as Mandatory.
			if ((state & 0x1) == 0x1)
				return "Mandatory";
			else 
				if (path.Length > 0)
				if ((pref == 1)||(pref == -1)) // 0 = local, 1 = roaming, -1 = not set
					return "Roaming";

			return "Local";
		}

		/// <summary>
		/// Return a string representation of the profile state
		/// </summary>
		/// <returns>A string that represents the profile state</returns>
		private string getStatus(int state, string path)
		{
			// Check the state first, since a "bad" profile can be a mandatory profile
			if ((state & 0x1) == 0x1)
				return "Mandatory";
			else 
				// then check 0x0800 and 0x0080 to determine if it's a local temporary profile:
				if (((state&0x800) == 0x800)||((state&0x0080) == 0x0080))
				return "Temporary";
			else
				// if local *and* has a roaming path, it's a backup of a roaming profile
				if ((state & 0x0010) == 0x0010)
					return "Roaming";
			// now return local
			return "Local";
		}

		#endregion

		/// <summary>
		/// Format a nice string from the size of the profile, in KB.
		/// </summary>
		/// <returns>A string that represents the profile size</returns>
		public static string FormatFileSize(long fileSize)
		{
			// The thresholds use 1024 multiples. For example, 1536 bytes gives "1.50 KB", and
			// 1073741824 bytes gives "1.00 GB".
			if (fileSize < 0)
				throw new ArgumentOutOfRangeException("fileSize");
			else if (fileSize >= 1024 * 1024 * 1024)
				return string.Format("{0:########0.00} GB", ((double)fileSize) / (1024 * 1024 * 1024));
			else if (fileSize >= 1024 * 1024)
				return string.Format("{0:####0.00} MB", ((double)fileSize) / (1024 * 1024));
			else if (fileSize >= 1024)
				return string.Format("{0:####0.00} KB", ((double)fileSize)/1024);
			else
				return string.Format("{0} bytes", fileSize);
		}

		#region ChangeProfileOwnerProcedure
		/// <summary>
		/// Converts a string from UPN or winnt:// to NT4 style username. If it's in NT4 style format already,
		/// no modification is needed.
		/// </summary>
		string ConvertLDAPToNTName(string dn) 
		{
			if (dn.ToLower().StartsWith("winnt://"))
			{
				dn = dn.Substring(8);
				dn = dn.Substring(dn.IndexOf("/")+1);
				dn = dn.Replace("/","\\");

				return dn;
			}
			if (dn.ToLower().StartsWith("ldap://"))
			{
				dn = dn.Substring(7);
				// Only the distinguished name after the first slash is passed to NameTranslate.
				// Without this step, Set fails on the server prefix.
				dn = dn.Substring(dn.IndexOf("/")+1); //need to strip off the AD Server name (ldap://server/cn=...)
			}

			// DsObjectPicker seems to return gc:// style ldap paths
			if (dn.ToLower().StartsWith("gc://"))
			{
				dn = dn.Substring(5);
				dn = dn.Substring(dn.IndexOf("/")+1); //need to strip off the AD Server name (gc://server/cn=...)
			}

			ActiveDs.NameTranslateClass nameTranslate = new ActiveDs.NameTranslateClass();

			nameTranslate.Init(3, "");	//Init(long lnSetType, string bstrADsPath);
			nameTranslate.Set(1, dn);	//Set(long lnSetType, string bstrADsPath);

			return nameTranslate.Get(3);//Get(long lnFormatType);
		}

		/// <summary>
		/// Call the Win32 ObjectPicker, and return a resolved user name to the caller
		/// </summary>
		string getUserFromObjectPicker()
		{
			CubicOrange.Net.DsObjectPickerWrapper.ObjectPickerWrapper objectPicker =
				new CubicOrange.Net.DsObjectPickerWrapper.ObjectPickerWrapper();
			
			CubicOrange.Net.DsObjectPickerWrapper.ADObject[] userObj = objectPicker.ShowObjectPicker(this.Handle);

			if (userObj==null)
				return null;
			
			// Only the first picked object is used. The loop returns on its first pass, and an
			// empty array falls through and returns null.
			foreach (CubicOrange.Net.DsObjectPickerWrapper.ADObject adObj in userObj)
				return ConvertLDAPToNTName(adObj.UPN);

			return null;
		}

		/// <summary>
		/// Assign the specified SID as the owner
		/// of the profile currently selected in the ProfileList.
		/// </summary>
		private void changeProfileOwner()
		{
			// Get 'old' name
			string oldName = profileListView.SelectedItems[0].Text;
			// Make a string for the registry key and for the path
			string oldKey = oldName.Replace("\\", "-");
			// These column positions must match InitializeComponent: 5 is Path and 6 is SID.
			// Reordering the columns breaks every handler that reads SubItems by index.
			string oldPath = profileListView.SelectedItems[0].SubItems[5].Text;
			// Get SID of the old name
			string oldSid = profileListView.SelectedItems[0].SubItems[6].Text;
			string newname = null;
			string newsid = null;

			newname = getUserFromObjectPicker();
			if (null == newname)
				return;

			try
			{
				newsid = SidTranslator.GetSid(newname);
			}
			catch (Exception e)
			{
				MessageBox.Show("Could not resolve " +
					newname + ".\nException:" + e.ToString());
				return;
			}

			// Assigning a profile to its own owner would remove and then re-add the same ACE, so
			// it is refused early.
			if (oldSid == newsid)
			{
				MessageBox.Show("This user already owns this profile. Nothing to do.", "ProfileTool");
				return;
			}

			bool newNameHasProfile = false;
			string newprofile = "";

			foreach (Profile p in ProfileList)
			{
				if (p.SID == newsid)
				{
					newNameHasProfile = true;
					newprofile = p.Path;
					break;
				}
			}

			if (newNameHasProfile)
			{
				DialogResult result = MessageBox.Show(string.Format("This will mean user {0} can no longer use the profile at {1}. Are you sure you wish to do this?", newname, newprofile), "ProfileTool", MessageBoxButtons.YesNo);

				if (result.Equals(DialogResult.No))
					return;

			}

			ptFormStatusBar.Text = string.Format("Changing profile owner from {0} to {1}...", oldName, newname);
			try
			{
				// Load oldname's registry
				loadThisProfile(oldPath, oldName);

				// Registry ACL changes need the hive mounted under HKEY_USERS with the same dashed
				// name used by loadThisProfile. The finally block unloads it even when a
				// permission step throws.
				try {
					// Remove oldname from the user's root key
					removePermissionFromKey(oldSid, oldKey);

					// add newname to the root key
					addPermissionToKey(newsid, oldKey);
				}
				finally {
					// Unload oldname's registry, if we fail for some reason, the below code should
					// attempt to unload the user hive, so we won't 'leak'.
					unloadThisProfile(oldPath, oldName);
				}

				// Remove oldname from the Directory
				removePermissionFromFolder(oldSid, oldPath);

				// Add newname to the Directory
				addPermissionToFolder(newsid, oldPath);

				// When the new account already has a ProfileList entry, that entry is pointed at
				// the old folder. The new account's previous folder is then orphaned, which is why
				// deleting it is offered.
				if (null != Registry.LocalMachine.OpenSubKey(
					@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + newsid))
				{
					// Modify the existing New SID ProfileList entry to point back to the
					// original path.
					modifyProfileListEntry(newsid, oldPath);

					DialogResult result = MessageBox.Show(
						string.Format("Delete the old profile data from {0}?", newprofile),
						"ProfileTool", MessageBoxButtons.YesNo);
					if (result.Equals(DialogResult.Yes))
					{
						
						try
						{
							// We don't want to destroy the profile that we just assigned to the user above,
							// so we delete the old profile only after we copy the new SID path back to the old
							// directory.
							removeProfileDirectory(newprofile);
						}
						catch (Exception e)
						{
							MessageBox.Show("Could not remove " + 
								newprofile + ".\nException:" + e.ToString());
						}

					}
				}
				else
				{
					// Rename the existing ProfileList entry to be owned by the new sid.
					renameProfileListEntry(oldSid, newsid, oldPath);
				}

				// Remove old SID from the ProfileList
				removeProfileListEntry(oldSid);

				LoadProfileList();
				DisplayProfileList();

			}
			catch (Exception e)
			{
				MessageBox.Show("Profile renaming failed: " + e.ToString());
				ptFormStatusBar.Text = "Renaming failed.";
			}
		}

		private void modifyProfileListEntry(string sid, string path)
		{
			string keyPath;
			keyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\";
			RegistryKey plistKey = Registry.LocalMachine.OpenSubKey(keyPath + sid, true);

			plistKey.SetValue("ProfileImagePath", path);
			// The binary SID value inside the entry must match the key name, or the entry
			// describes a different account. The GUID value is dropped because it belongs to the
			// previous account.
			plistKey.SetValue("SID", SidTranslator.ConvertStringSidToByteArray( sid));
			plistKey.DeleteValue("GUID", false);
			plistKey.Close();
		}

		private void renameProfileListEntry(string oldsid, string newsid, string path)
		{
			string rootkeyPath;
			rootkeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\";
			RegistryKey profileListKey = Registry.LocalMachine.OpenSubKey(rootkeyPath, true);

			RegistryUtils.CopyKey(profileListKey, oldsid, newsid);
			profileListKey.Close();

			RegistryKey newKey = Registry.LocalMachine.OpenSubKey(rootkeyPath + newsid, true);
			// This writes "Sid", while modifyProfileListEntry writes "SID". Registry value names
			// ignore case, so both update the same value.
			newKey.SetValue("Sid", SidTranslator.ConvertStringSidToByteArray(newsid));
			newKey.DeleteValue("GUID", false);
			newKey.Close();


		}

		private void removeProfileListEntry(string sid)
		{
			string rootkeyPath;

			// Open the ProfileList key. We want to delete the key this time
			rootkeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\";
			RegistryKey profileListKey = Registry.LocalMachine.OpenSubKey(rootkeyPath, true);

			profileListKey.DeleteSubKeyTree(sid);
			profileListKey.Close();
			LoadProfileList();
			DisplayProfileList();


		}

		private void removeProfileDirectory(string path)
		{
			Directory.Delete(path, true);
		}

		/// <summary>
		/// Load the ntuser.dat file of username into HKEY_USERS
		/// </summary>
		private void loadThisProfile(string path, string username)
		{
			string hive = username.Replace("\\", "-");

			int result;

			// PrepareRegLoad runs before every load and unload, so the process can call RegLoadKey
			// and RegUnLoadKey at the time they are made.
			RegistryUtils.PrepareRegLoad();

			path = path + "\\ntuser.dat";
			// The hive is mounted as HKEY_USERS\DOMAIN-user, because a backslash cannot appear in
			// a subkey name. Every registry ACL call must use the same replaced name.
			result = RegistryUtils.RegLoadKey(HKEY_USERS, hive, path);

			// RegLoadKey returns a Win32 error code instead of throwing. Any nonzero value is
			// raised as a Win32Exception with that code.
			if (result != 0)
				throw new Win32Exception(result);
		}
		
		/// <summary>
		/// Unload the ntuser.dat of username from HKEY_USERS
		/// </summary>
		private void unloadThisProfile(string path, string username)
		{
			string hive = username.Replace("\\", "-");
			int result;

			RegistryUtils.PrepareRegLoad();

			// The file path is not used for unloading, because RegUnLoadKey takes only the mount
			// name.
			path = path + "\\ntuser.dat";
			result = RegistryUtils.RegUnLoadKey(HKEY_USERS, hive);

			if (result != 0)
				throw new Win32Exception(result);
		}

		/// <summary>
		/// Add permission to the registry key for a given SID
		/// </summary>
		private void addPermissionToKey(string sid, string keyname)
		{
			// Add new SID to ACLs
			RegistryKey key;
			// The key is opened read-only. The new DACL is written through SetNamedSecurityInfo on
			// "USERS\name" rather than through this handle.
			key = Registry.Users.OpenSubKey(keyname);
			if (null == key)
				throw(new ApplicationException("Couldn't open key to add permission"));
			try
			{
				using (SecurityDescriptor sdKeyNew = SecurityDescriptor.GetRegistryKeySecurity(RegistryUtils.GetRegistryHandle(key),
					SECURITY_INFORMATION.DACL_SECURITY_INFORMATION)) 
				{
					Dacl daclKeyNew = sdKeyNew.Dacl;

					System.IntPtr pSid = new System.IntPtr();
					SidTranslator.ConvertStringSidToSid(sid, ref pSid);
					Sid newsid = new Sid(pSid);

					// Remove newname from Ace list (it might exist, if we've ever used ProfileTool
					// to change a profile name to this user before.)
					daclKeyNew.RemoveAces(newsid);

					// Add new sid
					daclKeyNew.AddAce(new AceAccessAllowed(newsid, (AccessType) 0x000f003fL, AceFlags.CONTAINER_INHERIT_ACE));

					sdKeyNew.SetDacl( daclKeyNew);

					sdKeyNew.SetNamedSecurityInfo(
						string.Format(@"USERS\{0}", keyname), 
						SE_OBJECT_TYPE.SE_REGISTRY_KEY,
						SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
				}
			}
			finally
			{
				key.Close();
			}
		}

		private void removePermissionFromKey(string sid, string keyname)
		{
			// Remove SID from ACLs

			RegistryKey key;
			key = Registry.Users.OpenSubKey(keyname);
			if (null == key)
				throw(new ApplicationException("Couldn't open key to remove permission"));

			try
			{
				using (SecurityDescriptor sdKeyOld = SecurityDescriptor.GetRegistryKeySecurity(RegistryUtils.GetRegistryHandle(key),
					SECURITY_INFORMATION.DACL_SECURITY_INFORMATION)) 
				{
					Dacl daclKeyOld = sdKeyOld.Dacl;
					System.IntPtr pSid = new System.IntPtr();
					SidTranslator.ConvertStringSidToSid(sid, ref pSid);
					Sid oldsid = new Sid(pSid);
					daclKeyOld.RemoveAces(oldsid);

					sdKeyOld.SetDacl( daclKeyOld);

					sdKeyOld.SetNamedSecurityInfo(
						string.Format(@"USERS\{0}", keyname), 
						SE_OBJECT_TYPE.SE_REGISTRY_KEY,
						SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);

				}
			}
			finally
			{
				key.Close();
			}

		}

		/// <summary>
		/// Add permission to the directory for a given SID
		/// </summary>
		private void addPermissionToFolder(string sid, string path)
		{
			using (SecurityDescriptor sdFolderNew = SecurityDescriptor.GetFileSecurity(path,
				SECURITY_INFORMATION.DACL_SECURITY_INFORMATION))
			{
				Dacl daclFolderNew = sdFolderNew.Dacl;
				System.IntPtr pSid = new System.IntPtr();
				SidTranslator.ConvertStringSidToSid(sid, ref pSid);
				Sid newsid = new Sid(pSid);

				// 0x1f01ff is full control on files. Container and object inherit flags make it apply
				// to subfolders and files. As in the key version, existing ACEs for the SID are
				// removed first, so repeating this call leaves one entry.
				daclFolderNew.RemoveAces(newsid);
				daclFolderNew.AddAce(new AceAccessAllowed(newsid, (AccessType) 0x1f01ffL, AceFlags.CONTAINER_INHERIT_ACE | AceFlags.OBJECT_INHERIT_ACE));
				sdFolderNew.SetDacl( daclFolderNew);
				sdFolderNew.SetNamedSecurityInfo(path, 
					SE_OBJECT_TYPE.SE_FILE_OBJECT,
					SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
			}
		}

		/// <summary>
		/// Remove a given SID from the Directory's ACL
		/// </summary>
		private void removePermissionFromFolder(string sid, string path)
		{
			using (SecurityDescriptor sdFolderOld = SecurityDescriptor.GetFileSecurity(path,
				SECURITY_INFORMATION.DACL_SECURITY_INFORMATION))
			{
				Dacl daclFolderOld = sdFolderOld.Dacl;

				System.IntPtr pSid = new System.IntPtr();
				SidTranslator.ConvertStringSidToSid(sid, ref pSid);
				Sid oldsid = new Sid(pSid);

				// Only explicit ACEs in the folder's own DACL are removed. Access inherited from a
				// parent folder stays.
				daclFolderOld.RemoveAces(oldsid);

				sdFolderOld.SetDacl( daclFolderOld);
				sdFolderOld.SetNamedSecurityInfo(path, 
					SE_OBJECT_TYPE.SE_FILE_OBJECT,
					SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
			}
		}

		/// <summary>
		/// We don't want to run the below as a foreground thread because it can be intensive
		/// So we test InvokeRequired in SetSize and Invoke if so.
		/// </summary>
		private void FillSizes()
		{
			foreach(Profile p in ProfileList)
			{
				if (Directory.Exists(p.Path))
				{
					DirectoryInfo d = new DirectoryInfo(p.Path);
					p.Size = Profile.DirSize(d);
				}

				SetSize(p, FormatFileSize(p.Size));
			}
		}

		/// <summary>
		/// Write value to ListView, handle InvokeRequired
		/// </summary>
		private void SetSize(Profile p, string text)
		{
			// FillSizes runs on a worker thread. List view items may only be touched on the thread
			// that owns the control, so the call is marshalled back through Invoke.
			if (profileListView.InvokeRequired)
			{
				// Invoke blocks the worker until the UI thread has applied the text, so sizes
				// appear one profile at a time in list order.
				try
				{
					this.Invoke(new FillSizesCallback(this.SetSize), new Object[]{p, text});
				}
				catch (InvalidOperationException)
				{
					// The window was closed while sizing, so there is no row to write to.
				}
			}
			else
			{
				// The row is found by the profile it carries, whatever the sort. After a reload no
				// row carries a profile of the earlier load, so its write is skipped.
				foreach (ListViewItem item in profileListView.Items)
					if (item.Tag == p)
						item.SubItems[1].Text = text;
			}
		}

		/// <summary>
		/// Rename the Path of the selected profile
		/// </summary>
		private void renameProfilePath()
		{
			// Get SID of the old name
			string oldSid = profileListView.SelectedItems[0].SubItems[6].Text;
			string oldPath = profileListView.SelectedItems[0].SubItems[5].Text;

			// Create our dialog
			ptPathEntryBox ptPathEntry = new ptPathEntryBox();

			// Set the text from the selected profile
			ptPathEntry.Path = oldPath;

			// Show the configuration dialog
			ptPathEntry.ShowDialog();

			// If the user cancels out, just return without changing anything.
			if (ptPathEntry.DialogResult == DialogResult.Cancel)
			{
				ptPathEntry.Dispose();
				return;
			}

			// Resolve the path for the new location in a convenient container
			DirectoryInfo newdir = new DirectoryInfo(ptPathEntry.Path);

			// Release the dialog. We don't need it anymore.
			ptPathEntry.Dispose();

			// Make sure that our destination path doesn't exist.
			if (newdir.Exists)
			{
				MessageBox.Show("Cannot rename to " + newdir.ToString() + "; that directory exists.");
				return;
			}

			// Change the path in the file system.
			Directory.Move(oldPath, 
				newdir.ToString());

			string keyPath;
			keyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\";

			RegistryKey profileListKey = Registry.LocalMachine.OpenSubKey(keyPath + oldSid, true);
			profileListKey.SetValue("ProfileImagePath", newdir.ToString());
			profileListKey.Close();

			// Update the ProfileList
			LoadProfileList();
			DisplayProfileList();
		}

		/// <summary>
		/// Set the User Preferences Registry Flag
		/// </summary>
		private void setUserPreference(string sid, Profile.USERPREFERENCE state)
		{
			string keyPath;
			keyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\";
			RegistryKey profileKey = Registry.LocalMachine.OpenSubKey(keyPath + sid, true);

			// Store 1 on state to make the profile roaming
			try
			{
				// USERPREFERENCE is stored as an integer. getType reads 0 as local and 1 as
				// roaming.
				profileKey.SetValue("UserPreference", (int) state);
			}
			catch(SystemException e)
			{
				MessageBox.Show(e.ToString());
			}
			finally
			{
				profileKey.Close();
			}
			LoadProfileList();
			DisplayProfileList();
		}

		#endregion

		#region profileListView
		private void profileListView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Get the row mouse clicked on, and select it
			if (e.Button == MouseButtons.Right)
			{
				ListViewItem rightclickedItem = profileListView.GetItemAt(e.X, e.Y);
				if (rightclickedItem!=null)
				{
					rightclickedItem.Selected = true;

					// Set the Hive menu items based on the state of the row's own profile.
					Profile p = (Profile)rightclickedItem.Tag;
					if (p.IsHiveLoaded == true)
					{
						this.menuLoadHive.Enabled = false;
						this.menuAddRegistryPermission.Enabled = true;
						this.menuRemoveRegistryPermission.Enabled = true;
						this.menuUnloadHive.Enabled = true;
					}
					else
					{
						this.menuLoadHive.Enabled = true;
						this.menuAddRegistryPermission.Enabled = false;
						this.menuRemoveRegistryPermission.Enabled = false;
						this.menuUnloadHive.Enabled = false;
					}


					// Set the Roaming menu items
					this.menuChangeRoamingLocal.Enabled = false;
					this.menuChangeLocalRoaming.Enabled = false;

					// Cheap trick: get the "Type" string in the list o'views and check it
					// to set the menu state
					if (this.profileListView.SelectedItems[0].SubItems[2].Text == "Roaming")
					{
						this.menuChangeRoamingLocal.Enabled = true;
					}

					// Roaming backups are Local profiles with a roaming path.
					// If a profile is roaming, it doesn't have a .man backup anyway.
					if (this.profileListView.SelectedItems[0].SubItems[2].Text == "Local"
						&& p.RoamingPath.Length > 0)
					{
						this.menuChangeLocalRoaming.Enabled = true;
					}

					// Display the contextMenu
					contextMenu1.Show(this, new Point(e.X, e.Y));
				}
			}
		}

		#endregion

		#region Code that handles Menu events

		#region mainProfileMenu
		/// <summary>
		/// Exit the program
		/// </summary>
		private void menuItemProfileExit_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.Application.Exit();
		}

		/// <summary>
		/// Show the about box
		/// </summary>
		private void menuHelpAbout_Click(object sender, EventArgs e)
		{
			ptAboutBox ptAbout = new ptAboutBox();
			ptAbout.ShowDialog();
		}

		/// <summary>
		/// Load the currently selected ntuser.dat
		/// </summary>
		private void menuLoadHive_Click(object sender, EventArgs e)
		{
			string path = profileListView.SelectedItems[0].SubItems[5].Text;
			string username = profileListView.SelectedItems[0].Text;

			try
			{
				loadThisProfile(path, username);
				
				// Update ProfileList flags
				Profile p = (Profile)profileListView.SelectedItems[0].Tag;
				// This flag lives only in memory. Any reload rebuilds ProfileList and resets it,
				// even while the hive stays mounted.
				p.IsHiveLoaded = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Loading failed: " + ex.ToString());
			}
		}

		/// <summary>
		/// Unload the selected hive
		/// </summary>
		private void menuUnloadHive_Click(object sender, EventArgs e)
		{
			string path = profileListView.SelectedItems[0].SubItems[5].Text;
			string username = profileListView.SelectedItems[0].Text;
			try
			{
				unloadThisProfile(path, username);

				// Update ProfileList flags
				Profile p = (Profile)profileListView.SelectedItems[0].Tag;
				p.IsHiveLoaded = false;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unloading failed: " + ex.ToString());
			}
		}

		private void menuRemoveRegistryPermission_Click(object sender, EventArgs e)
		{
			string sid = profileListView.SelectedItems[0].SubItems[6].Text;
			string username = profileListView.SelectedItems[0].Text;
			string oldKey = username.Replace("\\", "-");

			try
			{
				removePermissionFromKey(sid, oldKey);
			}
			catch (Exception e1)
			{
				MessageBox.Show("Removing registry permission failed: " + e1.ToString());
			}
		}

		private void menuAddRegistryPermission_Click(object sender, EventArgs e)
		{
			string oldname = profileListView.SelectedItems[0].Text;
			string oldkey = oldname.Replace("\\", "-");
			string newname = null;
			string newsid = null;

			newname = getUserFromObjectPicker();
			if (null == newname)
				return;

			try
			{
				newsid = SidTranslator.GetSid(newname);
			}
			catch (Exception e2)
			{
				MessageBox.Show("Could not resolve " +
					newname + ".\nException:" + e2.ToString());
				return;
			}

			try
			{
				addPermissionToKey(newsid, oldkey);
			}
			catch (Exception e3)
			{
				MessageBox.Show("Adding registry permission failed: " + e3.ToString());
			}
		}

		/// <summary>
		/// Remove the owner permission from the directory
		/// </summary>
		private void menuRemoveOwnerPermission_Click(object sender, EventArgs e)
		{
			string oldpath = profileListView.SelectedItems[0].SubItems[5].Text;
			string oldsid = profileListView.SelectedItems[0].SubItems[6].Text;

			try
			{
				removePermissionFromFolder(oldsid, oldpath);
			}
			catch (Exception e4)
			{
				MessageBox.Show("Removing folder permission failed: " + e4.ToString());
			}
		}

		/// <summary>
		/// Prompt for a user name and grant it access to the directory
		/// </summary>
		private void menuAddFolderPermission_Click(object sender, EventArgs e)
		{
			string newpath = profileListView.SelectedItems[0].SubItems[5].Text;
			string newname = null;
			string newsid = null;

			newname = getUserFromObjectPicker();
			if (null == newname)
				return;

			try
			{
				newsid = SidTranslator.GetSid(newname);
			}
			catch (Exception e2)
			{
				MessageBox.Show("Could not resolve " +
					newname + ".\nException:" + e2.ToString());
				return;
			}

			try
			{
				addPermissionToFolder(newsid, newpath);
			}
			catch (Exception e3)
			{
				MessageBox.Show("Adding file permission failed: " + e3.ToString());
			}
		}
		#endregion

		#region profileMenu

		private void menuChangeProfileOwner_Click(object sender, EventArgs e)
		{
			changeProfileOwner();
		}

		private void menuDeleteFromRegistryOnly_Click(object sender, EventArgs e)
		{
			// Get the SID
			string sid = profileListView.SelectedItems[0].SubItems[6].Text;
			removeProfileListEntry(sid);
		}

		private void menuDeleteFromRegistryAndDisk_Click(object sender, EventArgs e)
		{
			// Get the SID
			string sid = profileListView.SelectedItems[0].SubItems[6].Text;
			string path = profileListView.SelectedItems[0].SubItems[5].Text;
			// The registry entry is deleted before the user confirms. Answering No keeps the
			// folder, but the profile is already unregistered.
			removeProfileListEntry(sid);

			// Possibly delete the directory too
			DialogResult result = MessageBox.Show("Are you sure you want to delete " + 
				path + "?", "Confirm delete", MessageBoxButtons.YesNo);
			// A deletion that fails partway leaves the registry entry gone and the folder only
			// partly removed.
			if (result.Equals(DialogResult.Yes))
				removeProfileDirectory(path);
		}
		#endregion

		#region directoryMenu

		/// <summary>
		/// Change the Path of a local profile
		/// </summary>
		private void menuRenameDirectory_Click(object sender, EventArgs e)
		{
			renameProfilePath();
		}
		#endregion

		#region roamingMenuEvents
		/// <summary>
		/// Roaming -> Local handler
		/// </summary>
		private void menuChangeRoamingLocal_Click(object sender, EventArgs e)
		{
			string sid = profileListView.SelectedItems[0].SubItems[6].Text;
			setUserPreference(sid, Profile.USERPREFERENCE.LOCAL);
		}

		/// <summary>
		/// Local -> Roaming handler
		/// </summary>
		private void menuChangeLocalRoaming_Click(object sender, EventArgs e)
		{
			string sid = profileListView.SelectedItems[0].SubItems[6].Text;
			setUserPreference(sid, Profile.USERPREFERENCE.REMOTE);
		}

		#endregion

		#region ProfileHelpMenu
		private void menuHelpUsing_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("readme.txt");
		}

		#endregion
		#endregion
		/// <summary>
		/// Perform the sort by column that was requested
		/// </summary>
		private void profileListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Determine if clicked column is already the column that is being sorted.
			if ( e.Column == lvwColumnSorter.SortColumn )
			{
				// Reverse the current sort direction for this column.
				if (lvwColumnSorter.Order == SortOrder.Ascending)
				{
					lvwColumnSorter.Order = SortOrder.Descending;
				}
				else
				{
					lvwColumnSorter.Order = SortOrder.Ascending;
				} 
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				lvwColumnSorter.SortColumn = e.Column;
				lvwColumnSorter.Order = SortOrder.Ascending; 
			}

			// Perform the sort with these new sort options.
			this.profileListView.Sort(); 
		}

	}
}

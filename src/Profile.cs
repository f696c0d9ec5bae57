using System;
using System.IO;
using System.Security.Principal;

namespace ProfileTool
{
	/// <summary>
	/// One user profile, as listed under the registry's ProfileList
	/// </summary>
	public class Profile
	{
		/// <summary>
		/// Values of the ProfileList UserPreference flag
		/// </summary>
		public enum USERPREFERENCE
		{
			LOCAL = 0,
			REMOTE = 1
		}

		public string SID;
		public string Username;
		public string Path;
		public DateTime Modified;
		public int State;
		public string RoamingPath;
		public int UserPreference;
		public long Size;
		public bool IsHiveLoaded;

		/// <summary>
		/// Create a profile for a SID and look up its account name
		/// </summary>
		public Profile(string sid)
		{
			// The registry may hand the key name back in lower case; keep the canonical S-1-... form.
			SecurityIdentifier si = new SecurityIdentifier(sid);
			SID = si.Value;

			try
			{
				Username = si.Translate(typeof(NTAccount)).Value;
			}
			catch (IdentityNotMappedException)
			{
				// No account answers for this SID, so the SID stands in for the name.
				Username = SID;
			}
		}

		/// <summary>
		/// Return the size in bytes of all files below a directory
		/// </summary>
		public static long DirSize(DirectoryInfo d)
		{
			long size = 0;

			foreach (FileInfo fi in d.GetFiles())
				size += fi.Length;

			foreach (DirectoryInfo di in d.GetDirectories())
				size += DirSize(di);

			return size;
		}
	}
}

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ProfileTool
{
	/// <summary>
	/// Registry calls that .NET does not offer: hive loading and native key handles
	/// </summary>
	public class RegistryUtils
	{
		private const uint HKEY_LOCAL_MACHINE = 0x80000002;
		private const uint HKEY_USERS = 0x80000003;
		private const int KEY_READ = 0x20019;
		private const int TOKEN_ADJUST_PRIVILEGES = 0x20;
		private const int TOKEN_QUERY = 0x8;
		private const int SE_PRIVILEGE_ENABLED = 0x2;

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct TOKEN_PRIVILEGES
		{
			public int PrivilegeCount;
			public long Luid;
			public int Attributes;
		}

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, out IntPtr tokenHandle);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges,
			ref TOKEN_PRIVILEGES newState, int bufferLength, IntPtr previousState, IntPtr returnLength);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, EntryPoint = "RegLoadKey")]
		private static extern int RegLoadKeyNative(IntPtr hKey, string subKey, string file);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, EntryPoint = "RegUnLoadKey")]
		private static extern int RegUnLoadKeyNative(IntPtr hKey, string subKey);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		private static extern int RegOpenKeyEx(IntPtr hKey, string subKey, int options, int samDesired, out IntPtr result);

		/// <summary>
		/// A predefined key such as HKEY_USERS, sign-extended to a handle as Windows expects
		/// </summary>
		private static IntPtr RootHandle(uint hKey)
		{
			return new IntPtr((int)hKey);
		}

		/// <summary>
		/// Enable the privileges that RegLoadKey and RegUnLoadKey need on this process
		/// </summary>
		public static void PrepareRegLoad()
		{
			IntPtr token;
			if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
				throw new Win32Exception(Marshal.GetLastWin32Error());

			foreach (string privilege in new string[] { "SeRestorePrivilege", "SeBackupPrivilege" })
			{
				TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
				tp.PrivilegeCount = 1;
				tp.Attributes = SE_PRIVILEGE_ENABLED;
				if (!LookupPrivilegeValue(null, privilege, out tp.Luid)
					|| !AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
					throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}

		/// <summary>
		/// Load a hive file under a root key; returns the Win32 error code
		/// </summary>
		public static int RegLoadKey(uint hKey, string subKey, string file)
		{
			return RegLoadKeyNative(RootHandle(hKey), subKey, file);
		}

		/// <summary>
		/// Unload a hive from a root key; returns the Win32 error code
		/// </summary>
		public static int RegUnLoadKey(uint hKey, string subKey)
		{
			return RegUnLoadKeyNative(RootHandle(hKey), subKey);
		}

		/// <summary>
		/// Return a native handle for a key under HKEY_USERS or HKEY_LOCAL_MACHINE
		/// </summary>
		public static IntPtr GetRegistryHandle(RegistryKey key)
		{
			string name = key.Name;
			int slash = name.IndexOf('\\');
			uint root = name.StartsWith("HKEY_USERS") ? HKEY_USERS : HKEY_LOCAL_MACHINE;
			IntPtr handle;

			int result = RegOpenKeyEx(RootHandle(root), slash < 0 ? null : name.Substring(slash + 1), 0, KEY_READ, out handle);
			if (result != 0)
				throw new Win32Exception(result);

			return handle;
		}

		/// <summary>
		/// Copy the subkey from, with all its values and subkeys, to a new subkey to
		/// </summary>
		public static void CopyKey(RegistryKey parent, string from, string to)
		{
			CopyKey(parent, from, parent, to);
		}

		private static void CopyKey(RegistryKey sourceParent, string from, RegistryKey targetParent, string to)
		{
			RegistryKey source = sourceParent.OpenSubKey(from);
			RegistryKey target = targetParent.CreateSubKey(to);

			foreach (string name in source.GetValueNames())
				target.SetValue(name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames),
					source.GetValueKind(name));

			foreach (string subKey in source.GetSubKeyNames())
				CopyKey(source, subKey, target, subKey);

			source.Close();
			target.Close();
		}
	}
}

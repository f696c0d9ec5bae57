// Stand-in for Microsoft.Win32.Security, a Win32 ACL library that can't be had here.
// It keeps each object's DACL in one text file instead of in Windows' security descriptors:
// the file named by WIN32SECURITY_STORE (default: win32security.txt in the temp folder), one
// line an object: its name, then a tab before each ACE as "SID mask flags".
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Microsoft.Win32.Security
{
	public enum SECURITY_INFORMATION : uint
	{
		DACL_SECURITY_INFORMATION = 0x4
	}

	public enum SE_OBJECT_TYPE
	{
		SE_FILE_OBJECT = 1,
		SE_REGISTRY_KEY = 4
	}

	[Flags]
	public enum AceFlags : byte
	{
		OBJECT_INHERIT_ACE = 0x1,
		CONTAINER_INHERIT_ACE = 0x2
	}

	[Flags]
	public enum AccessType : uint
	{
	}

	public class Sid
	{
		internal readonly string Value;

		/// <summary>
		/// Read a binary SID from memory
		/// </summary>
		public Sid(IntPtr pSid)
		{
			byte[] binary = new byte[8 + 4 * Marshal.ReadByte(pSid, 1)];
			Marshal.Copy(pSid, binary, 0, binary.Length);
			Value = new SecurityIdentifier(binary, 0).Value;
		}

		internal Sid(string value)
		{
			Value = value;
		}
	}

	public class AceAccessAllowed
	{
		internal readonly Sid Sid;
		internal readonly AccessType Mask;
		internal readonly AceFlags Flags;

		public AceAccessAllowed(Sid sid, AccessType mask, AceFlags flags)
		{
			Sid = sid;
			Mask = mask;
			Flags = flags;
		}
	}

	public class Dacl
	{
		internal readonly ArrayList Aces = new ArrayList();

		public void AddAce(AceAccessAllowed ace)
		{
			Aces.Add(ace);
		}

		public void RemoveAces(Sid sid)
		{
			for (int i = Aces.Count - 1; i >= 0; i--)
				if (((AceAccessAllowed)Aces[i]).Sid.Value == sid.Value)
					Aces.RemoveAt(i);
		}
	}

	public class SecurityDescriptor : IDisposable
	{
		private Dacl dacl = new Dacl();

		private static string StorePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("WIN32SECURITY_STORE");
				return path != null ? path : Path.Combine(Path.GetTempPath(), "win32security.txt");
			}
		}

		public Dacl Dacl
		{
			get { return dacl; }
		}

		public void SetDacl(Dacl newDacl)
		{
			dacl = newDacl;
		}

		/// <summary>
		/// Read a file's or folder's DACL from the store; fails as Windows does where the path is missing
		/// </summary>
		public static SecurityDescriptor GetFileSecurity(string path, SECURITY_INFORMATION info)
		{
			if (!File.Exists(path) && !Directory.Exists(path))
				throw new Win32Exception(2);

			SecurityDescriptor sd = new SecurityDescriptor();
			foreach (string line in ReadStore())
			{
				string[] fields = line.Split('\t');
				if (String.Compare(fields[0], path, true) != 0)
					continue;
				for (int i = 1; i < fields.Length; i++)
				{
					string[] ace = fields[i].Split(' ');
					sd.dacl.AddAce(new AceAccessAllowed(new Sid(ace[0]),
						(AccessType)Convert.ToUInt32(ace[1], 16), (AceFlags)Convert.ToByte(ace[2], 16)));
				}
			}
			return sd;
		}

		/// <summary>
		/// The DACL of an open registry key; the stand-in keeps none, so it starts empty
		/// </summary>
		public static SecurityDescriptor GetRegistryKeySecurity(IntPtr key, SECURITY_INFORMATION info)
		{
			return new SecurityDescriptor();
		}

		/// <summary>
		/// Write this DACL to the store under the object's name
		/// </summary>
		public void SetNamedSecurityInfo(string name, SE_OBJECT_TYPE type, SECURITY_INFORMATION info)
		{
			ArrayList lines = new ArrayList();
			foreach (string line in ReadStore())
				if (String.Compare(line.Split('\t')[0], name, true) != 0)
					lines.Add(line);

			string entry = name;
			foreach (AceAccessAllowed ace in dacl.Aces)
				entry += String.Format("\t{0} {1:x} {2:x}", ace.Sid.Value, (uint)ace.Mask, (byte)ace.Flags);
			lines.Add(entry);

			File.WriteAllLines(StorePath, (string[])lines.ToArray(typeof(string)));
		}

		private static string[] ReadStore()
		{
			return File.Exists(StorePath) ? File.ReadAllLines(StorePath) : new string[0];
		}

		public void Dispose()
		{
		}
	}
}

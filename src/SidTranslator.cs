using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ProfileTool
{
	/// <summary>
	/// Translates between account names and SIDs
	/// </summary>
	public class SidTranslator
	{
		/// <summary>
		/// Return the SID string of an account name; throws where the name can't be resolved
		/// </summary>
		public static string GetSid(string name)
		{
			NTAccount account = new NTAccount(name);
			return account.Translate(typeof(SecurityIdentifier)).Value;
		}

		/// <summary>
		/// Return the binary form of a SID string
		/// </summary>
		public static byte[] ConvertStringSidToByteArray(string sid)
		{
			SecurityIdentifier si = new SecurityIdentifier(sid);
			byte[] binary = new byte[si.BinaryLength];
			si.GetBinaryForm(binary, 0);
			return binary;
		}

		/// <summary>
		/// Point pSid at a copy of the binary SID, in memory that is never freed
		/// </summary>
		public static bool ConvertStringSidToSid(string sid, ref IntPtr pSid)
		{
			byte[] binary = ConvertStringSidToByteArray(sid);
			pSid = Marshal.AllocHGlobal(binary.Length);
			Marshal.Copy(binary, 0, pSid, binary.Length);
			return true;
		}
	}
}

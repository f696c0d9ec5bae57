// Stand-in for ActiveDs' NameTranslate, Active Directory's name translation, which can't be
// had here. It reads the NT4 name off a distinguished name instead of asking a directory.
using System;
using System.Runtime.InteropServices;

namespace ActiveDs
{
	public class NameTranslateClass
	{
		private const int ADS_NAME_TYPE_1779 = 1;
		private const int ADS_NAME_TYPE_NT4 = 3;
		private const int E_INVALIDARG = unchecked((int)0x80070057);
		private const int E_INVALID_DN_SYNTAX = unchecked((int)0x80072032);

		private string[] rdns;

		public void Init(int initType, string adsPath)
		{
		}

		/// <summary>
		/// Take a distinguished name (type 1); throws where the text is no DN
		/// </summary>
		public void Set(int setType, string adsPath)
		{
			if (setType != ADS_NAME_TYPE_1779)
				throw new COMException("Only distinguished names are supported.", E_INVALIDARG);

			string[] parts = adsPath.Split(',');
			foreach (string part in parts)
				if (part.IndexOf('=') <= 0)
					throw new COMException("An invalid dn syntax has been specified.", E_INVALID_DN_SYNTAX);
			rdns = parts;
		}

		/// <summary>
		/// Return the NT4 name (type 3): DOMAIN\name, with BUILTIN for an object under CN=Builtin
		/// </summary>
		public string Get(int formatType)
		{
			if (formatType != ADS_NAME_TYPE_NT4 || rdns == null)
				throw new COMException("The parameter is incorrect.", E_INVALIDARG);

			string domain = "";
			for (int i = rdns.Length - 1; i > 0; i--)
			{
				string rdn = rdns[i].Trim();
				if (rdn.ToUpper().StartsWith("DC="))
					domain = rdn.Substring(3);
				else if (rdn.ToUpper() == "CN=BUILTIN")
				{
					domain = "BUILTIN";
					break;
				}
			}

			string name = rdns[0].Trim();
			return domain.ToUpper() + "\\" + name.Substring(name.IndexOf('=') + 1);
		}
	}
}

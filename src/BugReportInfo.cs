/*
 * Holds three process-wide static strings; each stays null until assigned.
 */
using System;

namespace ProfileTool
{
	public class BugReportInfo
	{
		public static string AccountName;

		public static string ServerName;

		public static string Version;
	}
}

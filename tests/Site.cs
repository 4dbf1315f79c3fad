using Microsoft.SystemsManagementServer.Automation;

namespace Automation.Tests
{
	/// <summary>Reaches the stand-in as a caller of the library does.</summary>
	internal static class Site
	{
		public static SMSProvider Provider()
		{
			return new SMSProvider(".", "", "");
		}

		/// <summary>The central site's settings, opened afresh.</summary>
		public static SMSSiteSettings Settings()
		{
			return Provider().GetSiteSettings("ABC");
		}
	}
}

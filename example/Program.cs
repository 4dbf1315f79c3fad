/*
 * Example: connects to the site provider on this machine, opens the site settings and lists the
 * site systems, all through the library's own classes.
 */
using System;
using Microsoft.SystemsManagementServer.Automation;

namespace Example
{
	class Program
	{
		static void Main(string[] args)
		{
			SMSProvider oProvider = new SMSProvider(".", "", "");
			Console.WriteLine("Provider machine: " + oProvider.ProviderMachine);
			Console.WriteLine("Site code: " + oProvider.SiteCode);

			SMSSiteSettings oSite = oProvider.GetSiteSettings();
			Console.WriteLine("Site server: " + oSite.SiteServer);
			Console.WriteLine("SQL database: " + oSite.SQLDatabase);

			Console.WriteLine("Site systems:");
			foreach (SMSSiteSystem oSystem in oSite.SiteSystems)
				Console.WriteLine("  " + oSystem.DisplayName + " (" + oSystem.NALPath + ")");
		}
	}
}

/*
 * Tests the provider connection and its raw WMI access. A provider built against the local machine
 * resolves the site server, provider machine and site code; a remote name fails in the
 * constructor. The WMIConnection it exposes can read, create, query and delete instances directly.
 * Site settings are read for the local site and for another site code, and a failed lookup must
 * leave the provider usable after finalizers run.
 */
using System;
using System.Management;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class ProviderTests
	{
		[Fact]
		public void ConnectFindsTheProvider()
		{
			// "." stands for the local machine; the site server comes back upper-cased, while the
			// provider machine keeps the case of Environment.MachineName.
			SMSProvider oProvider = new SMSProvider(".", "admin", "secret", "Tests");

			Assert.Equal(Environment.MachineName.ToUpper(), oProvider.SiteServer);
			Assert.Equal(Environment.MachineName, oProvider.ProviderMachine);
			Assert.Equal("ABC", oProvider.SiteCode);
		}

		[Fact]
		public void AnotherServerFailsAtOnce()
		{
			// The failure is expected during construction, before any property is read.
			Assert.ThrowsAny<Exception>(() => new SMSProvider("OTHERSERVER", "", ""));
		}

		[Fact]
		public void RawWmiThroughTheConnection()
		{
			SMSProvider oProvider = new SMSProvider(".", "", "");
			WMIConnection oConnection = oProvider.Connection;

			Assert.Equal("SITESERVER", oConnection.GetObject("SMS_Site.SiteCode=\"ABC\"").GetPropertyValue("ServerName"));
			Assert.Throws<ManagementException>(() => oConnection.GetObject("SMS_Site.SiteCode=\"ZZZ\""));

			// A raw instance is built and its properties set; Put with the provider's context
			// returns the relative path used for the later read and delete.
			ManagementObject oEntry = oConnection.CreateInstance("SMS_UserClassPermissions");
			oEntry.SetPropertyValue("ObjectKey", 7);
			oEntry.SetPropertyValue("UserName", "RawUser");
			oEntry.SetPropertyValue("ClassPermissions", 3);
			string sPath = oEntry.Put(new PutOptions(oProvider.Context)).RelativePath;
			// 3u, not 3, because the boxed WMI value is compared together with its type.
			Assert.Equal(3u, oConnection.GetObject(sPath, oProvider.Context).GetPropertyValue("ClassPermissions"));

			string sQuery = "SELECT * FROM SMS_UserClassPermissions WHERE ObjectKey = 7 AND UserName = 'RawUser'";
			Assert.Single(oConnection.ExecuteQuery(sQuery));
			Assert.Single(oConnection.ExecuteQuery(sQuery, oProvider.Context));
			oConnection.DeleteObject(sPath, oProvider.Context);
			Assert.Empty(oConnection.ExecuteQuery(sQuery));

			// Putting the same instance again recreates it, so DeleteQueryResults has one match to
			// remove.
			oEntry.Put(new PutOptions(oProvider.Context));
			oConnection.DeleteQueryResults(sQuery, oProvider.Context);
			Assert.Empty(oConnection.ExecuteQuery(sQuery));
		}

		[Fact]
		public void WmiConnectionOpensANamespace()
		{
			string sQuery = "SELECT * FROM SMS_ProviderLocation WHERE ProviderForLocalSite=\"TRUE\"";
			Assert.Single(new WMIConnection("\\\\" + Environment.MachineName + "\\root\\sms", "user", "password").ExecuteQuery(sQuery));
			Assert.Throws<ManagementException>(() => new WMIConnection("\\\\.\\root\\nothing"));
		}

		[Fact]
		public void OpenASite()
		{
			SMSProvider oProvider = new SMSProvider(".", "", "");
			SMSSiteSettings oSite = oProvider.GetSiteSettings();
			Assert.Equal("ABC", oSite.SiteCode);
			Assert.Equal("SITESERVER", oSite.SiteServer);
			Assert.Equal(SiteTypes.PrimarySite, oSite.SiteType);
			Assert.Equal(2630, oSite.BuildNumber);
			Assert.Equal("2.50.2630.0000", oSite.Version);
			Assert.Equal("C:\\SMS", oSite.SiteInstallPath);
			Assert.Equal(SiteStatusValues.Active, oSite.Status);
			Assert.Equal("SITESERVER", oSite.SQLServer);
			Assert.Equal("SMS_ABC", oSite.SQLDatabase);
			Assert.StartsWith("0602", oSite.AddressPublicKey);
			Assert.Equal(SiteTypes.SecondarySite, oProvider.GetSiteSettings("GHI").SiteType);
		}

		[Fact]
		public void UnknownSiteThrowsAndItsFinalizerIsHarmless()
		{
			SMSProvider oProvider = new SMSProvider(".", "", "");
			Assert.Throws<ManagementException>(() => oProvider.GetSiteSettings("ZZZ"));
			// Forcing a collection and waiting for finalizers runs any finalizer left behind by
			// the failed lookup before the provider is used again.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.Equal("ABC", oProvider.GetSiteSettings().SiteCode);
		}
	}
}

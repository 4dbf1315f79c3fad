using System;
using System.Management;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class ProviderTests
	{
		[Fact]
		public void ConnectFindsTheProviderAndFillsTheContainers()
		{
			SMSProvider oProvider = new SMSProvider(".", "admin", "secret", "Tests");

			Assert.Equal(Environment.MachineName.ToUpper(), oProvider.SiteServer);
			Assert.Equal(Environment.MachineName, oProvider.ProviderMachine);
			Assert.Equal("ABC", oProvider.SiteCode);
			Assert.NotNull(oProvider.Connection);
			Assert.Equal("Tests", oProvider.Context.m_oValues["ApplicationName"]);
			Assert.Equal(Environment.MachineName, oProvider.Context.m_oValues["MachineName"]);
			Assert.All(new object[] { oProvider.Packages, oProvider.Collections, oProvider.Advertisements, oProvider.MeteringRules,
				oProvider.Reports, oProvider.Dashboards, oProvider.Queries, oProvider.Security, oProvider.Security.SoftwareUpdates }, Assert.NotNull);

			SMSProvider oDefault = new SMSProvider(".", "", "");
			oDefault.Connect("localhost", "", "");
			Assert.Equal("ABC", oDefault.SiteCode);
			Assert.NotNull(oDefault.Context.m_oValues["ApplicationName"]);
		}

		[Fact]
		public void AnotherServerFailsAtOnce()
		{
			Assert.ThrowsAny<Exception>(() => new SMSProvider("OTHERSERVER", "", ""));
		}

		[Fact]
		public void RawWmiThroughTheConnection()
		{
			SMSProvider oProvider = new SMSProvider(".", "", "");
			WMIConnection oConnection = oProvider.Connection;

			Assert.Equal("SITESERVER", oConnection.GetObject("SMS_Site.SiteCode=\"ABC\"").GetPropertyValue("ServerName"));
			Assert.Throws<ManagementException>(() => oConnection.GetObject("SMS_Site.SiteCode=\"ZZZ\""));
			Assert.NotNull(oConnection.GetClass("SMS_SiteControlFile", oProvider.Context).Methods["CommitSCF"].InParameters);

			ManagementObject oEntry = oConnection.CreateInstance("SMS_UserClassPermissions");
			oEntry.SetPropertyValue("ObjectKey", 7);
			oEntry.SetPropertyValue("UserName", "RAW\\user\"1");
			oEntry.SetPropertyValue("ClassPermissions", 3);
			string sPath = oEntry.Put(new PutOptions(oProvider.Context)).RelativePath;
			Assert.Equal("SMS_UserClassPermissions.ObjectKey=7,UserName=\"RAW\\\\user\\\"1\"", sPath);
			Assert.Equal(3u, oConnection.GetObject(sPath, oProvider.Context).GetPropertyValue("ClassPermissions"));

			string sQuery = "SELECT * FROM SMS_UserClassPermissions WHERE UserName LIKE 'RAW\\\\%'";
			Assert.Single(oConnection.ExecuteQuery(sQuery));
			Assert.Single(oConnection.ExecuteQuery(sQuery, oProvider.Context));
			oConnection.DeleteObject(sPath, oProvider.Context);
			Assert.Empty(oConnection.ExecuteQuery(sQuery));

			oEntry.Put(new PutOptions(oProvider.Context));
			oConnection.DeleteQueryResults(sQuery, oProvider.Context);
			Assert.Empty(oConnection.ExecuteQuery(sQuery));
		}

		[Fact]
		public void WmiConnectionOpensANamespace()
		{
			string sQuery = "SELECT * FROM SMS_ProviderLocation WHERE ProviderForLocalSite=\"TRUE\"";
			Assert.Single(new WMIConnection("\\\\.\\root\\sms").ExecuteQuery(sQuery));
			Assert.Single(new WMIConnection("\\\\" + Environment.MachineName + "\\root\\sms", "user", "password").ExecuteQuery(sQuery));
			Assert.Single(new WMIConnection("\\\\localhost\\root\\sms", new ConnectionOptions()).ExecuteQuery(sQuery));
			Assert.Throws<ManagementException>(() => new WMIConnection("\\\\.\\root\\nothing"));
		}

		[Fact]
		public void OpenASite()
		{
			SMSProvider oProvider = new SMSProvider(".", "", "");
			foreach (SMSSiteSettings oSite in new SMSSiteSettings[] { oProvider.GetSiteSettings(), oProvider.GetSiteSettings("ABC") })
			{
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
			}
			Assert.Equal(SiteTypes.SecondarySite, oProvider.GetSiteSettings("GHI").SiteType);
		}

		[Fact]
		public void UnknownSiteThrowsAndItsFinalizerIsHarmless()
		{
			SMSProvider oProvider = new SMSProvider(".", "", "");
			Assert.Throws<ManagementException>(() => oProvider.GetSiteSettings("ZZZ"));
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.Equal("ABC", oProvider.GetSiteSettings().SiteCode);
		}
	}
}

/*
 * Tests create, read back and delete site systems and the roles placed on them through the central
 * site's settings, checking results on fresh settings objects. A system and each of its roles are
 * stored as resource-use rows that share one NAL path. RowsOn counts those rows with a direct WQL
 * query, which shows how many rows a role change adds or removes. Further tests cover each point
 * type's own collection, the IIS port list and its preferred port, the default management point
 * and the database fullness alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	/// <summary>These tests edit the central site's shared role rows and components, so they stay in one class.</summary>
	public class SiteSystemsTests
	{
		/// <summary>
		/// Casts a non-generic collection to a typed list so that LINQ calls such as Single and
		/// Select can run on it.
		/// </summary>
		private static List<T> List<T>(System.Collections.IEnumerable cItems)
		{
			return cItems.Cast<T>().ToList();
		}

		private static int RowsOn(SMSSiteSettings s, string sNALPath)
		{
			// The NAL path goes inside a double-quoted WQL string. Backslashes are doubled before
			// quotes are escaped, so the backslash added before each quote is not doubled again.
			// Example: one backslash and one quote become two backslashes and a backslash-quote.
			return List<object>(s.Connection.ExecuteQuery("SELECT * FROM SMS_SCI_SysResUse WHERE NALPath=\"" + sNALPath.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"", s.Context)).Count;
		}

		[Fact]
		public void SiteSystems()
		{
			SMSSiteSettings s = Site.Settings();
			// One system is created by server name and one by UNC share; for the share, the
			// machine name is expected to be the server part of the path.
			SMSSiteSystem oServer = s.SiteSystems.Create(SiteSystemTypes.WindowsNTServer, "SYSSERVER1");
			SMSSiteSystem oShare = s.SiteSystems.Create(SiteSystemTypes.WindowsNTShare, "\\\\SYSSERVER2\\share");

			List<SMSSiteSystem> alRead = List<SMSSiteSystem>(Site.Settings().SiteSystems);
			SMSSiteSystem oRead = alRead.Single(o => o.MachineName == "SYSSERVER1");
			Assert.Equal("SYSSERVER1", oRead.DisplayName);
			Assert.Equal(oServer.NALPath, oRead.NALPath);
			Assert.Equal(oServer.WMIRelPath, oRead.WMIRelPath);
			Assert.Equal(SiteSystemTypes.WindowsNTServer, oRead.SiteSystemType);
			Assert.Equal("ABC", oRead.SiteCode);
			SMSSiteSystem oReadShare = alRead.Single(o => o.MachineName == "SYSSERVER2");
			Assert.Equal(SiteSystemTypes.WindowsNTShare, oReadShare.SiteSystemType);
			// The share's display name keeps the full UNC path, while the server's display name is
			// its plain machine name.
			Assert.Equal("\\\\SYSSERVER2\\share", oReadShare.DisplayName);

			// Adding a role adds a second row on the same NAL path: one row for the system and one
			// for the role.
			oServer.IsDistributionPoint = true;
			Assert.Equal(2, RowsOn(s, oServer.NALPath));
			// Deleting the system removes every row on its path, including role rows, so the count
			// is zero rather than one.
			s.SiteSystems.Delete(oServer);
			Assert.Equal(0, RowsOn(Site.Settings(), oServer.NALPath));
			Assert.DoesNotContain(List<SMSSiteSystem>(Site.Settings().SiteSystems), o => o.MachineName == "SYSSERVER1");
		}

		[Fact]
		public void RolesOnASiteSystem()
		{
			SMSSiteSettings s = Site.Settings();
			SMSSiteSystem oSystem = s.SiteSystems.Create(SiteSystemTypes.WindowsNTServer, "ROLESERVER");
			// A newly created system has no roles.
			Assert.False(oSystem.IsDistributionPoint || oSystem.IsClientAccessPoint || oSystem.IsServerLocatorPoint || oSystem.IsManagementPoint || oSystem.IsReportingPoint);

			oSystem.IsDistributionPoint = true;
			oSystem.IsClientAccessPoint = true;
			oSystem.IsServerLocatorPoint = true;
			oSystem.IsManagementPoint = true;
			oSystem.IsReportingPoint = true;

			// The role flags are read back through a new settings object, and each role object
			// names the same machine.
			SMSSiteSystem oRead = List<SMSSiteSystem>(Site.Settings().SiteSystems).Single(o => o.MachineName == "ROLESERVER");
			Assert.True(oRead.IsDistributionPoint && oRead.IsClientAccessPoint && oRead.IsServerLocatorPoint && oRead.IsManagementPoint && oRead.IsReportingPoint);
			Assert.Equal("ROLESERVER", oRead.DistributionPoint.MachineName);
			Assert.Equal("ROLESERVER", oRead.ClientAccessPoint.MachineName);
			Assert.Equal("ROLESERVER", oRead.ServerLocatorPoint.MachineName);
			Assert.Equal("ROLESERVER", oRead.ManagementPoint.MachineName);
			Assert.Equal("ROLESERVER", oRead.ReportingPoint.MachineName);
			// Six rows: one for the system and one for each of the five roles.
			Assert.Equal(6, RowsOn(s, oSystem.NALPath));

			// Roles are cleared through the read object, yet the original object then reports null
			// for each role, so the role getters must read current state rather than a cached
			// value.
			oRead.IsDistributionPoint = false;
			oRead.IsClientAccessPoint = false;
			oRead.IsServerLocatorPoint = false;
			oRead.IsManagementPoint = false;
			oRead.IsReportingPoint = false;
			Assert.Null(oSystem.DistributionPoint);
			Assert.Null(oSystem.ClientAccessPoint);
			Assert.Null(oSystem.ServerLocatorPoint);
			Assert.Null(oSystem.ManagementPoint);
			Assert.Null(oSystem.ReportingPoint);
			// Only the system's own row is left.
			Assert.Equal(1, RowsOn(Site.Settings(), oSystem.NALPath));
		}

		[Fact]
		public void DistributionPoints()
		{
			SMSSiteSettings s = Site.Settings();
			// Creating a distribution point also creates its site system; BITS is expected to
			// start off.
			SMSDistributionPoint oDP = s.DistributionPoints.Create(SiteSystemTypes.WindowsNTServer, "DPSERVER");
			Assert.False(oDP.BITSEnabled);
			oDP.BITSEnabled = true;

			SMSDistributionPoint oRead = List<SMSDistributionPoint>(Site.Settings().DistributionPoints).Single(o => o.MachineName == "DPSERVER");
			Assert.True(oRead.BITSEnabled);
			// The role links back to its system, which has the same NAL path.
			Assert.Equal(oDP.NALPath, oRead.SiteSystem.NALPath);
			// Deleting the role keeps the site system, so one row remains on the path.
			s.DistributionPoints.Delete(oRead);
			Assert.DoesNotContain(List<SMSDistributionPoint>(Site.Settings().DistributionPoints), o => o.MachineName == "DPSERVER");
			Assert.Equal(1, RowsOn(s, oDP.NALPath));
		}

		[Fact]
		public void ManagementPoints()
		{
			SMSSiteSettings s = Site.Settings();
			// The point is found again by machine name, with the same WMI path, and its SiteSystem
			// names the same machine.
			SMSManagementPoint oMP = s.ManagementPoints.Create("MPSERVER");
			SMSManagementPoint oRead = List<SMSManagementPoint>(Site.Settings().ManagementPoints).Single(o => o.MachineName == "MPSERVER");
			Assert.Equal(oMP.WMIRelPath, oRead.WMIRelPath);
			Assert.Equal("MPSERVER", oRead.SiteSystem.MachineName);
			s.ManagementPoints.Delete(oRead);
			Assert.DoesNotContain(List<SMSManagementPoint>(Site.Settings().ManagementPoints), o => o.MachineName == "MPSERVER");
		}

		[Fact]
		public void ReportingPoints()
		{
			SMSSiteSettings s = Site.Settings();
			// Three overloads: defaults only, a custom folder, and a folder with a protocol and a
			// port.
			SMSReportingPoint oDefault = s.ReportingPoints.Create("RPSERVER1");
			SMSReportingPoint oFolder = s.ReportingPoints.Create("RPSERVER2", "Reports2");
			SMSReportingPoint oSecure = s.ReportingPoints.Create("RPSERVER3", "Reports3", TransferProtocols.HTTPS, 443);

			List<SMSReportingPoint> alRead = List<SMSReportingPoint>(Site.Settings().ReportingPoints);
			SMSReportingPoint oRead = alRead.Single(o => o.MachineName == "RPSERVER1");
			// With no folder given, the expected folder name is built from the site code, and port
			// 80 with HTTP are expected as the defaults.
			Assert.Equal("SMSReporting_ABC", oRead.ReportFolder);
			Assert.Equal(80, oRead.Port);
			Assert.Equal(TransferProtocols.HTTP, oRead.Protocol);
			Assert.Equal("Reports2", alRead.Single(o => o.MachineName == "RPSERVER2").ReportFolder);
			oRead = alRead.Single(o => o.MachineName == "RPSERVER3");
			Assert.Equal(443, oRead.Port);
			Assert.Equal(TransferProtocols.HTTPS, oRead.Protocol);
			Assert.Equal("RPSERVER3", oRead.SiteSystem.MachineName);

			// Deleting through the objects returned by Create, not the read ones, must also work.
			foreach (SMSReportingPoint oPoint in new SMSReportingPoint[] { oDefault, oFolder, oSecure })
				s.ReportingPoints.Delete(oPoint);
			Assert.DoesNotContain(List<SMSReportingPoint>(Site.Settings().ReportingPoints), o => o.MachineName.StartsWith("RPSERVER"));
		}

		[Fact]
		public void ClientAccessPoints()
		{
			SMSSiteSettings s = Site.Settings();
			// Created on a share: the machine name is expected to be the server part of the UNC
			// path, and the type is expected to stay a share.
			SMSClientAccessPoint oCAP = s.ClientAccessPoints.Create(SiteSystemTypes.WindowsNTShare, "\\\\CAPSERVER\\cap");
			SMSClientAccessPoint oRead = List<SMSClientAccessPoint>(Site.Settings().ClientAccessPoints).Single(o => o.MachineName == "CAPSERVER");
			Assert.Equal(oCAP.NALPath, oRead.NALPath);
			Assert.Equal(SiteSystemTypes.WindowsNTShare, oRead.SiteSystemType);
			s.ClientAccessPoints.Delete(oRead);
			Assert.DoesNotContain(List<SMSClientAccessPoint>(Site.Settings().ClientAccessPoints), o => o.MachineName == "CAPSERVER");
		}

		[Fact]
		public void ServerLocatorPoints()
		{
			SMSSiteSettings s = Site.Settings();
			// Found again by machine name with the same NAL path, then deleted through the read
			// object.
			SMSServerLocatorPoint oSLP = s.ServerLocatorPoints.Create("SLPSERVER");
			SMSServerLocatorPoint oRead = List<SMSServerLocatorPoint>(Site.Settings().ServerLocatorPoints).Single(o => o.MachineName == "SLPSERVER");
			Assert.Equal(oSLP.NALPath, oRead.NALPath);
			s.ServerLocatorPoints.Delete(oRead);
			Assert.DoesNotContain(List<SMSServerLocatorPoint>(Site.Settings().ServerLocatorPoints), o => o.MachineName == "SLPSERVER");
		}

		[Fact]
		public void IISPorts()
		{
			SMSSiteSettings s = Site.Settings();
			SMSIISPorts oPorts = s.IISPorts;
			// Two ports with 80 preferred are expected at the start; the indexer looks an entry up
			// by port number, not by position.
			Assert.Equal(2, oPorts.Count);
			Assert.Equal(80, oPorts.PreferedPort);
			Assert.Equal("Alternate Site", oPorts[8080].Description);
			Assert.Equal(new int[] { 80, 8080 }, List<SMSIISPort>(oPorts).Select(o => o.Port));

			// A second entry for a port already added is given another description; after the
			// save, the test expects one entry with the first description.
			oPorts.Add(new SMSIISPort(8443, "Secure Site"));
			oPorts.Add(new SMSIISPort(8443, "Duplicate"));
			// Removal works by port number and by entry, and afterwards the indexer returns null
			// for a missing port.
			oPorts.Remove(8080);
			oPorts.Remove(oPorts[80]);
			Assert.True(oPorts.PortDefined(8443));
			Assert.Null(oPorts[80]);
			oPorts.SaveSettings();
			// RefreshSettings after the save must keep the saved list.
			oPorts.RefreshSettings();

			foreach (SMSIISPorts oRead in new SMSIISPorts[] { oPorts, Site.Settings().IISPorts })
			{
				Assert.Equal(1, oRead.Count);
				Assert.Equal("Secure Site", oRead[8443].Description);
				// With the preferred port removed, the only remaining port is expected to become
				// preferred.
				Assert.Equal(8443, oRead.PreferedPort);
			}

			oPorts.Clear();
			// An empty description is accepted and saved as one entry.
			oPorts.Add(new SMSIISPort(8000, ""));
			oPorts.SaveSettings();
			Assert.Equal(1, Site.Settings().IISPorts.Count);

			// The starting ports are put back with 8080 made preferred, and a fresh read shows
			// that choice persisted.
			oPorts.Clear();
			oPorts.Add(new SMSIISPort(80, "Default Web Site"));
			oPorts.Add(new SMSIISPort(8080, "Alternate Site"));
			oPorts.PreferedPort = 8080;
			oPorts.SaveSettings();
			Assert.Equal(8080, Site.Settings().IISPorts.PreferedPort);
		}

		[Fact]
		public void DefaultManagementPoint()
		{
			SMSSiteSettings s = Site.Settings();
			SMSManagementPoint oFirst = s.ManagementPoints.Create("DEFMP1");
			SMSManagementPoint oSecond = s.ManagementPoints.Create("DEFMP2");
			SMSManagementPointComponentConfiguration oConfig = s.ComponentConfigurations.ManagementPoint;

			// The default is pointed at one management point and then at another, so the test
			// checks that the earlier point's flag is cleared, not just that the new one is set.
			oConfig.DefaultMPSystem = oFirst;
			oConfig.SaveSettings();
			oConfig.DefaultMPSystem = oSecond;
			oConfig.SaveSettings();
			oConfig.RefreshSettings();

			SMSManagementPointComponentConfiguration oRead = Site.Settings().ComponentConfigurations.ManagementPoint;
			Assert.Equal(DefaultMPTypes.MPServer, oRead.DefaultMPType);
			Assert.Equal("DEFMP2", oRead.DefaultMPSystem.MachineName);
			Assert.Equal("DEFMP2", oConfig.DefaultMPSystem.MachineName);
			// MPDefault is an embedded value on each point's own row: 1 on the current default and
			// 0 on the other.
			Assert.Equal(0u, MPDefaultFlag(s, oFirst));
			Assert.Equal(1u, MPDefaultFlag(s, oSecond));

			// Setting an NLB address switches the type to NLB and clears the flag on the previous
			// default point.
			oConfig.DefaultMPNLBAddress = "nlb.example.test";
			oConfig.SaveSettings();
			oRead = Site.Settings().ComponentConfigurations.ManagementPoint;
			Assert.Equal(DefaultMPTypes.NLB, oRead.DefaultMPType);
			Assert.Equal("nlb.example.test", oRead.DefaultMPNLBAddress);
			Assert.Equal(0u, MPDefaultFlag(s, oSecond));

			// The type None saves with no target.
			oConfig.DefaultMPType = DefaultMPTypes.None;
			oConfig.SaveSettings();
			Assert.Equal(DefaultMPTypes.None, Site.Settings().ComponentConfigurations.ManagementPoint.DefaultMPType);
		}

		[Fact]
		public void DefaultManagementPointNeedsItsTarget()
		{
			SMSManagementPointComponentConfiguration oConfig = Site.Settings().ComponentConfigurations.ManagementPoint;
			// Each type is set with no target given on this object, and the save, not the setter,
			// is expected to throw an ArgumentException.
			oConfig.DefaultMPType = DefaultMPTypes.MPServer;
			Assert.Throws<ArgumentException>(() => oConfig.SaveSettings());
			oConfig.DefaultMPType = DefaultMPTypes.NLB;
			Assert.Throws<ArgumentException>(() => oConfig.SaveSettings());
		}

		/// <summary>
		/// Fetches the point's row by its WMI path and returns its MPDefault embedded value as a
		/// uint.
		/// </summary>
		private static uint MPDefaultFlag(SMSSiteSettings s, SMSManagementPoint oMP)
		{
			return (uint)s.GetEmbeddedProperty(s.Connection.GetObject(oMP.WMIRelPath, s.Context), "MPDefault").GetPropertyValue("Value");
		}

		[Fact]
		public void DatabaseFullnessAlert()
		{
			SMSDataProcessingAndStorageComponentConfiguration oConfig = Site.Settings().ComponentConfigurations.DataProcessingAndStorage;
			// The alert is expected to start on at 80 percent; both changed values must persist
			// through SaveSettings.
			Assert.True(oConfig.CreateStatusMessageWhenFull);
			Assert.Equal(80, oConfig.PercentageFullForStatusMessage);
			oConfig.CreateStatusMessageWhenFull = false;
			oConfig.PercentageFullForStatusMessage = 95;
			oConfig.SaveSettings();

			SMSDataProcessingAndStorageComponentConfiguration oRead = Site.Settings().ComponentConfigurations.DataProcessingAndStorage;
			Assert.False(oRead.CreateStatusMessageWhenFull);
			Assert.Equal(95, oRead.PercentageFullForStatusMessage);
		}
	}
}

/*
 * Edits the site's client agents, client push installation, component configurations and discovery
 * methods through Site.Settings(), then reads them again and checks that each change was stored.
 * Every test follows the same order: assert the expected starting values, set new ones, call
 * SaveSettings, fetch a second settings object and compare. Schedules are built by Token and
 * compared by AssertToken through their token strings. RunCount reads a component's embedded "Run
 * Count" value so the discovery tests can check that setting RunNow led to one more run.
 */
using System;
using System.Linq;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	/// <summary>These tests edit the central site's shared agents and components, so they stay in one class.</summary>
	public class ClientSettingsTests
	{
		/// <summary>
		/// Builds an hourly interval token with a fixed start time, so two calls with the same
		/// iHours give equal token strings; for example, Token(3) on both sides of AssertToken
		/// passes.
		/// </summary>
		private static SMSScheduleToken Token(int iHours)
		{
			return new SMSScheduleToken_RecurInterval(IntervalTypes.Hours, iHours, new DateTime(2024, 2, 3, 4, 5, 0));
		}

		/// <summary>
		/// Compares tokens by GetTokenString rather than by reference, so a token built locally can
		/// be matched against one read back from the site.
		/// </summary>
		private static void AssertToken(SMSScheduleToken oExpected, SMSScheduleToken oActual)
		{
			Assert.Equal(oExpected.GetTokenString(), oActual.GetTokenString());
		}

		[Fact]
		public void SoftwareDistributionAgent()
		{
			SMSSoftwareDistributionClientAgent a = Site.Settings().ClientAgents.AdvertisedPrograms;
			Assert.True(a.Enabled);
			// These are the site's expected starting values, so the test depends on the agent
			// holding them when it begins.
			Assert.Equal(new int[] { 0, 3010 }, a.SuccessReturnCodes);
			Assert.Empty(a.LogoffReturnCodes);
			Assert.True(a.NotificationOpensARP);
			Assert.Equal(CountdownSoundSettings.OnlyPlayWhenCountdownBeginsAndEnds, a.CountdownSounds);
			a.Enabled = false;
			a.ClientCannotChangeAgentSettings = true;
			a.ProgramPollingInterval = 90;
			a.PolicyPollingInterval = 45;
			a.NotificationOpensARP = false;
			a.DisplayNotificationMessage = false;
			a.PlaySound = true;
			a.ProvideCountdown = false;
			a.CountdownTime = 10;
			a.ShowAdvertNotificationIcons = false;
			a.CountdownSounds = CountdownSoundSettings.PlayRepeatedlyDuringCountdown;
			a.SuccessReturnCodes = new int[] { 0 };
			a.RebootReturnCodes = new int[] { 3010, 1641 };
			a.LogoffReturnCodes = new int[] { 7 };
			// An empty array is saved here, and Assert.Empty on the read-back confirms that the
			// empty list persists.
			a.ExecutionFailureRetryErrorCodes = new int[0];
			a.ExecutionFailureRetryCount = 5;
			a.ExecutionFailureRetryInterval = 20;
			a.SaveSettings();

			SMSSoftwareDistributionClientAgent r = Site.Settings().ClientAgents.AdvertisedPrograms;
			Assert.False(r.Enabled || r.NotificationOpensARP || r.DisplayNotificationMessage || r.ProvideCountdown || r.ShowAdvertNotificationIcons);
			Assert.True(r.ClientCannotChangeAgentSettings && r.PlaySound);
			// Five integer settings are packed into one array so a single Assert.Equal checks them
			// in setter order: 90, 45, 10, 5 and 20.
			Assert.Equal(new int[] { 90, 45, 10, 5, 20 }, new int[] { r.ProgramPollingInterval, r.PolicyPollingInterval, r.CountdownTime, r.ExecutionFailureRetryCount, r.ExecutionFailureRetryInterval });
			Assert.Equal(CountdownSoundSettings.PlayRepeatedlyDuringCountdown, r.CountdownSounds);
			Assert.Equal(new int[] { 0 }, r.SuccessReturnCodes);
			Assert.Equal(new int[] { 3010, 1641 }, r.RebootReturnCodes);
			Assert.Equal(new int[] { 7 }, r.LogoffReturnCodes);
			Assert.Empty(r.ExecutionFailureRetryErrorCodes);
		}

		[Fact]
		public void HardwareInventoryAgent()
		{
			SMSHardwareInventoryClientAgent a = Site.Settings().ClientAgents.HardwareInventory;
			Assert.Equal(250, a.MaxCustomMIFSize);
			Assert.NotNull(a.InventorySchedule);
			a.Enabled = false;
			// Token(3) replaces the existing schedule; the same agent's schedule is cleared with
			// null after the read-back.
			a.InventorySchedule = Token(3);
			a.MaxCustomMIFSize = 500;
			a.LegacyClient_CollectIDMIFFiles = true;
			a.LegacyClient_CollectNOIDMIFFiles = false;
			a.AdvancedClient_CollectIDMIFFiles = false;
			a.AdvancedClient_CollectNOIDMIFFiles = true;
			a.SaveSettings();

			SMSHardwareInventoryClientAgent r = Site.Settings().ClientAgents.HardwareInventory;
			Assert.False(r.Enabled);
			AssertToken(Token(3), r.InventorySchedule);
			Assert.Equal(500, r.MaxCustomMIFSize);
			Assert.Equal(new bool[] { true, false, false, true }, new bool[] { r.LegacyClient_CollectIDMIFFiles, r.LegacyClient_CollectNOIDMIFFiles, r.AdvancedClient_CollectIDMIFFiles, r.AdvancedClient_CollectNOIDMIFFiles });

			// Saving a null schedule must leave no schedule at all, so the next read returns null
			// rather than the earlier Token(3).
			r.InventorySchedule = null;
			r.SaveSettings();
			Assert.Null(Site.Settings().ClientAgents.HardwareInventory.InventorySchedule);
		}

		[Fact]
		public void SoftwareInventoryAgent()
		{
			SMSSoftwareInventoryClientAgent a = Site.Settings().ClientAgents.SoftwareInventory;
			Assert.True(a.ReportFileDetails && a.ReportProductDetails);
			// Expects the first inventoried type to be "*.exe" and the first collected type to
			// have MaxSize 1024 before anything is added.
			Assert.Equal("*.exe", a.InventoriedFileTypes[0].Name);
			Assert.Equal(1024, a.CollectedFileTypes[0].MaxSize);
			a.Enabled = false;
			a.InventorySchedule = Token(6);
			a.ReportFileDetails = false;
			a.ReportProductDetails = true;
			// The read-back check shows the constructor's three flags map in order to
			// IncludeSubDirectories, ExcludeEncryptedAndCompressedFiles and
			// ExcludeFilesInWindowsDirectory.
			SMSInventoriedFileType oDll = new SMSInventoriedFileType("*.dll", "C:\\Program Files", false, true, false);
			oDll.InventoryAllClientHardDisks = false;
			a.InventoriedFileTypes.Add(oDll);
			// Clearing before adding leaves exactly one collected type, which the later Count
			// check of 1 relies on.
			a.CollectedFileTypes.Clear();
			a.CollectedFileTypes.Add(new SMSCollectedFileType("*.ini", "*", true, false, 64));
			a.SaveSettings();

			SMSSoftwareInventoryClientAgent r = Site.Settings().ClientAgents.SoftwareInventory;
			Assert.False(r.Enabled || r.ReportFileDetails);
			Assert.True(r.ReportProductDetails);
			AssertToken(Token(6), r.InventorySchedule);
			Assert.Equal(2, r.InventoriedFileTypes.Count);
			SMSInventoriedFileType oType = r.InventoriedFileTypes[1];
			Assert.Equal(new object[] { "*.dll", "C:\\Program Files", false, true, false },
				new object[] { oType.Name, oType.Path, oType.IncludeSubDirectories, oType.ExcludeEncryptedAndCompressedFiles, oType.ExcludeFilesInWindowsDirectory });
			Assert.Equal(1, r.CollectedFileTypes.Count);
			SMSCollectedFileType oFile = r.CollectedFileTypes[0];
			// The collected type was built with path "*" and reads back with
			// InventoryAllClientHardDisks true; its third and fourth constructor arguments come
			// back as IncludeSubDirectories true and ExcludeEncryptedAndCompressedFiles false.
			Assert.Equal(new object[] { "*.ini", true, true, false, 64 },
				new object[] { oFile.Name, oFile.InventoryAllClientHardDisks, oFile.IncludeSubDirectories, oFile.ExcludeEncryptedAndCompressedFiles, oFile.MaxSize });
			// These steps change only the read object and are not saved; they check that Path
			// keeps "D:\Config" after InventoryAllClientHardDisks is turned off.
			oFile.Path = "D:\\Config";
			oFile.InventoryAllClientHardDisks = false;
			Assert.Equal("D:\\Config", oFile.Path);
		}

		[Fact]
		public void SoftwareMeteringAgent()
		{
			SMSSoftwareMeteringClientAgent a = Site.Settings().ClientAgents.SoftwareMetering;
			Assert.NotNull(a.DataCollectionSchedule);
			// The metering agent starts with a data collection schedule and no rules download
			// schedule; the test swaps both, so the read-back expects null and a token in the
			// opposite places.
			Assert.Null(a.MeteringRulesDownloadSchedule);
			a.Enabled = false;
			a.DataCollectionSchedule = null;
			a.MeteringRulesDownloadSchedule = Token(12);
			a.SaveSettings();

			SMSSoftwareMeteringClientAgent r = Site.Settings().ClientAgents.SoftwareMetering;
			Assert.False(r.Enabled);
			Assert.Null(r.DataCollectionSchedule);
			AssertToken(Token(12), r.MeteringRulesDownloadSchedule);
		}

		[Fact]
		public void RemoteToolsAgent()
		{
			SMSRemoteToolsClientAgent a = Site.Settings().ClientAgents.RemoteTools;
			Assert.Equal(RemoteControlAccessLevels.Limited, a.RemoteControlAccessLevel);
			Assert.Equal(RemoteAssistanceAccessLevels.RemoteViewing, a.RemoteAssistanceAccessLevel);
			Assert.Equal(VisualIndicatorTypes.IconOnTaskbar, a.VisualIndicator);
			Assert.Equal(new string[] { "CORP\\Helpdesk" }, a.PermittedViewers.Cast<string>());
			// Two permissions are saved before the access level is set to its existing value
			// Limited, and the next asserts show that RemoteAccessAllowed is unchanged by that
			// assignment.
			bool bChat = a.RemoteAccessAllowed.ExchangeTextMessagesWithClient, bReboot = a.RemoteAccessAllowed.RestartClientComputer;
			a.RemoteControlAccessLevel = RemoteControlAccessLevels.Limited;
			Assert.Equal(bChat, a.RemoteAccessAllowed.ExchangeTextMessagesWithClient);
			Assert.Equal(bReboot, a.RemoteAccessAllowed.RestartClientComputer);

			a.Enabled = false;
			a.UsersCannotChangePolicy = true;
			a.DoNotInstallOnXPPlus = true;
			a.ManageRemoteAssistanceSettings = true;
			a.OverrideRemoveAssistanceUserSettings = true;
			a.DisplayMessageToAskForPermissions = true;
			a.DisplayMessageOnWin98ClientsOnly = true;
			a.RemoteAssistanceAccessLevel = RemoteAssistanceAccessLevels.FullControl;
			a.VisualIndicator = VisualIndicatorTypes.Desktop;
			a.DisplayVisualIndicatorWhenNoSessionIsActive = true;
			a.PlaySoundOption = PlaySoundOptions.WhenSessionBeginsAndEnds;
			a.CompressionLevel = CompressionLevels.High;
			a.InstallAcceleration = false;
			a.RemoteControlAccessLevel = RemoteControlAccessLevels.Full;
			// PermittedViewers is appended to while CompatibleDrivers is cleared first, so the
			// read-back expects two viewers but only one driver.
			a.PermittedViewers.Add("CORP\\Admins");
			a.CompatibleDrivers.Clear();
			a.CompatibleDrivers.Add("mirror.sys");
			a.SaveSettings();

			SMSRemoteToolsClientAgent r = Site.Settings().ClientAgents.RemoteTools;
			Assert.False(r.Enabled || r.InstallAcceleration);
			Assert.True(r.UsersCannotChangePolicy && r.DoNotInstallOnXPPlus && r.ManageRemoteAssistanceSettings && r.OverrideRemoveAssistanceUserSettings
				&& r.DisplayMessageToAskForPermissions && r.DisplayMessageOnWin98ClientsOnly && r.DisplayVisualIndicatorWhenNoSessionIsActive);
			Assert.Equal(RemoteAssistanceAccessLevels.FullControl, r.RemoteAssistanceAccessLevel);
			Assert.Equal(VisualIndicatorTypes.Desktop, r.VisualIndicator);
			Assert.Equal(PlaySoundOptions.WhenSessionBeginsAndEnds, r.PlaySoundOption);
			Assert.Equal(CompressionLevels.High, r.CompressionLevel);
			Assert.Equal(RemoteControlAccessLevels.Full, r.RemoteControlAccessLevel);
			Assert.Equal(new string[] { "CORP\\Helpdesk", "CORP\\Admins" }, r.PermittedViewers.Cast<string>());
			Assert.Equal(new string[] { "mirror.sys" }, r.CompatibleDrivers.Cast<string>());

			// A second save sets both enums to None and checks that None is stored and read back
			// for each.
			r.RemoteControlAccessLevel = RemoteControlAccessLevels.None;
			r.VisualIndicator = VisualIndicatorTypes.None;
			r.SaveSettings();
			SMSRemoteToolsClientAgent n = Site.Settings().ClientAgents.RemoteTools;
			Assert.Equal(RemoteControlAccessLevels.None, n.RemoteControlAccessLevel);
			Assert.Equal(VisualIndicatorTypes.None, n.VisualIndicator);
		}

		[Fact]
		public void ClientPushInstallation()
		{
			SMSClientPushInstallation a = Site.Settings().ClientInstallationMethods.ClientPushInstallation;
			// Push installation is expected to start disabled with the AdvancedClient type before
			// the test turns it on.
			Assert.False(a.Enabled);
			Assert.Equal(PushInstallationClientTypes.AdvancedClient, a.PushClientType);
			a.Enabled = true;
			a.InstallOnSiteSystems = true;
			a.InstallOnWorkstations = false;
			a.InstallOnServers = true;
			a.InstallOnDomainControllers = false;
			a.PushClientType = PushInstallationClientTypes.PlatformDependent;
			a.SaveSettings();

			SMSClientPushInstallation r = Site.Settings().ClientInstallationMethods.ClientPushInstallation;
			Assert.Equal(new bool[] { true, true, false, true, false }, new bool[] { r.Enabled, r.InstallOnSiteSystems, r.InstallOnWorkstations, r.InstallOnServers, r.InstallOnDomainControllers });
			Assert.Equal(PushInstallationClientTypes.PlatformDependent, r.PushClientType);
			// A second save with LegacyClient checks that a further PushClientType value is
			// stored.
			r.PushClientType = PushInstallationClientTypes.LegacyClient;
			r.SaveSettings();
			Assert.Equal(PushInstallationClientTypes.LegacyClient, Site.Settings().ClientInstallationMethods.ClientPushInstallation.PushClientType);
		}

		[Fact]
		public void SoftwareDistributionComponent()
		{
			SMSSoftwareDistributionComponentConfiguration a = Site.Settings().ComponentConfigurations.SoftwareDistribution;
			Assert.Equal("D:\\SMSPKG", a.StoredPackageLocation);
			a.StoredPackageLocation = "E:\\Packages";
			a.MaxConcurrentNumberOfPackages = 4;
			a.MaxConcurrentThreadsPerPackage = 8;
			a.DPNumRetries = 50;
			a.DPRetryDelay = 15;
			a.CAPNumRetries = 70;
			a.CAPRetryDelay = 25;
			a.SendPackageFromNearestSite = false;
			a.SaveSettings();

			SMSSoftwareDistributionComponentConfiguration r = Site.Settings().ComponentConfigurations.SoftwareDistribution;
			Assert.Equal("E:\\Packages", r.StoredPackageLocation);
			// The expected numbers follow the setter order: 4 packages, 8 threads per package,
			// then DPNumRetries 50, DPRetryDelay 15, CAPNumRetries 70 and CAPRetryDelay 25.
			Assert.Equal(new int[] { 4, 8, 50, 15, 70, 25 }, new int[] { r.MaxConcurrentNumberOfPackages, r.MaxConcurrentThreadsPerPackage, r.DPNumRetries, r.DPRetryDelay, r.CAPNumRetries, r.CAPRetryDelay });
			Assert.False(r.SendPackageFromNearestSite);
		}

		[Fact]
		public void StatusReporting()
		{
			SMSStatusReportingComponentConfiguration a = Site.Settings().ComponentConfigurations.StatusReporting;
			Assert.Equal(StatusReportingLevels.ErrorAndWarningMilestones, a.ServerReportingLevel);
			Assert.True(a.ServerReportDetailsOnFailure);
			Assert.Equal(StatusReportingLevels.ErrorMilestones, a.ClientLoggingLevel);
			a.ServerReportingLevel = StatusReportingLevels.AllMilestones;
			a.ServerReportDetailsOnFailure = false;
			a.ServerLoggingLevel = StatusReportingLevels.AllMilestonesAndAllDetails;
			a.ClientReportingLevel = StatusReportingLevels.None;
			a.ClientReportDetailsOnFailure = true;
			a.ClientLoggingLevel = StatusReportingLevels.ErrorAndWarningMilestones;
			a.ClientLogDetailsOnFailure = true;
			a.SaveSettings();

			SMSStatusReportingComponentConfiguration r = Site.Settings().ComponentConfigurations.StatusReporting;
			Assert.Equal(new StatusReportingLevels[] { StatusReportingLevels.AllMilestones, StatusReportingLevels.AllMilestonesAndAllDetails, StatusReportingLevels.None, StatusReportingLevels.ErrorAndWarningMilestones },
				new StatusReportingLevels[] { r.ServerReportingLevel, r.ServerLoggingLevel, r.ClientReportingLevel, r.ClientLoggingLevel });
			Assert.Equal(new bool[] { false, true, false, true }, new bool[] { r.ServerReportDetailsOnFailure, r.ServerLogDetailsOnFailure, r.ClientReportDetailsOnFailure, r.ClientLogDetailsOnFailure });
		}

		/// <summary>
		/// Reads the "Run Count" embedded property of the named component's settings object and
		/// converts its "Value" to int.
		/// </summary>
		private static int RunCount(SMSSiteSettings s, string sComponent)
		{
			return Convert.ToInt32(s.GetEmbeddedProperty(s.SMS_SCI_Component(sComponent), "Run Count").GetPropertyValue("Value"));
		}

		[Fact]
		public void WindowsUserAndGroupAndHeartbeatDiscovery()
		{
			SMSSiteSettings s = Site.Settings();
			SMSWindowsUserDiscovery oUsers = s.DiscoveryMethods.WindowsUserDiscovery;
			SMSWindowsUserGroupDiscovery oGroups = s.DiscoveryMethods.WindowsUserGroupDiscovery;
			Assert.Equal(new string[] { "CORP" }, oUsers.Domains.Cast<string>());
			// The run count is captured before saving so the read-back can expect exactly one
			// more; for example, a count of 2 beforehand must read 3 afterwards.
			int iUserRuns = RunCount(s, "SMS_NT_USER_DISCOVERY_AGENT");
			oUsers.Enabled = true;
			// RunNow is saved as true, but the read-back expects it false together with a run
			// count one higher.
			oUsers.RunNow = true;
			oUsers.PollingSchedule = Token(24);
			oUsers.Domains.Add("BRANCH");
			oUsers.SaveSettings();
			oGroups.Enabled = true;
			oGroups.PollingSchedule = Token(2);
			// User discovery keeps "CORP" and appends "BRANCH", while group discovery clears its
			// domains first, so only "GROUPS" remains.
			oGroups.Domains.Clear();
			oGroups.Domains.Add("GROUPS");
			oGroups.SaveSettings();
			SMSHeartbeatDiscovery oHeartbeat = s.DiscoveryMethods.HeartbeatDiscovery;
			Assert.True(oHeartbeat.Enabled);
			oHeartbeat.Enabled = false;
			oHeartbeat.Schedule = Token(7);
			oHeartbeat.SaveSettings();

			// All three discovery methods are saved before a single second Site.Settings() call
			// reads them back.
			SMSSiteSettings r = Site.Settings();
			SMSWindowsUserDiscovery oReadUsers = r.DiscoveryMethods.WindowsUserDiscovery;
			Assert.True(oReadUsers.Enabled);
			Assert.False(oReadUsers.RunNow);
			AssertToken(Token(24), oReadUsers.PollingSchedule);
			Assert.Equal(new string[] { "CORP", "BRANCH" }, oReadUsers.Domains.Cast<string>());
			Assert.Equal(iUserRuns + 1, RunCount(r, "SMS_NT_USER_DISCOVERY_AGENT"));
			SMSWindowsUserGroupDiscovery oReadGroups = r.DiscoveryMethods.WindowsUserGroupDiscovery;
			Assert.True(oReadGroups.Enabled);
			AssertToken(Token(2), oReadGroups.PollingSchedule);
			Assert.Equal(new string[] { "GROUPS" }, oReadGroups.Domains.Cast<string>());
			Assert.False(r.DiscoveryMethods.HeartbeatDiscovery.Enabled);
			AssertToken(Token(7), r.DiscoveryMethods.HeartbeatDiscovery.Schedule);
		}

		[Fact]
		public void NetworkDiscovery()
		{
			SMSNetworkDiscovery a = Site.Settings().DiscoveryMethods.NetworkDiscovery;
			Assert.False(a.Enabled);
			Assert.Equal(NetworkDiscoveryTypes.Topology, a.DiscoveryType);
			// The first subnet, the "CORP" domain and the "public" community name already exist,
			// and the added items are appended after them, so index 0 in the checks holds existing
			// entries and index 1 holds new ones.
			Assert.Equal("255.255.0.0", a.Subnets[0].Mask);
			a.Enabled = true;
			a.DiscoveryType = NetworkDiscoveryTypes.TopologyAndClient;
			a.SlowNetwork = true;
			a.SearchLocalSubnets = false;
			a.SearchLocalDomain = true;
			a.UseLocalDHCP = false;
			a.MaxSNMPHops = 3;
			a.Subnets.Add(new SMSNetworkDiscoverySubnet(false, "10.9.0.0", "255.255.255.0"));
			a.Domains.Add(new SMSNetworkDiscoveryDomain(false, "LAB"));
			a.SNMPCommunityNames.Add("private");
			a.SNMPDevices.Add("router1");
			a.DHCPServers.Add("dhcp1");
			a.Schedules.Add(Token(4));
			// Two schedule tokens of different kinds are added, and the read-back compares the
			// whole list by its token string rather than element by element.
			a.Schedules.Add(new SMSScheduleToken_NonRecurring(new DateTime(2024, 9, 9, 9, 0, 0)));
			a.SaveSettings();

			SMSNetworkDiscovery r = Site.Settings().DiscoveryMethods.NetworkDiscovery;
			Assert.True(r.Enabled && r.SlowNetwork && r.SearchLocalDomain);
			Assert.False(r.SearchLocalSubnets || r.UseLocalDHCP);
			Assert.Equal(NetworkDiscoveryTypes.TopologyAndClient, r.DiscoveryType);
			Assert.Equal(3, r.MaxSNMPHops);
			Assert.Equal(2, r.Subnets.Count);
			Assert.True(r.Subnets[0].Enabled);
			Assert.Equal(new object[] { false, "10.9.0.0", "255.255.255.0" }, new object[] { r.Subnets[1].Enabled, r.Subnets[1].Subnet, r.Subnets[1].Mask });
			Assert.Equal(new object[] { true, "CORP", false, "LAB" }, new object[] { r.Domains[0].Enabled, r.Domains[0].Domain, r.Domains[1].Enabled, r.Domains[1].Domain });
			Assert.Equal(new string[] { "public", "private" }, r.SNMPCommunityNames.Cast<string>());
			Assert.Equal(new string[] { "router1" }, r.SNMPDevices.Cast<string>());
			Assert.Equal(new string[] { "dhcp1" }, r.DHCPServers.Cast<string>());
			Assert.Equal(a.Schedules.GetTokenString(), r.Schedules.GetTokenString());

			// A second save changes only DiscoveryType and checks that a third enum value
			// round-trips.
			r.DiscoveryType = NetworkDiscoveryTypes.TopologyClientAndClientOS;
			r.SaveSettings();
			Assert.Equal(NetworkDiscoveryTypes.TopologyClientAndClientOS, Site.Settings().DiscoveryMethods.NetworkDiscovery.DiscoveryType);
		}

		[Fact]
		public void DirectoryDiscovery()
		{
			SMSSiteSettings s = Site.Settings();
			SMSActiveDirectoryUserDiscovery oUsers = s.DiscoveryMethods.ActiveDirectoryUserDiscovery;
			SMSActiveDirectorySystemDiscovery oSystems = s.DiscoveryMethods.ActiveDirectorySystemDiscovery;
			SMSActiveDirectorySystemGroupDiscovery oGroups = s.DiscoveryMethods.ActiveDirectorySystemGroupDiscovery;
			// The first Active Directory container is expected to be recursive without groups; the
			// added one is built with Recursive false and IncludeGroups true, so index 1 shows its
			// own values.
			Assert.True(oUsers.Containers[0].Recursive);
			Assert.False(oUsers.Containers[0].IncludeGroups);
			// Only system discovery has RunNow set, so its run count is the one checked for an
			// increase of one.
			int iRuns = RunCount(s, "SMS_AD_SYSTEM_DISCOVERY_AGENT");
			oUsers.Enabled = true;
			oUsers.PollingSchedule = Token(8);
			oUsers.Containers.Add(new SMSActiveDirectoryContainer("LDAP://OU=Staff,DC=corp,DC=test", false, true));
			oUsers.SaveSettings();
			oSystems.Enabled = true;
			oSystems.RunNow = true;
			oSystems.SaveSettings();
			oGroups.Enabled = true;
			oGroups.PollingSchedule = Token(16);
			oGroups.SaveSettings();

			SMSSiteSettings r = Site.Settings();
			SMSActiveDirectoryUserDiscovery oReadUsers = r.DiscoveryMethods.ActiveDirectoryUserDiscovery;
			Assert.True(oReadUsers.Enabled);
			AssertToken(Token(8), oReadUsers.PollingSchedule);
			Assert.Equal(2, oReadUsers.Containers.Count);
			Assert.Equal(new object[] { "LDAP://OU=Staff,DC=corp,DC=test", false, true },
				new object[] { oReadUsers.Containers[1].LDAPPath, oReadUsers.Containers[1].Recursive, oReadUsers.Containers[1].IncludeGroups });
			Assert.True(r.DiscoveryMethods.ActiveDirectorySystemDiscovery.Enabled);
			Assert.Equal(iRuns + 1, RunCount(r, "SMS_AD_SYSTEM_DISCOVERY_AGENT"));
			Assert.True(r.DiscoveryMethods.ActiveDirectorySystemGroupDiscovery.Enabled);
			AssertToken(Token(16), r.DiscoveryMethods.ActiveDirectorySystemGroupDiscovery.PollingSchedule);
		}
	}
}

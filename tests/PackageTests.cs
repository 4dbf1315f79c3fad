/*
 * Integration tests that drive package objects through a provider connection. Each test creates a
 * package, changes it through the wrapper, and reads it back from the server, often both by ID
 * through Get and by enumerating the whole package collection; the private lookup helper supplies
 * the enumeration path. Cases cover plain properties, the raw source flag, refresh schedules,
 * distribution-point refresh, access accounts, programs and distribution-point membership. Some
 * tests end by deleting and checking that neither read path still finds the object.
 */
using System;
using System.Linq;
using System.Management;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class PackageTests
	{
		/// <summary>
		/// Enumerates every package and keeps the one with the given ID; Single throws when none or
		/// more than one matches, so each lookup also checks the ID appears just once in the
		/// enumeration.
		/// </summary>
		private static SMSPackage Find(SMSProvider oProvider, string sPackageID)
		{
			return oProvider.Packages.Cast<SMSPackage>().Single(o => o.PackageID == sPackageID);
		}

		[Fact]
		public void Packages()
		{
			SMSProvider oProvider = Site.Provider();
			// Create already yields an ID, and later tests read a package back without any Save,
			// so creation stores it at once; the ID is expected to start with the same three
			// letters the provider tests expect as the site code.
			SMSPackage oPackage = oProvider.Packages.Create("Office Suite");
			Assert.StartsWith("ABC", oPackage.PackageID);
			// A new package defaults to the common share type; it is switched to a custom share
			// below so the round trip proves a non-default value is stored.
			Assert.Equal(PackageShareTypes.CommonShare, oPackage.ShareType);
			oPackage.Description = "Word and mail";
			oPackage.Version = "11.0";
			oPackage.Manufacturer = "Contoso";
			oPackage.Language = "English";
			// The doubled backslashes in the literal produce a UNC path that begins with two
			// backslashes.
			oPackage.PkgSourcePath = "\\\\SOURCES\\office";
			oPackage.UseCompressedSource = true;
			oPackage.ShareName = "office$";
			oPackage.ShareType = PackageShareTypes.CustomShare;
			oPackage.Priority = PackagePriorityLevels.High;
			oPackage.ForcedDisconnectEnabled = true;
			oPackage.ForcedDisconnectDelay = 5;
			oPackage.ForcedDisconnectNumRetries = 3;
			oPackage.PreferredAddressType = AddressTypes.Courier;
			oPackage.IgnoreAddressSchedule = true;
			oPackage.UseCustomMIFSettings = true;
			oPackage.MIFFileName = "office.mif";
			oPackage.MIFName = "Office";
			oPackage.MIFPublisher = "Contoso";
			oPackage.MIFVersion = "11";
			// Save persists all the changes made above; the reads below fetch new objects through
			// Get and through enumeration instead of reusing oPackage.
			oPackage.Save();

			// Both read paths must give the same values, so every assertion runs once for the
			// object from Get and once for the one found by enumeration.
			foreach (SMSPackage oRead in new SMSPackage[] { oProvider.Packages.Get(oPackage.PackageID), Find(oProvider, oPackage.PackageID) })
			{
				Assert.Equal("Office Suite", oRead.Name);
				Assert.Equal("Word and mail", oRead.Description);
				Assert.Equal("11.0", oRead.Version);
				Assert.Equal("Contoso", oRead.Manufacturer);
				Assert.Equal("English", oRead.Language);
				Assert.Equal("\\\\SOURCES\\office", oRead.PkgSourcePath);
				Assert.True(oRead.UseCompressedSource);
				Assert.Equal("office$", oRead.ShareName);
				Assert.Equal(PackageShareTypes.CustomShare, oRead.ShareType);
				Assert.Equal(PackagePriorityLevels.High, oRead.Priority);
				Assert.True(oRead.ForcedDisconnectEnabled);
				Assert.Equal(5, oRead.ForcedDisconnectDelay);
				Assert.Equal(3, oRead.ForcedDisconnectNumRetries);
				Assert.Equal(AddressTypes.Courier, oRead.PreferredAddressType);
				Assert.True(oRead.IgnoreAddressSchedule);
				Assert.True(oRead.UseCustomMIFSettings);
				// The four MIF strings are compared as one array, so a mismatch shows all of them
				// together.
				Assert.Equal(new string[] { "office.mif", "Office", "Contoso", "11" }, new string[] { oRead.MIFFileName, oRead.MIFName, oRead.MIFPublisher, oRead.MIFVersion });
			}

			// After Delete, Get is expected to throw ManagementException rather than return null,
			// and the enumeration must no longer list the ID.
			oProvider.Packages.Delete(oPackage);
			Assert.Throws<ManagementException>(() => oProvider.Packages.Get(oPackage.PackageID));
			Assert.DoesNotContain(oProvider.Packages.Cast<SMSPackage>(), o => o.PackageID == oPackage.PackageID);
		}

		[Fact]
		public void SourceFlagFollowsThePath()
		{
			SMSProvider oProvider = Site.Provider();
			SMSPackage oPackage = oProvider.Packages.Create("No source");
			oPackage.Save();
			// A package saved with no source path reports UseCompressedSource as false, and the
			// raw PkgSourceFlag, read straight from WMI and bypassing the wrapper, is expected to
			// be 1.
			Assert.False(oProvider.Packages.Get(oPackage.PackageID).UseCompressedSource);
			// The u suffix matters: GetPropertyValue returns a boxed value, and Assert.Equal on
			// objects treats a boxed uint and a boxed int as unequal.
			Assert.Equal(1u, oProvider.Connection.GetObject("SMS_Package.PackageID=\"" + oPackage.PackageID + "\"").GetPropertyValue("PkgSourceFlag"));
			// Setting a source path while compression stays off must move the raw flag from 1 to
			// 2, so the flag follows the path rather than staying as set at creation.
			oPackage.PkgSourcePath = "\\\\SOURCES\\plain";
			oPackage.Save();
			Assert.Equal(2u, oProvider.Connection.GetObject("SMS_Package.PackageID=\"" + oPackage.PackageID + "\"").GetPropertyValue("PkgSourceFlag"));
		}

		[Fact]
		public void RefreshSchedule()
		{
			SMSProvider oProvider = Site.Provider();
			SMSPackage oPackage = oProvider.Packages.Create("Scheduled");
			// A fresh package has no refresh schedule, so the property is null rather than an
			// empty token.
			Assert.Null(oPackage.RefreshSchedule);
			SMSScheduleToken_RecurInterval oToken = new SMSScheduleToken_RecurInterval(IntervalTypes.Days, 7, new DateTime(2024, 5, 1, 22, 0, 0));
			oPackage.RefreshSchedule = oToken;
			oPackage.Save();

			// AssertSame compares type, start time, GMT flag, durations and both string forms, so
			// the 7-day interval must survive the save on both read paths.
			ScheduleTokenTests.AssertSame(oToken, oProvider.Packages.Get(oPackage.PackageID).RefreshSchedule);
			ScheduleTokenTests.AssertSame(oToken, Find(oProvider, oPackage.PackageID).RefreshSchedule);

			// Assigning null and saving clears the stored schedule; the enumeration read then
			// yields null again.
			oPackage.RefreshSchedule = null;
			oPackage.Save();
			Assert.Null(Find(oProvider, oPackage.PackageID).RefreshSchedule);
		}

		[Fact]
		public void UpdateDistributionPoints()
		{
			SMSProvider oProvider = Site.Provider();
			SMSPackage oPackage = oProvider.Packages.Create("Refreshed");
			// The one-second margin keeps the check from failing when the recorded refresh time is
			// rounded or truncated below the local clock reading.
			DateTime dBefore = DateTime.UtcNow.AddSeconds(-1);
			// Two calls with no Save in between; the assertion adds 2 to oPackage's own
			// SourceVersion, so the test expects that local value to stay at its creation value
			// while the stored one rises, e.g. from 1 to 3.
			oPackage.UpdateDistributionPoints();
			oPackage.UpdateDistributionPoints();
			SMSPackage oRead = oProvider.Packages.Get(oPackage.PackageID);
			Assert.Equal(oPackage.SourceVersion + 2, oRead.SourceVersion);
			Assert.True(oRead.LastRefreshTime >= dBefore);
		}

		[Fact]
		public void AccessAccounts()
		{
			SMSProvider oProvider = Site.Provider();
			SMSPackage oPackage = oProvider.Packages.Create("Secured");
			// The accounts collection comes from the package as created; generic users start with
			// no access.
			SMSPackageAccessAccounts oAccounts = oPackage.AccessAccounts;
			Assert.Equal(AccessAccountRights.NoAccess, oAccounts.GenericUsersRights);

			// Add returns the new entry, which keeps the account name exactly as given.
			SMSPackageAccessAccount oUser = oAccounts.Add("CORP\\alice", AccessAccountTypes.User, AccessAccountRights.Read);
			Assert.Equal("CORP\\alice", oUser.Account);
			oAccounts.Add("CORP\\Staff", AccessAccountTypes.Group, AccessAccountRights.Change);
			// No Save follows these changes, yet the separate Get below expects them stored, so
			// Add, the Rights setter on an entry and the generic-rights setters must each write
			// through at once.
			oUser.Rights = AccessAccountRights.FullControl;
			oAccounts.GenericUsersRights = AccessAccountRights.Read;
			oAccounts.GenericAdministratorsRights = AccessAccountRights.FullControl;
			oAccounts.GenericGuestsRights = AccessAccountRights.Change;

			SMSPackageAccessAccounts oRead = oProvider.Packages.Get(oPackage.PackageID).AccessAccounts;
			// Single finds each account by name and also checks that it appears just once.
			SMSPackageAccessAccount oAlice = oRead.Cast<SMSPackageAccessAccount>().Single(o => o.Account == "CORP\\alice");
			Assert.Equal(AccessAccountTypes.User, oAlice.Type);
			Assert.Equal(AccessAccountRights.FullControl, oAlice.Rights);
			SMSPackageAccessAccount oStaff = oRead.Cast<SMSPackageAccessAccount>().Single(o => o.Account == "CORP\\Staff");
			Assert.Equal(AccessAccountTypes.Group, oStaff.Type);
			Assert.Equal(AccessAccountRights.Change, oStaff.Rights);
			Assert.Equal(AccessAccountRights.Read, oRead.GenericUsersRights);
			Assert.Equal(AccessAccountRights.FullControl, oRead.GenericAdministratorsRights);
			Assert.Equal(AccessAccountRights.Change, oRead.GenericGuestsRights);

			oRead.Remove(oAlice);
			// The check enumerates oAccounts, the collection obtained before the removal, so
			// enumeration is expected to reflect a removal made through a different collection
			// object.
			Assert.DoesNotContain(oAccounts.Cast<SMSPackageAccessAccount>(), o => o.Account == "CORP\\alice");
		}

		[Fact]
		public void Programs()
		{
			SMSProvider oProvider = Site.Provider();
			SMSPackage oPackage = oProvider.Packages.Create("With programs");
			// The second program is never saved, yet the dependency read back below names it, so
			// Create is expected to store a program by itself.
			SMSProgram oSetup = oPackage.Programs.Create("Setup", "setup.exe /q");
			SMSProgram oFirst = oPackage.Programs.Create("Prepare", "prepare.cmd");
			oSetup.Comment = "Quiet install";
			oSetup.WorkingDirectory = "bin";
			oSetup.Description = "Installs it";
			oSetup.DiskSpaceReq = "20 MB";
			oSetup.Duration = 30;
			oSetup.Requirements = "None";
			oSetup.DriveLetter = "Z:";
			oSetup.MSIFilePath = "setup.msi";
			oSetup.MSIProductID = "{PRODUCT}";
			oSetup.ISVData = new byte[] { 1, 2, 3 };
			// ISVDataSize is set separately from ISVData and is checked on its own below; here it
			// matches the three bytes.
			oSetup.ISVDataSize = 3;
			oSetup.RemovalKey = "Office";
			oSetup.RunMode = ProgramRunModes.Hidden;
			oSetup.DriveMode = DriveModes.UNC;
			oSetup.UserRequirements = UserRequirementsFlags.OnlyRunWhenUserLoggedOff;
			oSetup.AfterRunningFlag = ProgramAfterRunningFlags.SMSReboots;
			oSetup.RunWithAdminRights = true;
			oSetup.ProgramEnabled = false;
			oSetup.SuppressProgramNotification = true;
			oSetup.SupportedOperatingSystems.Add(SMSSupportedPlatform.AllWinXP);
			oSetup.SupportedOperatingSystems.Add(SMSSupportedPlatform.x86WinNT4SP6);
			// The dependency is assigned as a program object; the reads check both its name and
			// that its owning package is this package.
			oSetup.DependentProgram = oFirst;
			oSetup.Save();

			SMSPrograms cPrograms = oProvider.Packages.Get(oPackage.PackageID).Programs;
			// Get is passed the name in lower case while the program was created with a capital,
			// so lookup by name is expected to ignore case; the enumeration path matches
			// ProgramName exactly.
			foreach (SMSProgram oRead in new SMSProgram[] { cPrograms.Get("setup"), cPrograms.Cast<SMSProgram>().Single(o => o.ProgramName == "Setup") })
			{
				Assert.Equal("setup.exe /q", oRead.CommandLine);
				Assert.Equal(new string[] { "Quiet install", "bin", "Installs it", "20 MB", "None", "Z:", "setup.msi", "{PRODUCT}", "Office" },
					new string[] { oRead.Comment, oRead.WorkingDirectory, oRead.Description, oRead.DiskSpaceReq, oRead.Requirements, oRead.DriveLetter, oRead.MSIFilePath, oRead.MSIProductID, oRead.RemovalKey });
				Assert.Equal(30, oRead.Duration);
				Assert.Equal(new byte[] { 1, 2, 3 }, oRead.ISVData);
				Assert.Equal(3, oRead.ISVDataSize);
				Assert.Equal(ProgramRunModes.Hidden, oRead.RunMode);
				Assert.Equal(DriveModes.UNC, oRead.DriveMode);
				Assert.Equal(UserRequirementsFlags.OnlyRunWhenUserLoggedOff, oRead.UserRequirements);
				Assert.Equal(ProgramAfterRunningFlags.SMSReboots, oRead.AfterRunningFlag);
				Assert.True(oRead.RunWithAdminRights && oRead.SuppressProgramNotification);
				Assert.False(oRead.ProgramEnabled);
				// Both platforms added above must come back as exactly two entries.
				Assert.Equal(2, oRead.SupportedOperatingSystems.Count);
				Assert.True(oRead.SupportedOperatingSystems.Contains(SMSSupportedPlatform.x86WinNT4SP6));
				Assert.Equal("Prepare", oRead.DependentProgram.ProgramName);
				Assert.Equal(oPackage.PackageID, oRead.DependentProgram.OwnerPackage.PackageID);
			}

			// After deleting through cPrograms, enumerating that same collection lists only the
			// remaining program, and Get by name throws ManagementException.
			cPrograms.Delete(oSetup);
			Assert.Equal(new string[] { "Prepare" }, cPrograms.Cast<SMSProgram>().Select(o => o.ProgramName));
			Assert.Throws<ManagementException>(() => cPrograms.Get("Setup"));
		}

		[Fact]
		public void PackageOnDistributionPoints()
		{
			SMSProvider oProvider = Site.Provider();
			SMSSiteSettings s = oProvider.GetSiteSettings();
			// One distribution point is a server given by name and the other a share given by UNC
			// path; both are created on the site settings, not on a package.
			SMSDistributionPoint oDP1 = s.DistributionPoints.Create(SiteSystemTypes.WindowsNTServer, "PKGDP1");
			SMSDistributionPoint oDP2 = s.DistributionPoints.Create(SiteSystemTypes.WindowsNTShare, "\\\\PKGDP2\\pkgs");
			SMSPackage oPackage = oProvider.Packages.Create("Distributed");
			// Add takes a site distribution point and, with no Save, the Get below expects both
			// memberships already stored.
			oPackage.DistributionPoints.Add(oDP1);
			oPackage.DistributionPoints.Add(oDP2);

			SMSPackageDistributionPoint[] aRead = oProvider.Packages.Get(oPackage.PackageID).DistributionPoints.Cast<SMSPackageDistributionPoint>().ToArray();
			Assert.Equal(2, aRead.Length);
			// Package entries are matched to site distribution points by comparing ServerNalPath
			// with the site object's NALPath.
			SMSPackageDistributionPoint oRead = aRead.Single(o => o.ServerNalPath == oDP1.NALPath);
			Assert.Equal("ABC", oRead.SiteCode);
			Assert.Equal(s.SiteName, oRead.SiteName);
			// The refresh time must fall within the last five minutes, that is, it is set when the
			// package is added.
			Assert.True(oRead.LastRefreshTime > DateTime.UtcNow.AddMinutes(-5));
			// Each entry links back to its site distribution point, compared here by WMI relative
			// path.
			Assert.Equal(oDP1.WMIRelPath, oRead.DistributionPoint.WMIRelPath);

			// Remove accepts either a package entry or a site distribution point object; after
			// both removals the collection on oPackage is empty.
			oPackage.DistributionPoints.Remove(oRead);
			oPackage.DistributionPoints.Remove(oDP2);
			Assert.Empty(oPackage.DistributionPoints);

			// One distribution point is added again before the package is deleted, so the direct
			// WMI query checks that deleting a package also removes its SMS_DistributionPoint
			// rows.
			oPackage.DistributionPoints.Add(oDP1);
			oPackage.Delete();
			Assert.Empty(oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_DistributionPoint WHERE PackageID=\"" + oPackage.PackageID + "\""));
		}
	}
}

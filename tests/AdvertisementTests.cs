/*
 * Exercises advertisement creation, property round trips, schedule storage and deletion against
 * the provider returned by Site.Provider(). Each test builds its advertisement through
 * NewAdvertisement, changes properties and calls Save. It then reads the object back, by Get and
 * in some cases by enumerating Advertisements, and compares it field by field. Assigned schedules
 * reuse ScheduleTokenTests.AllTypes and ScheduleTokenTests.AssertSame, so token comparison follows
 * the same rules as the schedule token tests.
 */
using System;
using System.Linq;
using System.Management;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class AdvertisementTests
	{
		/// <summary>
		/// Creates the package, program and collection an advertisement needs before calling
		/// Create, deriving their names from sName; for example "Roll out" gives "Roll out package"
		/// and "Roll out targets", with the program always named "Install".
		/// </summary>
		private static SMSAdvertisement NewAdvertisement(SMSProvider oProvider, string sName)
		{
			SMSPackage oPackage = oProvider.Packages.Create(sName + " package");
			SMSProgram oProgram = oPackage.Programs.Create("Install", "install.exe");
			SMSCollection oCollection = oProvider.Collections.Create(sName + " targets");
			return oProvider.Advertisements.Create(sName, oCollection, oProgram);
		}

		[Fact]
		public void Advertisements()
		{
			SMSProvider oProvider = Site.Provider();
			SMSAdvertisement oAdvert = NewAdvertisement(oProvider, "Roll out");
			// Checks the defaults of a newly created advertisement before any setter runs, so the
			// later checks show that the saved values replaced them.
			Assert.StartsWith("ABC", oAdvert.AdvertisementID);
			Assert.Equal(LocalDPOptions.RunFromDistributionPoint, oAdvert.WhenLocalDPAvailable);
			Assert.Equal(RemoteDPOptions.DoNotRun, oAdvert.WhenRemoteDPAvailable);
			oAdvert.Comment = "Mandatory tonight";
			oAdvert.Priority = AdvertisementPriorities.High;
			oAdvert.PresentTime = new DateTime(2024, 6, 1, 18, 0, 0);
			oAdvert.PresentTimeEnabled = true;
			oAdvert.ExpirationTime = new DateTime(2024, 7, 1, 6, 30, 0);
			oAdvert.ExpirationTimeEnabled = true;
			oAdvert.ExpirationTimeIsGMT = true;
			oAdvert.IncludeSubCollections = false;
			oAdvert.RunASAP = true;
			oAdvert.RunOnUserLogon = true;
			oAdvert.MandatoryOverSlowLinks = true;
			oAdvert.WhenLocalDPAvailable = LocalDPOptions.DownloadFromDistributionPoint;
			oAdvert.WhenRemoteDPAvailable = RemoteDPOptions.RunFromDistributionPoint;
			oAdvert.Save();

			// The saved advertisement is read twice, once by ID through Get and once by
			// enumerating the collection, and both copies must pass the same property checks.
			foreach (SMSAdvertisement oRead in new SMSAdvertisement[] { oProvider.Advertisements.Get(oAdvert.AdvertisementID),
				oProvider.Advertisements.Cast<SMSAdvertisement>().Single(o => o.AdvertisementID == oAdvert.AdvertisementID) })
			{
				Assert.Equal("Roll out", oRead.AdvertisementName);
				Assert.Equal("Mandatory tonight", oRead.Comment);
				Assert.Equal(AdvertisementPriorities.High, oRead.Priority);
				Assert.Equal(new DateTime(2024, 6, 1, 18, 0, 0), oRead.PresentTime);
				Assert.Equal(new DateTime(2024, 7, 1, 6, 30, 0), oRead.ExpirationTime);
				Assert.True(oRead.PresentTimeEnabled && oRead.ExpirationTimeEnabled && oRead.ExpirationTimeIsGMT);
				// PresentTimeIsGMT was never set and IncludeSubCollections was set false, so both
				// must read back false.
				Assert.False(oRead.PresentTimeIsGMT || oRead.IncludeSubCollections);
				Assert.True(oRead.RunASAP && oRead.RunOnUserLogon && oRead.MandatoryOverSlowLinks);
				Assert.False(oRead.RunOnUserLogoff);
				Assert.Equal(LocalDPOptions.DownloadFromDistributionPoint, oRead.WhenLocalDPAvailable);
				Assert.Equal(RemoteDPOptions.RunFromDistributionPoint, oRead.WhenRemoteDPAvailable);
				Assert.Equal("Install", oRead.Program.ProgramName);
				// Program and collection are compared by their IDs rather than by reference.
				Assert.Equal(oAdvert.Program.OwnerPackage.PackageID, oRead.Program.OwnerPackage.PackageID);
				Assert.Equal(oAdvert.Collection.CollectionID, oRead.Collection.CollectionID);
			}

			oProvider.Advertisements.Delete(oAdvert);
			// After Delete, Get on the old ID is expected to throw ManagementException rather than
			// return null.
			Assert.Throws<ManagementException>(() => oProvider.Advertisements.Get(oAdvert.AdvertisementID));
		}

		[Fact]
		public void TimeSettingsSetOnAnEnumeratedAdvertisementAreSaved()
		{
			SMSProvider oProvider = Site.Provider();
			SMSAdvertisement oAdvert = NewAdvertisement(oProvider, "Enumerated");
			// The copy obtained by enumeration, not the one Create returned, is edited and saved,
			// so the test covers saving changes made through an enumerated object.
			SMSAdvertisement oEnumerated = oProvider.Advertisements.Cast<SMSAdvertisement>().Single(o => o.AdvertisementID == oAdvert.AdvertisementID);
			oEnumerated.AssignedScheduleEnabled = true;
			oEnumerated.AssignedScheduleIsGMT = true;
			oEnumerated.PresentTimeEnabled = true;
			oEnumerated.PresentTimeIsGMT = true;
			oEnumerated.ExpirationTimeEnabled = true;
			oEnumerated.ExpirationTimeIsGMT = true;
			oEnumerated.Save();

			SMSAdvertisement oRead = oProvider.Advertisements.Get(oAdvert.AdvertisementID);
			Assert.True(oRead.AssignedScheduleEnabled && oRead.AssignedScheduleIsGMT && oRead.PresentTimeEnabled
				&& oRead.PresentTimeIsGMT && oRead.ExpirationTimeEnabled && oRead.ExpirationTimeIsGMT);
		}

		[Fact]
		public void Schedules()
		{
			SMSProvider oProvider = Site.Provider();
			SMSAdvertisement oAdvert = NewAdvertisement(oProvider, "Scheduled");
			SMSScheduleToken[] aTokens = ScheduleTokenTests.AllTypes();
			foreach (SMSScheduleToken oToken in aTokens)
				oAdvert.AssignedSchedules.Add(oToken);
			oAdvert.AssignedScheduleEnabled = true;
			oAdvert.Save();

			SMSAdvertisement oRead = oProvider.Advertisements.Get(oAdvert.AdvertisementID);
			Assert.True(oRead.AssignedScheduleEnabled);
			// Schedules must come back in the order they were added, because the loop pairs token
			// i with read token i.
			Assert.Equal(aTokens.Length, oRead.AssignedSchedules.Count);
			for (int i = 0; i < aTokens.Length; i++)
				ScheduleTokenTests.AssertSame(aTokens[i], oRead.AssignedSchedules[i]);

			SMSCollection oCollection = oAdvert.Collection;
			// Index 4 of AllTypes is reused as a collection refresh schedule, so AllTypes must
			// return at least five tokens.
			oCollection.RefreshSchedule = aTokens[4];
			oCollection.Save();
			ScheduleTokenTests.AssertSame(aTokens[4], oProvider.Collections.Get(oCollection.CollectionID).RefreshSchedule);
		}
	}
}

/*
 * Exercises per-user permission entries at two levels: class-wide rights reached through the
 * provider's security manager, and per-object rights reached through each created object's
 * Security property. A generic helper drives one user through an empty read, a write, a read-back,
 * a listing and a delete. It takes these operations as delegates, so one body serves every
 * permission type. Another test shows that a right written to a single package is dropped there
 * but kept at class level. Deleting a user who has no entry is expected to throw a
 * ManagementException at both levels.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Management;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class SecurityTests
	{
		/// <summary>Sets, reads, lists and deletes one user's entry through one permissions object.</summary>
		private static void RoundTrip<T>(string sUser, T oPermissions, Action<string, T> fSet, Func<string, T> fGet,
			Func<StringCollection> fUsers, Func<Hashtable> fAll, Action<string> fDelete) where T : SMSSecurityPermissions
		{
			// The user must start with no entry; an entry left over from an earlier run fails here
			// before anything is written.
			Assert.Equal("(No Permissions)", fGet(sUser).ToString());
			fSet(sUser, oPermissions);
			// Rights are compared through ToString, so the check covers the names of the set
			// rights, not object identity.
			Assert.Equal(oPermissions.ToString(), fGet(sUser).ToString());
			Assert.Contains(sUser, fUsers().Cast<string>());
			// The per-object tests pass null, so the keyed map is checked only at class level; the
			// map is indexed by user name.
			if (fAll != null)
				Assert.Equal(oPermissions.ToString(), fAll()[sUser].ToString());
			// After the delete, the user must be gone from the listing and a read must give the
			// empty placeholder again, so a delete that only cleared the rights would fail.
			fDelete(sUser);
			Assert.DoesNotContain(sUser, fUsers().Cast<string>());
			Assert.Equal("(No Permissions)", fGet(sUser).ToString());
		}

		[Fact]
		public void ClassPermissionsOfEachSecuredClass()
		{
			// The type argument of each call below is inferred from the permissions object, which
			// must match the type that class's getter returns.
			SMSSecurityManager m = Site.Provider().Security;
			string u = "CORP\\classadmin";
			// Each class gets its all-rights object, so the round trip covers every right that
			// object names.
			RoundTrip(u, new SMSPackagePermissions(true), m.Packages.SetUserPermissions, m.Packages.GetUserPermissions, m.Packages.GetAllUsers, m.Packages.GetAllPermissions, m.Packages.DeleteUserPermissions);
			RoundTrip(u, new SMSCollectionPermissions(true), m.Collections.SetUserPermissions, m.Collections.GetUserPermissions, m.Collections.GetAllUsers, m.Collections.GetAllPermissions, m.Collections.DeleteUserPermissions);
			RoundTrip(u, new SMSAdvertisementPermissions(true), m.Advertisements.SetUserPermissions, m.Advertisements.GetUserPermissions, m.Advertisements.GetAllUsers, m.Advertisements.GetAllPermissions, m.Advertisements.DeleteUserPermissions);
			RoundTrip(u, new SMSSitePermissions(true), m.Sites.SetUserPermissions, m.Sites.GetUserPermissions, m.Sites.GetAllUsers, m.Sites.GetAllPermissions, m.Sites.DeleteUserPermissions);
			RoundTrip(u, new SMSQueryPermissions(true), m.Queries.SetUserPermissions, m.Queries.GetUserPermissions, m.Queries.GetAllUsers, m.Queries.GetAllPermissions, m.Queries.DeleteUserPermissions);
			RoundTrip(u, new SMSStatusMessagePermissions(true), m.StatusMessages.SetUserPermissions, m.StatusMessages.GetUserPermissions, m.StatusMessages.GetAllUsers, m.StatusMessages.GetAllPermissions, m.StatusMessages.DeleteUserPermissions);
			RoundTrip(u, new SMSReportPermissions(true), m.Reports.SetUserPermissions, m.Reports.GetUserPermissions, m.Reports.GetAllUsers, m.Reports.GetAllPermissions, m.Reports.DeleteUserPermissions);
			RoundTrip(u, new SMSMeteringRulePermissions(true), m.MeteringRules.SetUserPermissions, m.MeteringRules.GetUserPermissions, m.MeteringRules.GetAllUsers, m.MeteringRules.GetAllPermissions, m.MeteringRules.DeleteUserPermissions);
			RoundTrip(u, new SMSSoftwareUpdatePermissions(true), m.SoftwareUpdates.SetUserPermissions, m.SoftwareUpdates.GetUserPermissions, m.SoftwareUpdates.GetAllUsers, m.SoftwareUpdates.GetAllPermissions, m.SoftwareUpdates.DeleteUserPermissions);
			// The test expects a user with no entry to raise a ManagementException on delete
			// rather than a silent no-op.
			Assert.Throws<ManagementException>(() => m.Packages.DeleteUserPermissions("CORP\\nobody"));
		}

		[Fact]
		public void InstancePermissionsOnEachObject()
		{
			SMSProvider p = Site.Provider();
			string u = "CORP\\owner";
			// The second package exists only to show that rights set on one object don't appear on
			// another object of the same class.
			SMSPackage oPackage = p.Packages.Create("Secured package");
			SMSPackage oOther = p.Packages.Create("Other package");
			SMSCollection oCollection = p.Collections.Create("Secured collection");
			SMSAdvertisement oAdvert = p.Advertisements.Create("Secured advert", oCollection, oPackage.Programs.Create("Run", "run.exe"));
			SMSQuery oQuery = p.Queries.Create("Secured query");
			SMSReport oReport = p.Reports.Create("Secured report", "Security", "select 1");
			SMSMeteringRule oRule = p.MeteringRules.Create("Secured product");
			SMSSiteSettings oSite = p.GetSiteSettings();

			// Create is turned off because the masking test below shows it is stripped on instance
			// writes; with it on, the read-back text would differ from the text written.
			oPackage.Security.SetUserPermissions(u, new SMSPackagePermissions(true) { Create = false });
			Assert.Empty(oOther.Security.GetAllUsers());
			Assert.Equal("(No Permissions)", oOther.Security.GetUserPermissions(u).ToString());
			// Reading through a fresh lookup by package ID shows the rights were stored, not only
			// kept on the in-memory object.
			Assert.Equal(new SMSPackagePermissions(true) { Create = false }.ToString(), p.Packages.Get(oPackage.PackageID).Security.GetUserPermissions(u).ToString());
			// The entry is removed here because the round trip's first step requires that the user
			// has none.
			oPackage.Security.DeleteUserPermissions(u);

			RoundTrip(u, new SMSPackagePermissions(true) { Create = false }, oPackage.Security.SetUserPermissions, oPackage.Security.GetUserPermissions, oPackage.Security.GetAllUsers, null, oPackage.Security.DeleteUserPermissions);
			RoundTrip(u, new SMSCollectionPermissions(true) { Create = false }, oCollection.Security.SetUserPermissions, oCollection.Security.GetUserPermissions, oCollection.Security.GetAllUsers, null, oCollection.Security.DeleteUserPermissions);
			RoundTrip(u, new SMSAdvertisementPermissions(true) { Create = false }, oAdvert.Security.SetUserPermissions, oAdvert.Security.GetUserPermissions, oAdvert.Security.GetAllUsers, null, oAdvert.Security.DeleteUserPermissions);
			RoundTrip(u, new SMSQueryPermissions(true) { Create = false }, oQuery.Security.SetUserPermissions, oQuery.Security.GetUserPermissions, oQuery.Security.GetAllUsers, null, oQuery.Security.DeleteUserPermissions);
			RoundTrip(u, new SMSReportPermissions(true) { Create = false }, oReport.Security.SetUserPermissions, oReport.Security.GetUserPermissions, oReport.Security.GetAllUsers, null, oReport.Security.DeleteUserPermissions);
			RoundTrip(u, new SMSMeteringRulePermissions(true) { Create = false }, oRule.Security.SetUserPermissions, oRule.Security.GetUserPermissions, oRule.Security.GetAllUsers, null, oRule.Security.DeleteUserPermissions);
			// Site settings carry site permissions at instance level too, through the settings
			// object's own Security.
			RoundTrip(u, new SMSSitePermissions(true) { Create = false }, oSite.Security.SetUserPermissions, oSite.Security.GetUserPermissions, oSite.Security.GetAllUsers, null, oSite.Security.DeleteUserPermissions);
			// As at class level, deleting an absent user is expected to throw.
			Assert.Throws<ManagementException>(() => oQuery.Security.DeleteUserPermissions("CORP\\nobody"));
		}

		[Fact]
		public void AvailableMaskAppliesOnEveryWrite()
		{
			SMSProvider p = Site.Provider();
			SMSPackage oPackage = p.Packages.Create("Masked");
			// Only Create and Read are set, so the effect of each write can be seen in two flags.
			SMSPackagePermissions oCreate = new SMSPackagePermissions();
			oCreate.Create = true;
			oCreate.Read = true;

			// On a single package the write keeps Read but drops Create.
			oPackage.Security.SetUserPermissions("CORP\\masked", oCreate);
			SMSPackagePermissions oInstance = oPackage.Security.GetUserPermissions("CORP\\masked");
			Assert.True(oInstance.Read);
			Assert.False(oInstance.Create);

			// The same object written at class level keeps Create, so what is masked depends on
			// where the entry is written, not on the object passed in.
			p.Security.Packages.SetUserPermissions("CORP\\masked", oCreate);
			Assert.True(p.Security.Packages.GetUserPermissions("CORP\\masked").Create);
			// Removes the class-level entry so the user has none left there.
			p.Security.Packages.DeleteUserPermissions("CORP\\masked");
		}
	}
}

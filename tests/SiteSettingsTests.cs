/*
 * Tests read and write the central site's settings, and almost every check uses a fresh settings
 * object, so a change shows up only if it reached the site rather than just the edited instance.
 * Plain property setters are expected to write straight through with no save call. Batching is
 * opt-in through AutoCommitEnabled and holds changes until Commit. Boundary lists persist on
 * SaveSettings and reload on RefreshSettings. Within a method, later assertions often rely on
 * values written earlier in that method, and raw control items are written directly with Put and
 * read back by name.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Management;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	/// <summary>These tests edit the central site's shared control items, so they stay in one class.</summary>
	public class SiteSettingsTests
	{
		[Fact]
		public void SiteDefinitionSettings()
		{
			SMSSiteSettings s = Site.Settings();
			// The site is expected to start in advanced security mode; the setters below write
			// that mode again alongside the other flags.
			Assert.Equal(SecurityModes.Advanced, s.SecurityMode);
			s.Comment = "Edited central site";
			// A null parent code is written here and read back as an empty string, so callers must
			// compare with empty, not null.
			s.ParentSiteCode = null;
			s.SecurityMode = SecurityModes.Advanced;
			s.PublishIdentityToAD = true;
			s.DoNotAcceptUnsignedDataFromOldChildSites = true;
			s.RequireSecureKeyExchange = true;
			// A switch back to standard mode is expected to be refused with an ArgumentException,
			// although the same setter just accepted advanced.
			Assert.Throws<ArgumentException>(() => s.SecurityMode = SecurityModes.Standard);

			// A second settings object shows that each setter wrote through at once, with no save
			// call in between.
			SMSSiteSettings r = Site.Settings();
			Assert.Equal("Edited central site", r.Comment);
			Assert.Equal("", r.ParentSiteCode);
			Assert.Equal(SecurityModes.Advanced, r.SecurityMode);
			Assert.True(r.PublishIdentityToAD);
			Assert.True(r.DoNotAcceptUnsignedDataFromOldChildSites);
			Assert.True(r.RequireSecureKeyExchange);

			// All three flags are cleared, and one combined check on a fresh read confirms that
			// none of them stayed set.
			s.DoNotAcceptUnsignedDataFromOldChildSites = false;
			s.RequireSecureKeyExchange = false;
			s.PublishIdentityToAD = false;
			r = Site.Settings();
			Assert.False(r.DoNotAcceptUnsignedDataFromOldChildSites || r.RequireSecureKeyExchange || r.PublishIdentityToAD);
		}

		[Fact]
		public void InventoryDataPolicy()
		{
			SMSSiteSettings s = Site.Settings();
			s.SignInventoryData = true;
			s.EncryptInventoryData = false;
			SMSSiteSettings r = Site.Settings();
			Assert.True(r.SignInventoryData);
			Assert.False(r.EncryptInventoryData);
		}

		[Fact]
		public void SiteName()
		{
			// The rename is made on one fresh object and checked on another, so it has to persist
			// without any save call.
			Site.Settings().SiteName = "Renamed central site";
			Assert.Equal("Renamed central site", Site.Settings().SiteName);
		}

		[Fact]
		public void BatchEditsStayInTheSessionUntilCommit()
		{
			SMSSiteSettings s = Site.Settings();
			string sBefore = s.Comment;
			// With auto-commit off, edits stay in this session: the comment and the boundary save
			// below are visible on s but not to a new settings object.
			s.AutoCommitEnabled = false;
			s.Comment = "Batched comment";
			s.SiteBoundaries.ADSites.Add(new SMSSiteBoundaryADSite("Batched-Site"));
			// While batching is on, SaveSettings on the boundaries goes only into the session, as
			// the check two lines down expects.
			s.SiteBoundaries.SaveSettings();

			Assert.Equal("Batched comment", s.Comment);
			Assert.Equal(sBefore, Site.Settings().Comment);
			Assert.False(Site.Settings().SiteBoundaries.ADSites.Contains("Batched-Site"));

			// Commit sends the comment and the boundary change together, and both then show up on
			// fresh reads.
			s.Commit();
			Assert.Equal("Batched comment", Site.Settings().Comment);
			Assert.True(Site.Settings().SiteBoundaries.ADSites.Contains("Batched-Site"));

			// Refresh drops the uncommitted comment and reloads the last committed value, both
			// here and at the site.
			s.Comment = "Dropped comment";
			s.Refresh();
			Assert.Equal("Batched comment", s.Comment);
			Assert.Equal("Batched comment", Site.Settings().Comment);
		}

		[Fact]
		public void Hierarchy()
		{
			SMSSiteSettings s = Site.Settings();
			// Codes sorts the site codes, so these checks don't depend on the order in which the
			// hierarchy arrays come back.
			Assert.Equal(new string[] { "DEF", "GHI" }, Codes(s.ChildSites));
			Assert.Equal(new string[] { "DEF" }, Codes(s.ChildPrimarySites));
			Assert.Equal(new string[] { "GHI" }, Codes(s.ChildSecondarySites));
			// The descendants equal the direct children here because the secondary child has no
			// children of its own.
			Assert.Equal(new string[] { "DEF", "GHI" }, Codes(s.DescendingSites));
			SMSSiteSettings oSecondary = s.ChildSecondarySites[0];
			Assert.Equal(SiteTypes.SecondarySite, oSecondary.SiteType);
			Assert.Equal("SECSERVER", oSecondary.SiteServer);
			Assert.Empty(oSecondary.ChildSites);
			// Every child reports this site's code as its parent.
			Assert.All(s.ChildSites, o => Assert.Equal("ABC", o.ParentSiteCode));

			SMSSiteSettings oPrimary = s.ChildPrimarySites[0];
			Assert.Equal("SMS_DEF", oPrimary.SQLDatabase);
			string sComment = s.Comment;
			bool bSigning = s.SignInventoryData;
			// Editing through a child's settings object must change only that child: the parent's
			// comment and signing flag stay as read beforehand.
			oPrimary.Comment = "Edited child site";
			// The flag is flipped rather than set to true, so a change happens whatever the
			// starting value is.
			oPrimary.SignInventoryData = !bSigning;
			SMSSiteSettings r = Site.Provider().GetSiteSettings("DEF");
			Assert.Equal("Edited child site", r.Comment);
			Assert.Equal(!bSigning, r.SignInventoryData);
			Assert.Equal(sComment, Site.Settings().Comment);
			Assert.Equal(bSigning, Site.Settings().SignInventoryData);
		}

		/// <summary>
		/// Maps sites to their codes and sorts them, so comparisons ignore the order in which the
		/// settings return the sites.
		/// </summary>
		private static string[] Codes(SMSSiteSettings[] aSites)
		{
			string[] aCodes = Array.ConvertAll(aSites, o => o.SiteCode);
			Array.Sort(aCodes);
			return aCodes;
		}

		[Fact]
		public void RawItemsAndEmbeddedProperties()
		{
			SMSSiteSettings s = Site.Settings();
			// Five control items: the policy provider component read with and without a server
			// name, plus the site definition, site assignment and roaming boundary items.
			ManagementObject[] aItems = new ManagementObject[] {
				s.SMS_SCI_Component("SMS_POLICY_PROVIDER"), s.SMS_SCI_Component("SMS_POLICY_PROVIDER", "SITESERVER"),
				s.SMS_SCI_SiteDefinition, s.SMS_SCI_SiteAssignment, s.SMS_SCI_RoamingBoundary };
			for (int i = 0; i < aItems.Length; i++)
			{
				string sName = "Test " + i;
				// Each item gets an embedded property named after its index, holding the index and
				// two strings. It then gets property lists and registry multi-string lists built
				// from an array, an ArrayList and a StringCollection.
				s.SetEmbeddedProperty(aItems[i], sName, i, "one", "two");
				s.SetEmbeddedPropertyList(aItems[i], sName, new string[] { "a", "b" });
				s.SetEmbeddedPropertyList(aItems[i], sName + " list", new ArrayList(new string[] { "c" }));
				s.SetEmbeddedPropertyList(aItems[i], sName + " coll", Collection("d", "e"));
				s.SetEmbeddedRegMultiStringList(aItems[i], sName, new string[] { "f" });
				s.SetEmbeddedRegMultiStringList(aItems[i], sName + " list", new ArrayList(new string[] { "g", "h" }));
				s.SetEmbeddedRegMultiStringList(aItems[i], sName + " coll", Collection("i"));
				// Put uses the settings' context, so the write joins the pending changes that the
				// Commit below sends.
				aItems[i].Put(new PutOptions(s.Context));
				// The next item may be the same one: it goes on from what was just put.
				if (i == 0)
					aItems[1] = s.SMS_SCI_Component("SMS_POLICY_PROVIDER", "SITESERVER");
			}
			s.Commit();

			SMSSiteSettings r = Site.Settings();
			ManagementObject[] aRead = new ManagementObject[] {
				r.SMS_SCI_Component("SMS_POLICY_PROVIDER"), r.SMS_SCI_Component("SMS_POLICY_PROVIDER", "SITESERVER"),
				r.SMS_SCI_SiteDefinition, r.SMS_SCI_SiteAssignment, r.SMS_SCI_RoamingBoundary };
			for (int i = 0; i < aRead.Length; i++)
			{
				// Names are read back in upper case, so the test expects embedded property lookup
				// to ignore case.
				string sName = "TEST " + i;
				ManagementBaseObject oProp = r.GetEmbeddedProperty(aRead[i], sName);
				// The index comes back as an unsigned integer in Value, and the second string
				// comes back in Value2.
				Assert.Equal((uint)i, oProp.GetPropertyValue("Value"));
				Assert.Equal("two", oProp.GetPropertyValue("Value2"));
				// Whichever type was passed in (array, ArrayList or StringCollection), each list
				// reads back as a string array.
				Assert.Equal(new string[] { "a", "b" }, r.GetEmbeddedPropertyList(aRead[i], sName));
				Assert.Equal(new string[] { "c" }, r.GetEmbeddedPropertyList(aRead[i], sName + " list"));
				Assert.Equal(new string[] { "d", "e" }, r.GetEmbeddedPropertyList(aRead[i], sName + " coll"));
				Assert.Equal(new string[] { "f" }, r.GetEmbeddedRegMultiStringList(aRead[i], sName));
				Assert.Equal(new string[] { "g", "h" }, r.GetEmbeddedRegMultiStringList(aRead[i], sName + " list"));
				Assert.Equal(new string[] { "i" }, r.GetEmbeddedRegMultiStringList(aRead[i], sName + " coll"));
				// An absent name gives null from all three getters, not an empty result or an
				// exception.
				Assert.Null(r.GetEmbeddedProperty(aRead[i], "Nothing"));
				Assert.Null(r.GetEmbeddedPropertyList(aRead[i], "Nothing"));
				Assert.Null(r.GetEmbeddedRegMultiStringList(aRead[i], "Nothing"));
			}

			// The install directory is changed through the raw site object and, on a fresh object,
			// is expected to surface as SiteInstallPath.
			ManagementObject oSite = s.SMS_Site;
			oSite.SetPropertyValue("InstallDir", "D:\\SMS");
			oSite.Put(new PutOptions(s.Context));
			Assert.Equal("D:\\SMS", Site.Settings().SiteInstallPath);
			Assert.Equal("ABC", r.SMS_SiteControlFile.GetPropertyValue("SiteCode"));
			// A fixed path is written back after the check so the shared site is not left with the
			// test path.
			oSite.SetPropertyValue("InstallDir", "C:\\SMS");
			oSite.Put(new PutOptions(s.Context));
		}

		/// <summary>
		/// Builds a StringCollection so the list setters are also tried with that collection type.
		/// </summary>
		private static StringCollection Collection(params string[] aValues)
		{
			StringCollection cValues = new StringCollection();
			cValues.AddRange(aValues);
			return cValues;
		}

		[Fact]
		public void SiteBoundaries()
		{
			SMSSiteSettings s = Site.Settings();
			SMSSiteBoundaries oBoundaries = s.SiteBoundaries;
			// Trace: the one starting subnet plus two adds gives three entries. Removing the
			// starting one by its text leaves the two added ones, and RemoveAt(1) drops the second
			// of them, so only the first added subnet remains.
			Assert.True(oBoundaries.IPSubnets.Contains("10.1.0.0"));
			oBoundaries.IPSubnets.Add(new SMSSiteBoundaryIPSubnet("10.5.0.0"));
			oBoundaries.IPSubnets.Add(new SMSSiteBoundaryIPSubnet("10.6.0.0"));
			oBoundaries.IPSubnets.Remove("10.1.0.0");
			oBoundaries.IPSubnets.RemoveAt(1);
			oBoundaries.ADSites.Add(new SMSSiteBoundaryADSite("Branch-Site"));
			// The same AD site is added again in different case; Contains ignores case, as the
			// lower-case lookup below shows.
			oBoundaries.ADSites.Add(new SMSSiteBoundaryADSite("BRANCH-SITE"));
			SMSSiteBoundaryADSite oGone = new SMSSiteBoundaryADSite("Gone-Site");
			oBoundaries.ADSites.Add(oGone);
			// Removing by the same instance undoes that add before anything is saved.
			oBoundaries.ADSites.Remove(oGone);
			Assert.True(oBoundaries.ADSites.Contains("branch-site"));
			oBoundaries.SaveSettings();

			// Clearing the in-memory list and then refreshing must bring back the saved state, so
			// RefreshSettings reloads from the site rather than keeping local edits.
			oBoundaries.IPSubnets.Clear();
			oBoundaries.RefreshSettings();
			SMSSiteBoundaries r = Site.Settings().SiteBoundaries;
			// The refreshed object and a brand-new one must agree on the saved lists.
			foreach (SMSSiteBoundaries oRead in new SMSSiteBoundaries[] { oBoundaries, r })
			{
				Assert.Equal(1, oRead.IPSubnets.Count);
				Assert.Equal("10.5.0.0", oRead.IPSubnets[0].Subnet);
				Assert.True(oRead.ADSites.Contains("Branch-Site"));
				Assert.False(oRead.ADSites.Contains("Gone-Site"));
			}
		}

		[Fact]
		public void RoamingBoundaries()
		{
			SMSRoamingBoundaries oBoundaries = Site.Settings().RoamingBoundaries;
			// The site is expected to start with one IP range, and its first AD site is expected
			// not to be a local boundary.
			Assert.Equal(1, oBoundaries.IPRanges.Count);
			Assert.Equal("10.2.0.254", oBoundaries.IPRanges[0].EndingIP);
			Assert.False(oBoundaries.ADSites[0].LocalRoamingBoundary);
			// One entry of each kind is added: the subnet and the range are not local, and the AD
			// site is local.
			oBoundaries.IPSubnets.Add(new SMSRoamingBoundaryIPSubnet("10.7.0.0", false));
			oBoundaries.ADSites.Add(new SMSRoamingBoundaryADSite("Roaming-Site", true));
			oBoundaries.IPRanges.Add(new SMSRoamingBoundaryIPRange("10.8.0.1", "10.8.0.9", false));
			oBoundaries.SaveSettings();
			// As with the site boundaries, the cleared ranges are expected to come back on
			// refresh.
			oBoundaries.IPRanges.Clear();
			oBoundaries.RefreshSettings();

			foreach (SMSRoamingBoundaries oRead in new SMSRoamingBoundaries[] { oBoundaries, Site.Settings().RoamingBoundaries })
			{
				Assert.Equal(2, oRead.IPSubnets.Count);
				Assert.False(oRead.IPSubnets[1].LocalRoamingBoundary);
				Assert.True(oRead.ADSites[1].LocalRoamingBoundary);
				// Index 1 is each newly added entry, placed after the existing one; the existing
				// range is expected to be local.
				Assert.Equal(2, oRead.IPRanges.Count);
				Assert.Equal("10.8.0.1", oRead.IPRanges[1].StartingIP);
				Assert.False(oRead.IPRanges[1].LocalRoamingBoundary);
				Assert.True(oRead.IPRanges[0].LocalRoamingBoundary);
			}
		}
	}
}

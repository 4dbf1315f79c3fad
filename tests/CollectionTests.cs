/*
 * Covers collection creation, rule lists, parent-child links and membership through the provider
 * from Site.Provider(). Tests create collections, change them, save, then read back by Get and,
 * through Enumerated, by scanning Collections, so both read paths must return the same stored
 * state. Links are checked through RootCollections and ChildCollections, and membership through
 * Members, whose contents depend on the resources the site already holds.
 */
using System;
using System.Linq;
using System.Management;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class CollectionTests
	{
		/// <summary>
		/// Finds a collection by scanning the provider's enumeration rather than calling Get;
		/// Single throws if no collection or more than one has the ID.
		/// </summary>
		private static SMSCollection Enumerated(SMSProvider oProvider, string sCollectionID)
		{
			return oProvider.Collections.Cast<SMSCollection>().Single(o => o.CollectionID == sCollectionID);
		}

		[Fact]
		public void Collections()
		{
			SMSProvider oProvider = Site.Provider();
			SMSCollection oCollection = oProvider.Collections.Create("Workstations");
			Assert.StartsWith("ABC", oCollection.CollectionID);
			Assert.Equal("SMS_CM_RES_COLL_" + oCollection.CollectionID, oCollection.MemberClassName);
			Assert.True(oCollection.OwnedByThisSite);
			oCollection.Comment = "All desktops";
			oCollection.RefreshSchedule = new SMSScheduleToken_RecurInterval(IntervalTypes.Hours, 12, new DateTime(2024, 1, 2, 3, 4, 0));
			oCollection.RefreshType = CollectionRefreshTypes.Periodic;
			oCollection.CollectionRules.Add(new SMSCollectionRuleDirect("SMS_R_System", 1003, "Server"));
			// A null limiting collection ID is passed for this query rule; the Members test later
			// passes an ID to restrict its results.
			oCollection.CollectionRules.Add(new SMSCollectionRuleQuery(null, "SELECT * FROM SMS_R_System WHERE Name LIKE \"PC-%\"", "Desktops"));
			oCollection.Save();

			foreach (SMSCollection oRead in new SMSCollection[] { oProvider.Collections.Get(oCollection.CollectionID), Enumerated(oProvider, oCollection.CollectionID) })
			{
				Assert.Equal("Workstations", oRead.Name);
				Assert.Equal("All desktops", oRead.Comment);
				Assert.Equal(CollectionRefreshTypes.Periodic, oRead.RefreshType);
				ScheduleTokenTests.AssertSame(oCollection.RefreshSchedule, oRead.RefreshSchedule);
				Assert.Equal(2, oRead.CollectionRules.Count);
				SMSCollectionRuleDirect oDirect = (SMSCollectionRuleDirect)oRead.CollectionRules[0];
				Assert.Equal(new object[] { "SMS_R_System", 1003, "Server" }, new object[] { oDirect.ResourceClassName, oDirect.ResourceID, oDirect.RuleName });
				SMSCollectionRuleQuery oQuery = (SMSCollectionRuleQuery)oRead.CollectionRules[1];
				Assert.Equal("Desktops", oQuery.RuleName);
				Assert.Contains("PC-%", oQuery.QueryExpression);
				// QueryID is never set by the test, yet it must be nonzero once the rule is read
				// back.
				Assert.NotEqual(0, oQuery.QueryID);
			}

			oProvider.Collections.Delete(oCollection);
			Assert.Throws<ManagementException>(() => oProvider.Collections.Get(oCollection.CollectionID));
			// Deletion must remove the collection from both read paths: Get throws and enumeration
			// no longer yields it.
			Assert.DoesNotContain(oProvider.Collections.Cast<SMSCollection>(), o => o.CollectionID == oCollection.CollectionID);
		}

		[Fact]
		public void RefreshTypeSetOnAnEnumeratedCollectionIsSaved()
		{
			SMSProvider oProvider = Site.Provider();
			SMSCollection oCollection = oProvider.Collections.Create("Periodic later");
			oCollection.RefreshSchedule = new SMSScheduleToken_RecurInterval(IntervalTypes.Days, 1);
			oCollection.Save();

			SMSCollection oEnumerated = Enumerated(oProvider, oCollection.CollectionID);
			// The schedule is saved first, then the refresh type is changed on the enumerated
			// copy, so saving through an enumerated object is covered.
			oEnumerated.RefreshType = CollectionRefreshTypes.Periodic;
			oEnumerated.Save();
			Assert.Equal(CollectionRefreshTypes.Periodic, oProvider.Collections.Get(oCollection.CollectionID).RefreshType);
		}

		[Fact]
		public void RuleList()
		{
			SMSProvider oProvider = Site.Provider();
			SMSCollection oCollection = oProvider.Collections.Create("Rules");
			SMSCollectionRuleCollection cRules = oCollection.CollectionRules;
			SMSCollectionRuleDirect oAlpha = new SMSCollectionRuleDirect("SMS_R_System", 1001, "Alpha");
			cRules.Add(oAlpha);
			cRules.Add(new SMSCollectionRuleDirect("SMS_R_System", 1002, "Beta"));
			// Insert takes the rule first and the index second. After Alpha, Beta and the clone at
			// 0, the list is [Alpha copy, Alpha, Beta], and renaming index 0 leaves oAlpha as
			// "Alpha". Remove(oAlpha) gives [Alpha copy, Beta], and RemoveAt(1) drops Beta,
			// leaving one rule.
			cRules.Insert((SMSCollectionRule)oAlpha.Clone(), 0);
			cRules[0].RuleName = "Alpha copy";
			Assert.Equal("Alpha", oAlpha.RuleName);
			Assert.True(cRules.Contains("Beta"));
			cRules.Remove(oAlpha);
			cRules.RemoveAt(1);
			oCollection.Save();

			SMSCollectionRuleCollection cRead = oProvider.Collections.Get(oCollection.CollectionID).CollectionRules;
			Assert.Equal(1, cRead.Count);
			Assert.Equal("Alpha copy", cRead[0].RuleName);
			Assert.Equal(1001, ((SMSCollectionRuleDirect)cRead[0]).ResourceID);

			// Clearing and saving must leave no rules rather than keep the previous set.
			oCollection.CollectionRules.Clear();
			oCollection.Save();
			Assert.Equal(0, oProvider.Collections.Get(oCollection.CollectionID).CollectionRules.Count);
		}

		[Fact]
		public void Links()
		{
			SMSProvider oProvider = Site.Provider();
			SMSCollections cCollections = oProvider.Collections;
			SMSCollection oParent = cCollections.Create("Parent");
			SMSCollection oChild = cCollections.Create("Child");
			SMSCollection oOther = cCollections.Create("Other");
			// A null parent links a collection to the root; oChild is linked both to the root and
			// under oParent, while oOther is attached through AddChildCollection.
			cCollections.CreateCollectionLink(null, oParent);
			cCollections.CreateCollectionLink(null, oChild);
			cCollections.CreateCollectionLink(oParent, oChild);
			oParent.AddChildCollection(oOther);

			Assert.Contains(cCollections.RootCollections, o => o.CollectionID == oParent.CollectionID);
			// Child IDs are sorted on both sides so the check does not depend on the order
			// ChildCollections returns.
			Assert.Equal(new string[] { oChild.CollectionID, oOther.CollectionID }.OrderBy(s => s), oParent.ChildCollections.Select(o => o.CollectionID).OrderBy(s => s));

			oParent.RemoveChildCollection(oOther);
			Assert.Equal(new string[] { oChild.CollectionID }, oParent.ChildCollections.Select(o => o.CollectionID));

			// After OrphanCollection, oParent has no children, but oChild still appears among root
			// collections until its root link is deleted.
			oChild.OrphanCollection();
			Assert.Empty(oParent.ChildCollections);
			Assert.Contains(cCollections.RootCollections, o => o.CollectionID == oChild.CollectionID);

			cCollections.DeleteCollectionLink(null, oChild);
			Assert.DoesNotContain(cCollections.RootCollections, o => o.CollectionID == oChild.CollectionID);
		}

		[Fact]
		public void Members()
		{
			SMSProvider oProvider = Site.Provider();
			SMSCollection oCollection = oProvider.Collections.Create("Members");
			oCollection.CollectionRules.Add(new SMSCollectionRuleDirect("SMS_R_System", 1003, "Server"));
			oCollection.CollectionRules.Add(new SMSCollectionRuleQuery(null, "select SMS_R_System.ResourceID, SMS_R_System.Name from SMS_R_System where SMS_R_System.IsClient = TRUE", "Clients"));
			oCollection.Save();

			// The direct rule adds 1003 and the client query adds the other members, giving 1001
			// to 1003; 1003 is not a client, so only the direct rule brings it in and it alone
			// reports IsDirect.
			SMSCollectionMember[] aMembers = oCollection.Members.OrderBy(o => o.ResourceID).ToArray();
			Assert.Equal(new int[] { 1001, 1002, 1003 }, aMembers.Select(o => o.ResourceID));
			SMSCollectionMember oServer = aMembers[2];
			Assert.Equal("SRV-GAMMA", oServer.Name);
			Assert.True(oServer.IsDirect);
			Assert.False(oServer.IsClient);
			Assert.Equal(5, oServer.ResourceType);
			Assert.Equal("CORP", oServer.Domain);
			Assert.Equal("ABC", oServer.SiteCode);
			Assert.Equal("GUID:1003", oServer.SMSID);
			Assert.Equal(ClientTypes.Legacy, oServer.ClientType);
			Assert.False(aMembers[0].IsDirect);
			Assert.True(aMembers[0].IsClient && aMembers[0].IsActive && aMembers[0].IsAssigned && !aMembers[0].IsObsolete);
			Assert.Equal(ClientTypes.Advanced, aMembers[0].ClientType);

			SMSCollection oLimit = oProvider.Collections.Create("Members limit");
			oLimit.CollectionRules.Add(new SMSCollectionRuleDirect("SMS_R_System", 1002, "Beta"));
			oLimit.Save();
			SMSCollection oLimited = oProvider.Collections.Create("Members limited");
			// The query is limited to oLimit, whose only member is 1002, so the client query
			// yields just 1002 here.
			oLimited.CollectionRules.Add(new SMSCollectionRuleQuery(oLimit.CollectionID, "select * from SMS_R_System where SMS_R_System.IsClient = TRUE", "Limited clients"));
			oLimited.Save();
			Assert.Equal(new int[] { 1002 }, oLimited.Members.Select(o => o.ResourceID));
		}
	}
}

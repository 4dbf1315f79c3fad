/*
 * Integration tests for stored queries, reports, dashboards, metering rules and software inventory
 * name rules. Each test creates objects through a collection on the provider or on the site
 * settings, sets properties, saves, and reads the values back. Most read back both by ID through
 * Get and by enumerating the collection, and then delete, expecting Get to throw
 * ManagementException. Several tests also check defaults on creation and how changing one setting,
 * such as a collection limit or link type, changes what is stored for others.
 */
using System;
using System.Linq;
using System.Management;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class QueryAndReportTests
	{
		[Fact]
		public void Queries()
		{
			SMSProvider oProvider = Site.Provider();
			SMSQuery oQuery = oProvider.Queries.Create("All clients");
			// A new query gets an ID that starts with the same three letters as the site code, and
			// it has no collection limit.
			Assert.StartsWith("ABC", oQuery.QueryID);
			Assert.Equal(CollectionLimitingTypes.NoLimit, oQuery.CollectionLimit);
			oQuery.Comment = "Every client";
			oQuery.SQLExpression = "select * from SMS_R_System where IsClient = 1";
			oQuery.ObjectType = QueryObjectTypes.SystemResource;
			oQuery.CollectionLimit = CollectionLimitingTypes.LimitToCollection;
			oQuery.LimitToCollectionID = "SMS00001";
			oQuery.Save();

			// Both read paths must return every saved value, so the assertions run once for Get
			// and once for enumeration.
			foreach (SMSQuery oRead in new SMSQuery[] { oProvider.Queries.Get(oQuery.QueryID), oProvider.Queries.Cast<SMSQuery>().Single(o => o.QueryID == oQuery.QueryID) })
			{
				Assert.Equal("All clients", oRead.Name);
				Assert.Equal("Every client", oRead.Comment);
				Assert.Equal("select * from SMS_R_System where IsClient = 1", oRead.SQLExpression);
				Assert.Equal(QueryObjectTypes.SystemResource, oRead.ObjectType);
				Assert.Equal(CollectionLimitingTypes.LimitToCollection, oRead.CollectionLimit);
				Assert.Equal("SMS00001", oRead.LimitToCollectionID);
			}

			// Switching the limit to Prompt is expected to clear the stored collection ID, which
			// then reads back as an empty string rather than null.
			oQuery.CollectionLimit = CollectionLimitingTypes.Prompt;
			oQuery.ObjectType = QueryObjectTypes.Unspecified;
			oQuery.Save();
			SMSQuery oPrompt = oProvider.Queries.Get(oQuery.QueryID);
			Assert.Equal(CollectionLimitingTypes.Prompt, oPrompt.CollectionLimit);
			Assert.Equal("", oPrompt.LimitToCollectionID);
			Assert.Equal(QueryObjectTypes.Unspecified, oPrompt.ObjectType);
			// ObjectType is saved again on its own, to show that a change from Unspecified to
			// Collection is stored.
			oQuery.ObjectType = QueryObjectTypes.Collection;
			oQuery.Save();
			Assert.Equal(QueryObjectTypes.Collection, oProvider.Queries.Get(oQuery.QueryID).ObjectType);

			oProvider.Queries.Delete(oQuery);
			Assert.Throws<ManagementException>(() => oProvider.Queries.Get(oQuery.QueryID));
		}

		[Fact]
		public void Reports()
		{
			SMSProvider oProvider = Site.Provider();
			// A second report is created first so the test can check that IDs differ and can later
			// link one report to the other.
			SMSReport oTarget = oProvider.Reports.Create("Target", "Hardware", "select 1");
			SMSReport oReport = oProvider.Reports.Create("Computers", "Hardware", "select Name from v_R_System");
			Assert.True(oReport.ReportID > 0);
			Assert.NotEqual(oTarget.ReportID, oReport.ReportID);
			// A new report has no link and no chart.
			Assert.Equal(ReportLinkTypes.NoLink, oReport.LinkType);
			Assert.False(oReport.ProvideChartForReport);
			oReport.Comment = "Every computer";
			oReport.DisplayInComputerDetails = true;
			oReport.RefreshReportAutomatically = true;
			oReport.RefreshInterval = 60;
			oReport.ProvideChartForReport = true;
			oReport.ChartType = ReportChartTypes.PieChart;
			oReport.ChartTitle = "Share";
			oReport.XAxisColumn = 1;
			oReport.XAxisLabel = "Name";
			oReport.YAxisColumn = 2;
			oReport.YAxisLabel = "Count";
			oReport.SQLQuery = "select Name, Count from v_R_System";
			oReport.Save();

			foreach (SMSReport oRead in new SMSReport[] { oProvider.Reports.Get(oReport.ReportID), oProvider.Reports.Cast<SMSReport>().Single(o => o.ReportID == oReport.ReportID) })
			{
				Assert.Equal("Computers", oRead.Name);
				Assert.Equal("Hardware", oRead.Category);
				Assert.Equal("Every computer", oRead.Comment);
				Assert.True(oRead.DisplayInComputerDetails && oRead.RefreshReportAutomatically && oRead.ProvideChartForReport);
				Assert.Equal(60, oRead.RefreshInterval);
				Assert.Equal(ReportChartTypes.PieChart, oRead.ChartType);
				// Strings and numbers share one object array whose elements are compared by Equals
				// on the boxed values, so the column numbers must come back as int.
				Assert.Equal(new object[] { "Share", 1, "Name", 2, "Count" }, new object[] { oRead.ChartTitle, oRead.XAxisColumn, oRead.XAxisLabel, oRead.YAxisColumn, oRead.YAxisLabel });
				Assert.Equal("select Name, Count from v_R_System", oRead.SQLQuery);
			}

			// Each link type is set together with its own supporting field, saved and read back: a
			// URL, a computer-name column, a record-ID column, and finally a target report with
			// its columns.
			oReport.LinkType = ReportLinkTypes.LinkToURL;
			oReport.LinkURL = "http://reports.example.test/detail";
			oReport.Save();
			Assert.Equal("http://reports.example.test/detail", oProvider.Reports.Get(oReport.ReportID).LinkURL);
			oReport.LinkType = ReportLinkTypes.LinkToComputerDetails;
			oReport.ComputerNameColumn = 3;
			oReport.Save();
			Assert.Equal(3, oProvider.Reports.Get(oReport.ReportID).ComputerNameColumn);
			oReport.LinkType = ReportLinkTypes.LinkToStatusMessageDetails;
			oReport.RecordIDColumn = 4;
			oReport.Save();
			Assert.Equal(ReportLinkTypes.LinkToStatusMessageDetails, oProvider.Reports.Get(oReport.ReportID).LinkType);
			Assert.Equal(4, oProvider.Reports.Get(oReport.ReportID).RecordIDColumn);
			oReport.LinkType = ReportLinkTypes.LinkToReport;
			oReport.LinkedReportID = oTarget.ReportID;
			oReport.LinkedReportColumns = new int[] { 1, 2 };
			// Chart and auto-refresh are switched off in the same save, so the test checks that
			// clearing flags is stored as well as setting them.
			oReport.ProvideChartForReport = false;
			oReport.RefreshReportAutomatically = false;
			oReport.Save();
			SMSReport oLinked = oProvider.Reports.Get(oReport.ReportID);
			Assert.Equal(ReportLinkTypes.LinkToReport, oLinked.LinkType);
			Assert.Equal(oTarget.ReportID, oLinked.LinkedReportID);
			Assert.Equal(new int[] { 1, 2 }, oLinked.LinkedReportColumns);
			Assert.False(oLinked.ProvideChartForReport || oLinked.RefreshReportAutomatically);

			oProvider.Reports.Delete(oReport);
			Assert.Throws<ManagementException>(() => oProvider.Reports.Get(oReport.ReportID));
		}

		[Fact]
		public void SQLQuerySetOnAnEnumeratedReportIsSaved()
		{
			SMSProvider oProvider = Site.Provider();
			SMSReport oReport = oProvider.Reports.Create("Lazy", "Software", "select 1");
			// The report is taken from enumeration rather than Get; the new SQL text must show on
			// that object at once and be stored by its own Save.
			SMSReport oEnumerated = oProvider.Reports.Cast<SMSReport>().Single(o => o.ReportID == oReport.ReportID);
			oEnumerated.SQLQuery = "select 2";
			Assert.Equal("select 2", oEnumerated.SQLQuery);
			oEnumerated.Save();
			Assert.Equal("select 2", oProvider.Reports.Get(oReport.ReportID).SQLQuery);
		}

		[Fact]
		public void Dashboards()
		{
			SMSProvider oProvider = Site.Provider();
			SMSDashboard oDashboard = oProvider.Dashboards.Create("Overview");
			Assert.True(oDashboard.DashboardID > 0);
			oDashboard.Comment = "Main screen";
			oDashboard.DashboardColumns = 2;
			oDashboard.LimitCellHeight = true;
			oDashboard.CellHeight = 300;
			// Report IDs are stored as an ordered array and must come back as 4, 5, 6 in that
			// order.
			oDashboard.ReportIDs = new int[] { 4, 5, 6 };
			oDashboard.Save();

			foreach (SMSDashboard oRead in new SMSDashboard[] { oProvider.Dashboards.Get(oDashboard.DashboardID), oProvider.Dashboards.Cast<SMSDashboard>().Single(o => o.DashboardID == oDashboard.DashboardID) })
			{
				Assert.Equal("Overview", oRead.Name);
				Assert.Equal("Main screen", oRead.Comment);
				Assert.Equal(2, oRead.DashboardColumns);
				Assert.True(oRead.LimitCellHeight);
				Assert.Equal(300, oRead.CellHeight);
				Assert.Equal(new int[] { 4, 5, 6 }, oRead.ReportIDs);
			}

			// Clearing LimitCellHeight alone and saving checks that false is stored over the
			// earlier true.
			oDashboard.LimitCellHeight = false;
			oDashboard.Save();
			Assert.False(oProvider.Dashboards.Get(oDashboard.DashboardID).LimitCellHeight);

			oProvider.Dashboards.Delete(oDashboard);
			Assert.Throws<ManagementException>(() => oProvider.Dashboards.Get(oDashboard.DashboardID));
		}

		[Fact]
		public void MeteringRules()
		{
			SMSProvider oProvider = Site.Provider();
			// Three Create overloads: name only, which applies to child sites and takes the
			// provider's site code; name with the child-site flag; and name, site code and flag.
			SMSMeteringRule oDefault = oProvider.MeteringRules.Create("Editor");
			SMSMeteringRule oLocal = oProvider.MeteringRules.Create("Viewer", false);
			SMSMeteringRule oRule = oProvider.MeteringRules.Create("Player", "DEF", true);
			Assert.True(oDefault.ApplyToChildSites);
			Assert.Equal("ABC", oDefault.SiteCode);
			Assert.False(oLocal.ApplyToChildSites);
			Assert.Equal("DEF", oRule.SiteCode);
			Assert.NotEqual(oRule.RuleID, oLocal.RuleID);
			// Creation stamps LastUpdateTime, and it must fall within the last five minutes.
			Assert.True(oRule.LastUpdateTime > DateTime.UtcNow.AddMinutes(-5));
			oRule.Comment = "Media player";
			oRule.Enabled = false;
			oRule.FileName = "player.exe";
			oRule.FileVersion = "2.*";
			oRule.LanguageID = 1033;
			oRule.OriginalFileName = "PLAYER.EXE";
			oRule.ProductName = "Media Player";
			oRule.Save();

			foreach (SMSMeteringRule oRead in new SMSMeteringRule[] { oProvider.MeteringRules.Get(oRule.RuleID), oProvider.MeteringRules.Cast<SMSMeteringRule>().Single(o => o.RuleID == oRule.RuleID) })
			{
				Assert.Equal(new string[] { "Media player", "player.exe", "2.*", "PLAYER.EXE", "Media Player", "DEF" },
					new string[] { oRead.Comment, oRead.FileName, oRead.FileVersion, oRead.OriginalFileName, oRead.ProductName, oRead.SiteCode });
				Assert.False(oRead.Enabled);
				// ApplyToChildSites was set by Create and never changed, so it must survive the
				// save.
				Assert.True(oRead.ApplyToChildSites);
				Assert.Equal(1033, oRead.LanguageID);
			}

			oProvider.MeteringRules.Delete(oRule);
			Assert.Throws<ManagementException>(() => oProvider.MeteringRules.Get(oRule.RuleID));
		}

		[Fact]
		public void SoftwareInventoryNames()
		{
			// Inventory name rules are reached through the site settings, under the software
			// inventory agent.
			SMSSoftwareConversionRules cNames = Site.Provider().GetSiteSettings().ClientAgents.SoftwareInventory.InventoryNames;
			// The inventoried name holds double quotes and a backslash, so lookups by this name
			// must handle both characters.
			SMSSoftwareConversionRule oRule = cNames.Create(ConversionRuleTypes.Manufacturer, "Contoso", "Contoso \"Ltd\\\"");
			// Creating the identical rule again must not add a second entry: the count of rules
			// with this inventoried name stays at 1.
			SMSSoftwareConversionRule oAgain = cNames.Create(ConversionRuleTypes.Manufacturer, "Contoso", "Contoso \"Ltd\\\"");
			Assert.Equal(1, cNames.Cast<SMSSoftwareConversionRule>().Count(o => o.InventoriedName == "Contoso \"Ltd\\\""));
			Assert.Equal(ConversionRuleTypes.Manufacturer, cNames.Get(ConversionRuleTypes.Manufacturer, "Contoso", "Contoso \"Ltd\\\"").ConversionType);
			// Get returns null, not an exception, when no rule matches the type, display name and
			// inventoried name together.
			Assert.Null(cNames.Get(ConversionRuleTypes.Product, "Contoso", "Contoso \"Ltd\\\""));

			// Changing the type and display name on oAgain and saving moves the rule: it is found
			// under the new values and no longer under the old ones.
			oAgain.ConversionType = ConversionRuleTypes.Product;
			oAgain.DisplayName = "Contoso Product";
			oAgain.Save();
			SMSSoftwareConversionRule oRead = cNames.Get(ConversionRuleTypes.Product, "Contoso Product", "Contoso \"Ltd\\\"");
			Assert.Equal(ConversionRuleTypes.Product, oRead.ConversionType);
			Assert.Null(cNames.Get(ConversionRuleTypes.Manufacturer, "Contoso", "Contoso \"Ltd\\\""));

			// oRule and oAgain refer to the same stored rule, so deleting through oRule removes it
			// under its new values too, and saving the object read before the deletion then
			// throws.
			cNames.Delete(oRule);
			Assert.Null(cNames.Get(ConversionRuleTypes.Product, "Contoso Product", "Contoso \"Ltd\\\""));
			Assert.Throws<ManagementException>(() => oRead.Save());
		}
	}
}

/*
 * Wraps the saved reports on the management server, following the same pattern as the query
 * wrapper but keyed by an integer ReportID. SMSReports creates, fetches, deletes and enumerates
 * reports. SMSReport copies the stored SMS_Report properties into public fields through Load,
 * deriving the refresh switch, the chart switch and the link type from the stored values, and Save
 * writes them back after fetching the instance again. The SQLQuery text is handled lazily: Load
 * reads it only when the caller says the fetched object carries it, and otherwise
 * EnsureLazyPropertiesLoaded fetches it on first access with a separate GetObject.
 */
using System;
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation {
	/// <summary>
	/// Represents the link types supported by Configuration Manager reports.
	/// </summary>
	public enum ReportLinkTypes
	{
		/// <summary>
		/// The report displays a link to the Computer Details page for the computer in the specifed column.
		/// </summary>
		LinkToComputerDetails = 1,
		/// <summary>
		/// The report displays a link to the Status Message Details page for the status message specified in the specifed column.
		/// </summary>
		LinkToStatusMessageDetails = 2,
		/// <summary>
		/// The report displays a link to the specified Web URL.
		/// </summary>
		LinkToURL = 3,
		/// <summary>
		/// The report displays a link to another Configuration Manager report.
		/// </summary>
		LinkToReport = 4,
		/// <summary>
		/// The report will not link to any other page.
		/// </summary>
		NoLink = 0,
	}

	/// <summary>
	/// Represents the chart types supported by a Configuration Manager report.
	/// </summary>
	public enum ReportChartTypes
	{
		/// <summary>
		/// The report displays an area chart.
		/// </summary>
		AreaChart = 3,
		/// <summary>
		/// The report displays a bar chart.
		/// </summary>
		BarChart = 5,
		/// <summary>
		/// The report displays a chart of the type specified in the query properties.
		/// </summary>
		ChartTypeFromQueryProperties = -1,
		/// <summary>
		/// The report displays a column chart.
		/// </summary>
		ColumnChart = 4,
		/// <summary>
		/// The report displays a line chart.
		/// </summary>
		LineChart = 1,
		/// <summary>
		/// The report does not display a chart.
		/// </summary>
		NoChart = 0,
		/// <summary>
		/// The report displays a pie chart.
		/// </summary>
		PieChart = 2
	}

	/// <summary>
	/// Represents a collection of Configuration Manager reports.
	/// </summary>
	/// <remarks>
	/// <para>Reports are collected on the SMSProvider object under Reports. To access the report collection, use the SMSProvider.Reports property.</para>
	/// </remarks>
	public class SMSReports :IEnumerable
	{
		/// <summary>
		/// Every SMSReport built here receives this provider, whose Connection and Context carry
		/// all later reads and writes.
		/// </summary>
		private SMSProvider m_oProvider=null;

		/// <summary>
		/// Constructs a new instance of an SMSReports, which is a collection of Configuration Manager reports.
		/// </summary>
		/// <param name="oProvider">The SMSProvider object the new SMSReports collection is associated with.</param>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSReport"/>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSReports"/>
		internal SMSReports(SMSProvider oProvider)
		{
			m_oProvider=oProvider;
		}
		/// <summary>
		/// Creates a new report.
		/// </summary>
		/// <param name="sName">The name of the new report.</param>
		/// <param name="sCategory">The category under which the report should be listed. If this category does not exist, it will be created.</param>
		/// <param name="sSQLQuery">The SQL fragment to be executed to create this report.</param>
		/// <returns>An SMSReport object representing the new report.</returns>
		/// <remarks>
		/// <para>After creating a report, be sure to call <see cref="Microsoft.SystemsManagementServer.Automation.SMSReport.Save"/> on the report object in order to make the new report persist in Configuration Manager.</para>
		/// </remarks>
		public SMSReport Create(string sName, string sCategory, string sSQLQuery)
		{
			// The report is put on the server inside the SMSReport constructor with its name,
			// category and SQL text, so it exists before Save; Save writes the remaining settings.
			return new SMSReport(m_oProvider, sName, sCategory, sSQLQuery);
		}
		/// <summary>
		/// Retrieves a specified Configuration Manager report.
		/// </summary>
		/// <param name="iReportID">The ReportID of the report to retrieve. To discover ReportIDs, iterate over the collection using a For-Each loop.</param>
		/// <returns>An SMSReport object representing the specified Configuration Manager report.</returns>
		public SMSReport Get(int iReportID)
		{
			string sInstancePath;
			ManagementObject oReport;
			// The key is an integer, so it is appended without quotes; ReportID 42 gives the path
			// SMS_Report.ReportID=42.
			sInstancePath="SMS_Report.ReportID=" + iReportID;
			oReport=m_oProvider.Connection.GetObject(sInstancePath, m_oProvider.Context);
			// Passes true, so Load reads SQLQuery from this GetObject result right away and no
			// second fetch is made later.
			return new SMSReport(m_oProvider, oReport, true);
		}
		/// <summary>
		/// Deletes the specified Configuration Manager report
		/// </summary>
		/// <param name="oReport">An SMSReport object representing the Configuration Manager report to delete.</param>
		public void Delete(SMSReport oReport)
		{
			// Delegates to the report's own Delete. The SMSReport keeps its fields but no longer
			// matches a stored report.
			oReport.Delete();
		}
		/// <summary>
		/// Returns an IEnumerator object used to enumerate all the reports in the collection. Do not call this method directly; instead, iterate over the collection using a For Each loop.
		/// </summary>
		/// <returns>An IEnumerator object used to enumerate all the SQL Configuration Manager reports in the collection.</returns>
		public IEnumerator GetEnumerator()
		{
			// Each enumeration runs a fresh WQL query and copies the results into a list, giving a
			// snapshot. The two-argument constructor marks these reports as lacking their SQL
			// text, so reading SQLQuery on any of them costs one more GetObject by ReportID.
			ArrayList alReports=new ArrayList(); 
			ManagementObjectCollection oMOs=m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_Report");
			foreach (ManagementObject oMO in oMOs)
			{
				alReports.Add(new SMSReport(m_oProvider, oMO));
			}
			return alReports.GetEnumerator();
		}
	}
	/// <summary>
	/// Represents a Configuration Manager report.
	/// </summary>
	/// <remarks>
	/// <para>Reports are not instantiated directly. The preferred method for creating a report is invoking the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReports.Create"/>  method on the SMSReports collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.CreateReport(string, string, string)"/>  method of the SMSProvider object. Alternatively, you can retrieve an existing Configuration Manager report by using the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReports.Get(int)"/> method of the SMSReports collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.GetReport(int)"/> method of the SMSProvider object.</para>
	/// <para>You may inspect and modify the properties of a report as needed once it is created or retrieved. To save changes made to a report object and persist them in Configuration Manager, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReport.Save"/> method of the SMSReport object. To delete a report, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReports.Delete"/> method of the SMSReports collection or invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReport.Delete"/> method of an SMSReport object representing the report you wish to delete.</para>
	/// </remarks>
	/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSReports"/>
	/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSProvider"/>
	public class SMSReport
	{
		private SMSProvider m_oProvider=null;
		private SMSReportInstancePermissions m_oSecurity=null;
		/// <summary>
		/// The key for Save, Delete and the lazy fetch, set only by Load.
		/// </summary>
		private int m_iReportID;
		/// <summary>
		/// A separate stored key, read in Load and handed to the permissions object in place of
		/// ReportID.
		/// </summary>
		private string m_sSecurityKey;
		private string m_sSQLQuery;
		/// <summary>
		/// False until LoadLazyProperties runs or the SQLQuery setter sets the text. It is never
		/// reset, so the SQL text is fetched at most once per object.
		/// </summary>
		private bool m_bLazyPropertiesLoaded=false;

		/// <summary>
		/// Gets the SMSProvider instance to which the report is attached.
		/// </summary>
		public SMSProvider Provider
		{
			get
			{
				return m_oProvider;
			}
		}
		/// <summary>
		/// Gets the unique Configuration Manager Report ID for the report.
		/// </summary>
		public int ReportID
		{
			get
			{
				return m_iReportID;
			}
		}
		/// <summary>
		/// Gets or sets the report name.
		/// </summary>
		public string Name;
		/// <summary>
		/// Gets or sets the report category.
		/// </summary>
		public string Category;
		/// <summary>
		/// Specifies whether or not the report can be accessed by accessing the Computer Details page for a computer.
		/// </summary>
		/// <remarks>
		/// <para>The purpose of setting this property to false is to prevent users from running individual reports by accessing Computer Details and choosing reports from the Show Report Data drop-down menu. Note that users can still run these reports by using the list of reports on the reporting site, by linking to them from other reports, or by using the scheduled report feature.</para>
		/// </remarks>
		public bool DisplayInComputerDetails;
		/// <summary>
		/// Gets or sets the report description.
		/// </summary>
		public string Comment;
		/// <summary>
		/// Specifies whether or not to enable automatically refreshing the report.
		/// </summary>
		public bool RefreshReportAutomatically;
		/// <summary>
		/// If <see cref="RefreshReportAutomatically"/> is true, specifies the automatic refresh interval, in minutes, at which to update the report. Ignored if  <see cref="RefreshReportAutomatically"/> is false.
		/// </summary>
		public int RefreshInterval;
		/// <summary>
		/// Gets or sets whether or not the report has a chart.
		/// </summary>
		public bool ProvideChartForReport;
		/// <summary>
		/// Gets or sets the chart type, if <see cref="ProvideChartForReport"/> is true.
		/// </summary>
		public ReportChartTypes ChartType;
		/// <summary>
		/// Gets or sets the chart title, if <see cref="ProvideChartForReport"/> is true.
		/// </summary>
		public string ChartTitle;
		/// <summary>
		/// Gets or sets a zero-based index of the database column from which to retrieve the values for the chart's X axis, if <see cref="ProvideChartForReport"/> is true and <see cref="ChartType"/> is not PieChart.
		/// </summary>
		public int XAxisColumn;
		/// <summary>
		/// Gets or sets the label to apply to the chart's X axis, if <see cref="ProvideChartForReport"/> is true and <see cref="ChartType"/> is not PieChart.
		/// </summary>
		public string XAxisLabel;
		/// <summary>
		/// Gets or sets a zero-based index of the database column from which to retrieve the values for the chart's Y axis, if <see cref="ProvideChartForReport"/> is true and <see cref="ChartType"/> is not PieChart.
		/// </summary>
		public int YAxisColumn;
		/// <summary>
		/// Gets or sets the label to apply to the chart's Y axis, if <see cref="ProvideChartForReport"/> is true and <see cref="ChartType"/> is not PieChart.
		/// </summary>
		public string YAxisLabel;
		/// <summary>
		/// Gets or sets a value indicating whether the report links to another page when the user clicks on a link in the report.
		/// </summary>
		public ReportLinkTypes LinkType;
		/// <summary>
		/// Gets or sets the URL to which the report should link if <see cref="LinkType"/> is LinkToURL.
		/// </summary>
		public string LinkURL;
		/// <summary>
		/// Gets or sets a zero-based index of the column of computer names for which to show computer details if <see cref="LinkType"/> is LinkToComputerDetails.
		/// </summary>
		public int ComputerNameColumn;
		/// <summary>
		/// Gets or sets a zero-based index of the column of SMS status message IDs for which to show status message details if <see cref="LinkType"/> is LinkToStatusMessageDetails.
		/// </summary>
		public int RecordIDColumn;
		/// <summary>
		/// Gets or sets the report ID of another report to display to the user if <see cref="LinkType"/> is ReportLinkTypes.LinkToReport.
		/// </summary>
		public int LinkedReportID;
		/// <summary>
		/// Gets or sets a list of columns in the report to pass as parameters to the linked report if <see cref="LinkType"/> is ReportLinkTypes.LinkToReport.
		/// </summary>
		public int[] LinkedReportColumns;
		/// <summary>
		/// Gets or sets the SQL fragment to be executed to create this report.
		/// </summary>
		public string SQLQuery
		{
			get
			{
				// On first access, reads the SQL text from the server when the object was built
				// without it, for example during enumeration, and returns the cached text
				// afterwards.
				EnsureLazyPropertiesLoaded();
				return m_sSQLQuery;
			}
			set
			{
				m_sSQLQuery=value;
				m_bLazyPropertiesLoaded=true;
			}
		}

		/// <summary>
		/// Retrieves an SMSReportInstancePermissions object representing the permissions assigned to the report.
		/// </summary>
		public SMSReportInstancePermissions Security
		{
			get
			{
				// Created on first read from the SecurityKey stored at load time and reused for
				// later reads.
				if (m_oSecurity==null)
					m_oSecurity=new SMSReportInstancePermissions(m_oProvider, m_sSecurityKey);
				return m_oSecurity;
			}

		}

		/// <summary>
		/// Constructs a new instance of an SMSReport, which represents a Configuration Manager report.
		/// </summary>
		/// <param name="oProvider">The SMSProvider instance to which the report belongs.</param>
		/// <param name="sName">The name of the report.</param>
		/// <param name="sCategory">The category under which the report should be listed. If this category does not exist, it will be created.</param>
		/// <param name="sSQLQuery">The SQL fragment to be executed to create the report.</param>
		/// <remarks>
		/// <para>Reports are not instantiated directly. The preferred method for creating a report is invoking the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReports.Create"/>  method on the SMSReports collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.CreateReport(string, string, string)"/> method of the SMSProvider object. Alternatively, you can retrieve an existing Configuration Manager report by using the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReports.Get(int)"/> method of the SMSReports collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.GetReport(int)"/> method of the SMSProvider object.</para>
		/// <para>You may inspect and modify the properties of a report as needed once it is created or retrieved. To save changes made to an report object and persist them in Configuration Manager, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReport.Save"/> method of the SMSReport object. To delete a report, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReports.Delete"/> method of the SMSReports collection or invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReport.Delete"/> method of an SMSReport object representing the report you wish to delete.</para>
		/// </remarks>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSReports"/>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSProvider"/>
		internal SMSReport(SMSProvider oProvider, string sName, string sCategory, string sSQLQuery)
		{
			ManagementObject oReport;
			m_oProvider=oProvider;
			// Sets the three values given to Create and puts the instance so the server assigns
			// the ReportID, then fetches the stored copy by the path Put returned. Load reads the
			// new ID from that copy and, because it is passed true, caches the SQL text as well.
			oReport=m_oProvider.Connection.CreateInstance("SMS_Report");
			oReport.SetPropertyValue("Name", sName);
			oReport.SetPropertyValue("Category", sCategory);
			oReport.SetPropertyValue("SQLQuery", sSQLQuery);
			string sInstancePath=oReport.Put(new PutOptions(m_oProvider.Context)).RelativePath;
			oReport=m_oProvider.Connection.GetObject(sInstancePath, m_oProvider.Context);
			Load(oReport, true);
		}
		/// <summary>
		/// Used by Get with true and by the two-argument constructor with false; the flag only
		/// decides whether Load reads SQLQuery from oReport now.
		/// </summary>
		internal SMSReport(SMSProvider oProvider, ManagementObject oReport, bool bHasLazyProperties)
		{
			m_oProvider=oProvider;
			Load(oReport, bHasLazyProperties);
		}
		/// <summary>
		/// Constructs a new instance of an SMSReport, which represents a Configuration Manager report.
		/// </summary>
		/// <param name="oProvider">The SMSProvider instance to which the report belongs.</param>
		/// <param name="oReport">The management object representing the Configuration Manager report.</param>
		/// <remarks>
		/// <para>Reports are not instantiated directly. The preferred method for creating a report is invoking the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReports.Create"/>  method on the SMSReports collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.CreateReport(string, string, string)"/> method of the SMSProvider object. Alternatively, you can retrieve an existing Configuration Manager report by using the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReports.Get(int)"/> method of the SMSReports collection or the <see cref="Microsoft.SystemsManagementServer.Automation.SMSProvider.GetReport(int)"/> method of the SMSProvider object.</para>
		/// <para>You may inspect and modify the properties of a report as needed once it is created or retrieved. To save changes made to an report object and persist them in Configuration Manager, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReport.Save"/> method of the SMSReport object. To delete a report, invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReports.Delete"/> method of the SMSReports collection or invoke the <see cref="Microsoft.SystemsManagementServer.Automation.SMSReport.Delete"/> method of an SMSReport object representing the report you wish to delete.</para>
		/// </remarks>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSReports"/>
		/// <seealso cref="Microsoft.SystemsManagementServer.Automation.SMSProvider"/>
		internal SMSReport(SMSProvider oProvider, ManagementObject oReport)
			: this(oProvider, oReport, false)
		{
		}
		private void LoadLazyProperties(ManagementObject oReport)
		{
			// Sets the flag together with the text, so EnsureLazyPropertiesLoaded does not fetch
			// again for this object.
			m_sSQLQuery=(string)oReport.GetPropertyValue("SQLQuery");
			m_bLazyPropertiesLoaded=true;
		}
		private void EnsureLazyPropertiesLoaded()
		{
			// When the text is missing, the report is fetched again by ReportID, so the result
			// reflects the server at the time of first access rather than when the object was
			// built.
			if (!m_bLazyPropertiesLoaded)
			{
				string sInstancePath;
				ManagementObject oReport;
				sInstancePath="SMS_Report.ReportID=" + m_iReportID;
				oReport=m_oProvider.Connection.GetObject(sInstancePath, m_oProvider.Context);
				LoadLazyProperties(oReport);
			}
		}
		private void Load(ManagementObject oReport, bool bHasLazyProperties)
		{
			// ReportID and the other numeric properties go through Convert.ToInt32 rather than a
			// cast, because WMI boxes them in its own integer types.
			m_iReportID=Convert.ToInt32(oReport.GetPropertyValue("ReportID"));
			m_sSecurityKey=(string)oReport.GetPropertyValue("SecurityKey");
			Name=(string)oReport.GetPropertyValue("Name");
			Category=(string)oReport.GetPropertyValue("Category");
			DisplayInComputerDetails=(bool)oReport.GetPropertyValue("MachineDetail");
			Comment=(string)oReport.GetPropertyValue("Comment");
			RefreshInterval=Convert.ToInt32(oReport.GetPropertyValue("RefreshInterval"));
			// Auto-refresh is not stored on its own; it is derived from the interval. A stored
			// RefreshInterval of 0 gives false, and 15 gives true with RefreshInterval 15.
			RefreshReportAutomatically=(RefreshInterval!=0 ? true : false);
			object oChartType=oReport.GetPropertyValue("GraphType");
			// A null GraphType means the report has no chart, and ChartType is then not assigned,
			// so it keeps its previous value, which is NoChart (0) on a new object. A stored 2
			// gives ProvideChartForReport true and ChartType PieChart.
			ProvideChartForReport=(oChartType==null ? false : true);
			if (oChartType!=null)
				ChartType=(ReportChartTypes)Convert.ToInt32(oChartType);
			ChartTitle=(string)oReport.GetPropertyValue("GraphCaption");
			// Convert.ToInt32 turns a null column value into 0. The title, axis columns and labels
			// are copied whether or not a chart exists.
			XAxisColumn=Convert.ToInt32(oReport.GetPropertyValue("GraphXCol"));
			XAxisLabel=(string)oReport.GetPropertyValue("XColLabel");
			YAxisColumn=Convert.ToInt32(oReport.GetPropertyValue("GraphYCol"));
			YAxisLabel=(string)oReport.GetPropertyValue("YColLabel");
			//Decode the Drill-through properties
			object oActionURL=oReport.GetPropertyValue("DrillThroughURL");
			object oActionReportPath=oReport.GetPropertyValue("DrillThroughReportPath");
			object oActionReportID=oReport.GetPropertyValue("DrillThroughReportID");
			object oActionColumns=oReport.GetPropertyValue("DrillThroughColumns");
			bool bIsMachineDrilldown=(bool)oReport.GetPropertyValue("MachineSource");
			bool bIsStatusMessageDetailDrilldown=(bool)oReport.GetPropertyValue("StatusMessageDetailSource");
			// DrillThroughColumns is read as an array of any element type and converted to int; a
			// missing value becomes an empty array through ArrayToIntArray.
			Array aColumns=(Array)oActionColumns;
			int[] iValues=this.ArrayToIntArray(aColumns);
			// Defaults set before the link is decoded: no link, column 1 for both the
			// computer-name and record-ID columns, an empty URL and linked report 0.
			// LinkedReportColumns has no default here and is assigned only in the report-link
			// branch.
			LinkType=ReportLinkTypes.NoLink;
			ComputerNameColumn=1;
			RecordIDColumn=1;
			LinkURL="";
			LinkedReportID=0;
			// The stored properties are tested in a fixed order, machine source, then
			// status-message source, then URL, then report path, and the first that is set decides
			// LinkType. Example: MachineSource true with DrillThroughColumns {3} gives
			// LinkToComputerDetails and ComputerNameColumn 3, even if a URL is also stored.
			if (bIsMachineDrilldown)
			{
				LinkType=ReportLinkTypes.LinkToComputerDetails;
				ComputerNameColumn=iValues[0];
			}
			else if (bIsStatusMessageDetailDrilldown)
			{
				LinkType=ReportLinkTypes.LinkToStatusMessageDetails;
				RecordIDColumn=iValues[0];
			}
			else if (oActionURL!=null)
			{
				LinkType=ReportLinkTypes.LinkToURL;
				LinkURL=(string)oActionURL;
			}
			else if (oActionReportPath!=null)
			{
				// For a report link, the target comes from DrillThroughReportID and the whole
				// column array becomes LinkedReportColumns; the path string only signals that a
				// report link exists.
				LinkType=ReportLinkTypes.LinkToReport;
				LinkedReportID=Convert.ToInt32(oActionReportID);
				LinkedReportColumns=iValues;
			}
			// Runs last, after all other fields are set. When it is false, SQLQuery is fetched
			// later on first access.
			if (bHasLazyProperties)
				LoadLazyProperties(oReport);
	}
		/// <summary>
		/// Saves changes made to the report and persists them to Configuration Manager.
		/// </summary>
		public void Save()
		{
			string sInstancePath;
			ManagementObject oReport;
			// Save fetches the stored instance again by ReportID, so properties not covered here
			// keep their stored values.
			sInstancePath="SMS_Report.ReportID=" + m_iReportID;
			oReport=m_oProvider.Connection.GetObject(sInstancePath, m_oProvider.Context);
			oReport.SetPropertyValue("Name", Name);
			oReport.SetPropertyValue("Category", Category);
			oReport.SetPropertyValue("MachineDetail", DisplayInComputerDetails);
			oReport.SetPropertyValue("Comment", Comment);
			oReport.SetPropertyValue("SQLQuery", SQLQuery);
			//Set refresh interval
			if (RefreshReportAutomatically==false)
				oReport.SetPropertyValue("RefreshInterval", 0);
			else
				oReport.SetPropertyValue("RefreshInterval", RefreshInterval);
			//Set chart
			if (ProvideChartForReport==false)
				oReport.SetPropertyValue("GraphType", null);
			else
				oReport.SetPropertyValue("GraphType", (int)ChartType);
			// The chart caption, axis columns and labels are written even when
			// ProvideChartForReport is false, so their values stay stored.
			oReport.SetPropertyValue("GraphCaption", ChartTitle);
			oReport.SetPropertyValue("GraphXCol", XAxisColumn);
			oReport.SetPropertyValue("XColLabel", XAxisLabel);
			oReport.SetPropertyValue("GraphYCol", YAxisColumn);
			oReport.SetPropertyValue("YColLabel", YAxisLabel);
			// All drill-through properties are first reset to null, an empty column array and
			// false, so switching LinkType removes whatever the previous link stored. The switch
			// below then sets only the properties of the chosen link, and NoLink leaves them all
			// cleared.
			oReport.SetPropertyValue("DrillThroughURL", null);
			oReport.SetPropertyValue("DrillThroughReportPath", null);
			oReport.SetPropertyValue("DrillThroughReportID", null);
			oReport.SetPropertyValue("DrillThroughColumns", new Int32[0]);
			oReport.SetPropertyValue("MachineSource", false);
			oReport.SetPropertyValue("StatusMessageDetailSource", false);
			switch (LinkType)
			{
				case ReportLinkTypes.LinkToComputerDetails:
					oReport.SetPropertyValue("MachineSource", true);
					// A computer-details link stores a one-element column array;
					// ComputerNameColumn 3 is written as {3}, which Load reads back as the first
					// element.
					oReport.SetPropertyValue("DrillThroughColumns", new int[]{ComputerNameColumn});
					break;
				case ReportLinkTypes.LinkToStatusMessageDetails:
					oReport.SetPropertyValue("StatusMessageDetailSource", true);
					oReport.SetPropertyValue("DrillThroughColumns", new int[]{RecordIDColumn});
					break;
				case ReportLinkTypes.LinkToURL:
					oReport.SetPropertyValue("DrillThroughURL", LinkURL);
					break;
				case ReportLinkTypes.LinkToReport:
					// A report link stores both a path built from the ID, SMS_Report.ReportID=42
					// for LinkedReportID 42, and the ID itself. Load decides the link kind from
					// the path and reads the target from the ID.
					oReport.SetPropertyValue("DrillThroughReportPath", "SMS_Report.ReportID=" + LinkedReportID);
					oReport.SetPropertyValue("DrillThroughReportID", LinkedReportID);
					oReport.SetPropertyValue("DrillThroughColumns", LinkedReportColumns);
					break;
			}
			// This is the single write to the server; the local fields are not refreshed
			// afterwards.
			oReport.Put(new PutOptions(m_oProvider.Context));
		}

		/// <summary>
		/// Deletes the report and removes it from Configuration Manager.
		/// </summary>
		public void Delete()
		{
			string sInstancePath;
			// Removes the instance by the same ReportID path that Get and Save use; the fields of
			// this object are left as they were.
			sInstancePath="SMS_Report.ReportID=" + m_iReportID;
			m_oProvider.Connection.DeleteObject(sInstancePath, m_oProvider.Context);
		}
		private int[] ArrayToIntArray(Array aValues)
		{
			// A null array gives an empty int array rather than null, so callers can always read
			// its Length.
			if (aValues==null)
				return new int[0];
			// The length comes from GetUpperBound(0)+1, which reads the first dimension from index
			// 0; an element array {2, 5} yields the ints 2 and 5.
			int[] iValues=new int[aValues.GetUpperBound(0)+1];
			for (int i=0; i<=aValues.GetUpperBound(0); i++)
			{
				object oCurrent=aValues.GetValue(i);
				// Each element is boxed in whatever integer type WMI returned, so Convert.ToInt32
				// is used instead of a cast; a value outside the int range throws
				// OverflowException.
				iValues[i]=Convert.ToInt32(oCurrent);
			}
			return iValues;
		}
	}
}

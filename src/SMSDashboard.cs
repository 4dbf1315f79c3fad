/*
 * Wraps one SMS_ReportDashboard instance reached through the provider connection. Both
 * constructors end in Load, which copies the server's properties into public fields. Callers edit
 * those fields and call Save, which fetches the instance again by its DashboardID key and writes
 * the fields back. Delete uses the same key path. DashboardID is set only by Load, so it always
 * holds the value the server assigned.
 */
using System;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation {
	public class SMSDashboard {
		private SMSProvider m_oProvider = null;

		public SMSProvider	Provider { get { return m_oProvider; } }
		public int			DashboardID { get { return m_iDashboardID; } }
		public string		Name;
		public string		Comment;
		public bool			LimitCellHeight;
		public int			CellHeight;
		public int			DashboardColumns;
		public int[]		ReportIDs;

		private int			m_iDashboardID;

		internal SMSDashboard(SMSProvider oProvider, string sName) {
			m_oProvider = oProvider;
			
			// Creates the instance with one column, a row limit of 250 and a single zero report
			// ID, then writes it before any caller edits.
			ManagementObject oDashboard = m_oProvider.Connection.CreateInstance("SMS_ReportDashboard");
			oDashboard.SetPropertyValue("Name", sName);
			oDashboard.SetPropertyValue("Comment", "");
			oDashboard.SetPropertyValue("ColumnCount", 1);
			oDashboard.SetPropertyValue("RowVerticalLimit", 250);
			oDashboard.SetPropertyValue("ReportIDs", new int[1]);

			string sWMIPath = oDashboard.Put(new PutOptions(m_oProvider.Context)).RelativePath;
			// Re-reads the written object by the relative path Put returns, so Load sees the
			// DashboardID the server assigned rather than the unsaved copy.
			oDashboard = m_oProvider.Connection.GetObject(sWMIPath, m_oProvider.Context);
			Load(oDashboard);
		}
		internal SMSDashboard(SMSProvider oProvider, ManagementObject oDashboard) {
			m_oProvider = oProvider;
			Load(oDashboard);
		}
		private void Load(ManagementObject oDashboard) {
			m_iDashboardID = Convert.ToInt32(oDashboard.GetPropertyValue("DashboardID")); 
			Name = (string)oDashboard.GetPropertyValue("Name");
			DashboardColumns = Convert.ToInt32(oDashboard.GetPropertyValue("ColumnCount")); 
			Comment = (string)oDashboard.GetPropertyValue("Comment");
			CellHeight = Convert.ToInt32(oDashboard.GetPropertyValue("RowVerticalLimit"));
			// A stored row limit of 0 means no limit. Save keeps this rule by writing 0 whenever
			// LimitCellHeight is false, while CellHeight keeps its value in memory.
			LimitCellHeight = CellHeight != 0;
			Array oReportIDs = (System.Array)oDashboard.GetPropertyValue("ReportIDs");
			ReportIDs = ArrayToIntArray(oReportIDs);
		}
		public void Save() {
			string sPath = "SMS_ReportDashboard.DashboardID=" + m_iDashboardID;
			ManagementObject oDashboard = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);

			oDashboard.SetPropertyValue("Name", Name);
			oDashboard.SetPropertyValue("ColumnCount", DashboardColumns);
			oDashboard.SetPropertyValue("Comment", Comment);
			if (!LimitCellHeight)
				oDashboard.SetPropertyValue("RowVerticalLimit", 0);
			else
				oDashboard.SetPropertyValue("RowVerticalLimit", CellHeight);
			oDashboard.SetPropertyValue("ReportIDs", ReportIDs);
			oDashboard.Put(new PutOptions(m_oProvider.Context));
		}
		public void Delete() {
			string sPath = "SMS_ReportDashboard.DashboardID=" + m_iDashboardID;
			m_oProvider.Connection.DeleteObject(sPath, m_oProvider.Context);
		}

		/// <summary>
		/// Converts a property array of any element type to int. A null property becomes an empty
		/// array, not null, so ReportIDs is never null after Load.
		/// </summary>
		private int[] ArrayToIntArray(Array aValues) {
			if (aValues == null)
				return new int[0];
			else {
				int[] aRetVals = new int[aValues.GetUpperBound(0)+1];
				for (int i=0; i<=aValues.GetUpperBound(0); i++) {
					object oVal = aValues.GetValue(i);
					aRetVals[i] = Convert.ToInt32(oVal);
				}
				return aRetVals;
			}
		}
	}
}

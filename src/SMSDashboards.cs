/*
 * Lists, fetches and deletes report dashboards through the owning SMSProvider's connection, in the
 * same way as the report and query collections. Get builds an SMS_ReportDashboard path keyed by
 * the integer DashboardID, enumeration runs a WQL query and wraps each result in an SMSDashboard,
 * and Create and Delete pass the work to SMSDashboard.
 */
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation {
	/// <summary>
	/// This API is not currently available for public consumption.
	/// </summary>
	public class SMSDashboards :IEnumerable
	{
		private SMSProvider m_oProvider=null;

		internal SMSDashboards(SMSProvider oProvider)
		{
			m_oProvider=oProvider;
		}
		/// <summary>
		/// This value is undocumented and may be changed or removed in a future version.
		/// </summary>
		public SMSDashboard Create(string sName)
		{
			return new SMSDashboard(m_oProvider, sName);
		}
		/// <summary>
		/// This value is undocumented and may be changed or removed in a future version.
		/// </summary>
		public SMSDashboard Get(int iDashboardID)
		{
			string sInstancePath;
			ManagementObject oDashboard;
			// For DashboardID 7 the path is SMS_ReportDashboard.DashboardID=7, with no quotes
			// because the key is numeric.
			sInstancePath="SMS_ReportDashboard.DashboardID=" + iDashboardID;
			oDashboard=m_oProvider.Connection.GetObject(sInstancePath, m_oProvider.Context);
			return new SMSDashboard(m_oProvider, oDashboard);
		}
		/// <summary>
		/// This value is undocumented and may be changed or removed in a future version.
		/// </summary>
		public void Delete(SMSDashboard oDashboard)
		{
			oDashboard.Delete();
		}
		/// <summary>
		/// Returns IEnumerator
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// Builds a fresh snapshot list on every enumeration, so each foreach costs one server
			// query and does not see dashboards changed during the loop.
			ArrayList alDashboards=new ArrayList(); 
			ManagementObjectCollection oMOs=m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_ReportDashboard");
			foreach (ManagementObject oMO in oMOs)
			{
				alDashboards.Add(new SMSDashboard(m_oProvider, oMO));
			}
			return alDashboards.GetEnumerator();
		}
	}
}

/*
 * Server locator points are found by querying role records for the owning site, and each create or
 * delete through that site's connection is followed by the site's AutoCommit.
 */
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation {
	#region "Site System Roles"

	/// <summary>
	/// The SMSServerLocatorPoints collection provides access to the server locator points for a site.
	/// </summary>
	public class SMSServerLocatorPoints : IEnumerable
	{
		/// <summary>
		/// The owning site supplies the connection, site code and context used for every query and
		/// write.
		/// </summary>
		private SMSSiteSettings m_oSiteSettings = null;

		internal SMSServerLocatorPoints(SMSSiteSettings oSiteSettings) { m_oSiteSettings = oSiteSettings; }

		/// <summary>
		/// Creates a new server locator point.
		/// </summary>
		/// <param name="sName">The name of the new server to be marked as a server locator point.</param>
		/// <returns>The newly created SMSServerLocatorPoint object.</returns>
		public SMSServerLocatorPoint Create(string sName)
		{
			// Creating the object is the write: the constructor taking a name calls
			// SiteSystems.Create and CreateSysResUse, Puts the role object and calls AutoCommit,
			// so no separate save step follows.
			return new SMSServerLocatorPoint(m_oSiteSettings, sName);
		}

		/// <summary>
		/// Deletes a given server locator point.
		/// </summary>
		/// <param name="oServerLocatorPoint">The server locator point within the collection to delete.</param>
		public void Delete(SMSServerLocatorPoint oServerLocatorPoint)
		{
			// Delegates to the point itself; this collection caches no list, so nothing here needs
			// updating.
			oServerLocatorPoint.Delete();
		}

		/// <summary>
		/// Runs a fresh WMI query on every enumeration and fills an ArrayList before returning, so
		/// each foreach sees the server state at that moment and the enumerator does not hold the
		/// query result open.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// Load the collection of server locator points...
			ArrayList alResult = new ArrayList();
			// The site code goes through SDKHelper.EscapeWMIString before being placed in the
			// double-quoted WQL literal; the role name is a fixed literal.
			ManagementObjectCollection moSLPs = m_oSiteSettings.Connection.ExecuteQuery("SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SDKHelper.EscapeWMIString(m_oSiteSettings.SiteCode) + "\" AND RoleName=\"SMS Server Locator Point\"", m_oSiteSettings.Context);
			// Uses the constructor that only reads properties, so enumerating never writes or
			// commits.
			foreach (ManagementObject oSLP in moSLPs) alResult.Add(new SMSServerLocatorPoint(m_oSiteSettings, oSLP));
			return alResult.GetEnumerator();
		}
	}

	/// <summary>
	/// The SMSServerLocatorPoint class represents a server locator point for a site.
	/// </summary>
	public class SMSServerLocatorPoint
	{
		private SMSSiteSettings m_oSiteSettings = null;
		/// <summary>
		/// These three paths are captured once at construction and never refreshed; after Delete
		/// they still describe the removed record.
		/// </summary>
		private string m_sNetworkOSPath;
		private string m_sWMIRelPath;
		private string m_sNALPath;

		/// <summary>
		/// This is the site that the Site Systems are within.
		/// </summary>
		public SMSSiteSettings OwnerSite { get { return m_oSiteSettings; } }
		/// <summary>
		/// The SiteCode for this object.
		/// </summary>
		public string SiteCode { get { return m_oSiteSettings.SiteCode; } }
		/// <summary>
		/// The WMI relative Path for this object.
		/// </summary>
		public string WMIRelPath { get { return m_sWMIRelPath; } }
		/// <summary>
		/// The SMS NAL Path for this object.
		/// </summary>
		public string NALPath { get { return m_sNALPath; } }
		/// <summary>
		/// The DisplayName is the user-friendly name of this object, such as used in the Configuration Manager Console.
		/// </summary>
		public string DisplayName { get { return this.MachineName; } }
		/// <summary>
		/// The server &quot;Machine&quot; Name.
		/// </summary>
		public string MachineName { get { return m_sNetworkOSPath.Substring(2); } }

		/// <summary>
		/// This returns the business tier server object that this server locator point is within.
		/// </summary>
		public SMSSiteSystem SiteSystem
		{
			// Finds the site system record that shares this point's site code and NAL path; the
			// query runs on every read.
			get
			{
				// Both values go through SDKHelper.EscapeWMIString for the quoted WQL literals.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SDKHelper.EscapeWMIString(this.SiteCode) + "\" AND NALPath=\"" + SDKHelper.EscapeWMIString(m_sNALPath) + "\" AND RoleName=\"SMS Site System\"";
				ManagementObjectCollection moSiteSystems = m_oSiteSettings.Connection.ExecuteQuery(sQuery, m_oSiteSettings.Context);
				// Returns from inside the loop, so only the first match is wrapped and null comes
				// back when there is none.
				foreach (ManagementObject oSiteSystem in moSiteSystems) return new SMSSiteSystem(m_oSiteSettings, oSiteSystem);
				return null;
			}
		}

		/// <summary>
		/// Builds a new role on the server, unlike the other constructor, which only wraps an
		/// existing record.
		/// </summary>
		internal SMSServerLocatorPoint(SMSSiteSettings oSiteSettings, string sName)
		{
			m_oSiteSettings = oSiteSettings;
			// Create the server first, then connect the system resource use object...
			SMSSiteSystem oSiteSystem = m_oSiteSettings.SiteSystems.Create(SiteSystemTypes.WindowsNTServer, sName);

			// Create the system resource use object...
			ManagementObject oSLP = SDKHelper.CreateSysResUse(oSiteSettings, SiteSystemTypes.WindowsNTServer, sName, "SMS Server Locator Point");
			// Paths are read before Put, so they come from what CreateSysResUse filled in.
			m_sNetworkOSPath = (string) oSLP.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string) oSLP.GetPropertyValue("NALPath");
			// Put writes the object and returns its path; the relative path is only known after
			// this, and Delete later relies on it.
			m_sWMIRelPath = oSLP.Put(new PutOptions(m_oSiteSettings.Context)).RelativePath;

			// Called after both writes, so the site's commit step follows the site system creation
			// and the role Put.
			m_oSiteSettings.AutoCommit();
		}

		/// <summary>
		/// Wraps a record returned by a query without writing anything; the relative path comes
		/// from the record's own path.
		/// </summary>
		internal SMSServerLocatorPoint(SMSSiteSettings oSiteSettings, ManagementObject oSLP)
		{
			m_oSiteSettings = oSiteSettings;
			m_sNetworkOSPath = (string) oSLP.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string) oSLP.GetPropertyValue("NALPath");
			m_sWMIRelPath = oSLP.Path.RelativePath;
		}

		/// <summary>
		/// Removes the record by its stored relative path and then calls AutoCommit; fields are not
		/// cleared, so reading them afterwards returns the old values.
		/// </summary>
		public void Delete()
		{
			m_oSiteSettings.Connection.DeleteObject(m_sWMIRelPath, m_oSiteSettings.Context);
			m_oSiteSettings.AutoCommit();
		}
	}
	#endregion
}

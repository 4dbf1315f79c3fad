/*
 * Manages the reporting point roles of one site through its SMSSiteSettings. The creating
 * constructor adds a site system for the server, builds the role object, sets folder, protocol and
 * port, writes it and calls AutoCommit. The loading constructor only copies paths from an existing
 * object. Only the network path, NAL path and relative WMI path are cached, so ReportFolder, Port
 * and Protocol fetch the object again on every read. SMSReportingPoints is the site's collection:
 * Create forwards to the constructors, and enumeration queries every reporting point role with the
 * site code.
 */
using System;
using System.Management;
using System.Collections;

namespace Microsoft.SystemsManagementServer.Automation {
	public class SMSReportingPoint {
		private SMSSiteSettings m_oSiteSettings = null;
		private string			m_sNetworkOSPath;
		private string			m_sWMIRelPath;
		private string			m_sNALPath;

		public SMSSiteSettings	OwnerSite	{ get { return m_oSiteSettings; } }
		public string			SiteCode	{ get { return m_oSiteSettings.SiteCode; } }
		public string			WMIRelPath	{ get { return m_sWMIRelPath; } }
		public string			NALPath		{ get { return m_sNALPath; } }
		public string			DisplayName	{ get { return MachineName; } }
		/// <summary>
		/// Drops the first two characters of NetworkOSPath. A path shorter than two characters
		/// makes Substring throw.
		/// </summary>
		public string			MachineName	{ get { return m_sNetworkOSPath.Substring(2); } }

		internal SMSReportingPoint(SMSSiteSettings oSiteSettings, string sName, string sReportFolder, TransferProtocols eProtocol, int iPort) {
			m_oSiteSettings = oSiteSettings;

			SMSSiteSystem oSiteSystem = m_oSiteSettings.SiteSystems.Create(SiteSystemTypes.WindowsNTServer, sName);
			ManagementObject oRP = SDKHelper.CreateSysResUse(oSiteSettings, SiteSystemTypes.WindowsNTServer, sName, "SMS Reporting Point");
			m_sNetworkOSPath = (string)oRP.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string)oRP.GetPropertyValue("NALPath");
			// HTTP is stored as 0 and every other protocol as 1. Protocol maps 0 back to HTTP and
			// any non-zero value to HTTPS.
			int iProtocol = (eProtocol == TransferProtocols.HTTP ? 0 : 1);
			// The folder goes in the last string argument, which ReportFolder reads back from
			// Value2. The protocol and port are read back from Value.
			m_oSiteSettings.SetEmbeddedProperty(oRP, "ReportingPointFolder", 0, "", sReportFolder);
			m_oSiteSettings.SetEmbeddedProperty(oRP, "Protocol", iProtocol, "", "");
			m_oSiteSettings.SetEmbeddedProperty(oRP, "PortNumber", iPort, "", "");

			// The relative path returned by Put becomes the key used by Delete, SiteSystem and the
			// property getters.
			m_sWMIRelPath = oRP.Put(new PutOptions(m_oSiteSettings.Context)).RelativePath;
			m_oSiteSettings.AutoCommit();
		}
		internal SMSReportingPoint(SMSSiteSettings oSiteSettings, string sName, string sReportFolder) : this(oSiteSettings, sName, sReportFolder, TransferProtocols.HTTP, 80) {
		}
		/// <summary>
		/// The default folder is SMSReporting_ followed by the site code, so site ABC gets
		/// SMSReporting_ABC, served over HTTP on port 80.
		/// </summary>
		internal SMSReportingPoint(SMSSiteSettings oSiteSettings, string sName) : this(oSiteSettings, sName, "SMSReporting_" + oSiteSettings.SiteCode, TransferProtocols.HTTP, 80) {
		}
		internal SMSReportingPoint(SMSSiteSettings oSiteSettings, ManagementObject oRP) {
			m_oSiteSettings = oSiteSettings;
			m_sNetworkOSPath = (string)oRP.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string)oRP.GetPropertyValue("NALPath");
			m_sWMIRelPath = oRP.Path.RelativePath;
		}
		public void Delete() {
			m_oSiteSettings.Connection.DeleteObject(m_sWMIRelPath, m_oSiteSettings.Context);
			m_oSiteSettings.AutoCommit();
		}
		public string ReportFolder {
			 get { 
				 ManagementObject oRP = m_oSiteSettings.Connection.GetObject(m_sWMIRelPath, m_oSiteSettings.Context);
				 ManagementBaseObject oFolderProp = m_oSiteSettings.GetEmbeddedProperty(oRP, "ReportingPointFolder");
				 // A missing embedded property yields an empty string rather than an error.
				 if (oFolderProp == null) 
					 return "";
				 else
					 return (string)oFolderProp.GetPropertyValue("Value2");
			 }
		}
		public int Port {
			get {
				ManagementObject oRP = m_oSiteSettings.Connection.GetObject(m_sWMIRelPath, m_oSiteSettings.Context);
				ManagementBaseObject oPortProp = m_oSiteSettings.GetEmbeddedProperty(oRP, "PortNumber");
				// A missing port property reads as 0.
				if (oPortProp == null) 
					return 0;
				else
					return Convert.ToInt32(oPortProp.GetPropertyValue("Value"));
			}
		}
		public TransferProtocols Protocol {
			get {
				ManagementObject oRP = m_oSiteSettings.Connection.GetObject(m_sWMIRelPath, m_oSiteSettings.Context);
				ManagementBaseObject oProtocolProp = m_oSiteSettings.GetEmbeddedProperty(oRP, "Protocol");
				// A missing Protocol property is treated as HTTP, the constructors' default.
				if (oProtocolProp == null) 
					return TransferProtocols.HTTP;
				else
					return ((uint)oProtocolProp.GetPropertyValue("Value") == 0 ? TransferProtocols.HTTP : TransferProtocols.HTTPS);
			}
		}

		public SMSSiteSystem SiteSystem { 
			get {
				// Finds the site system role with the same site code and NAL path. Both values are
				// escaped because they are placed inside quoted query literals.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\""
					+ SDKHelper.EscapeWMIString(SiteCode) + "\" AND NALPath=\""
					+ SDKHelper.EscapeWMIString(m_sNALPath)
					+ "\" AND RoleName=\"SMS Site System\"";
				ManagementObjectCollection oResults = m_oSiteSettings.Connection.ExecuteQuery(sQuery, m_oSiteSettings.Context);
				// Only the first match is returned. If no row matches, the result is null.
				foreach (ManagementObject oSiteSystem in oResults)
					return new SMSSiteSystem(m_oSiteSettings, oSiteSystem);
				return null;
			}
		}
	}
	public class SMSReportingPoints : IEnumerable {
		private SMSSiteSettings	m_oSiteSettings = null;

		internal SMSReportingPoints(SMSSiteSettings oSiteSettings) {
			m_oSiteSettings = oSiteSettings;
		}
		public SMSReportingPoint Create(string sName, string sReportFolder, TransferProtocols eProtocol, int iPort) {
			return new SMSReportingPoint(m_oSiteSettings, sName, sReportFolder, eProtocol, iPort);				
		}
		public SMSReportingPoint Create(string sName, string sReportFolder) {
			return new SMSReportingPoint(m_oSiteSettings, sName, sReportFolder);
		}
		public SMSReportingPoint Create(string sName) {
			return new SMSReportingPoint(m_oSiteSettings, sName);
		}
		public void Delete(SMSReportingPoint oReportingPoint) {
			oReportingPoint.Delete();
		}
		/// <summary>
		/// Runs the query once and builds a list snapshot, so points created or deleted afterwards
		/// are not seen by this enumerator.
		/// </summary>
		public IEnumerator GetEnumerator() {
			ArrayList oList = new ArrayList();
			string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SDKHelper.EscapeWMIString(m_oSiteSettings.SiteCode) + "\" AND RoleName=\"SMS Reporting Point\"";
			ManagementObjectCollection oResults = m_oSiteSettings.Connection.ExecuteQuery(sQuery, m_oSiteSettings.Context);
			foreach(ManagementObject oRP in oResults)
				oList.Add(new SMSReportingPoint(m_oSiteSettings, oRP));
			return oList.GetEnumerator();
		}
	}
}

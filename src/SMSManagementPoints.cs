/*
 * Lists, creates and deletes the management-point role records of the site held by a site-settings
 * object. The collection runs a WQL query for SMS_SCI_SysResUse rows with the site's code and the
 * role "SMS Management Point", wrapping each row in an SMSManagementPoint, while creation and
 * deletion are carried out by SMSManagementPoint itself. A management point is always placed on a
 * WindowsNTServer site system: the constructor creates that site system, then the role record,
 * writes it, keeps its relative path and calls AutoCommit. Later calls on the point use that path
 * or its NAL path against the same connection and context.
 */
using System.Management;
using System.Collections;

namespace Microsoft.SystemsManagementServer.Automation
{
	// Enumerator and factory for each SMSManagementPoint object.

	public class SMSManagementPoints : IEnumerable
	{
		private SMSSiteSettings m_oSiteSettings = null;

		// namespace scope of this class

		internal SMSManagementPoints(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings = oSiteSettings;
		}

		// public interface

		/// <summary>
		/// Creates a management point.  The first site settings object to create a management point for this site code
		/// will result in that site being an 'advanced' site.  An 'advanced' site cannot be changed back to a 
		/// 'basic' site.
		/// </summary>

		public SMSManagementPoint Create(string sName)
		{
			// Forwards to the constructor, so the site system and role record are written before
			// this returns.
			return new SMSManagementPoint(m_oSiteSettings, sName);
		}
		
		/// <summary>
		/// Deletes the specified managem*nt point object.
		/// </summary>
		
		public void Delete(SMSManagementPoint oManagementPoint)
		{
			// Only forwards to the point's own Delete.
			oManagementPoint.Delete();
		}
		
		/// <summary>
		/// Enumerates the management points of this site.
		/// </summary>

		public IEnumerator GetEnumerator()
		{
			// Results are copied into a list when enumeration starts, so later changes on the
			// server are not seen and a site with no points yields an empty enumerator.
			ArrayList arrManagementPoints = new ArrayList();
			
			string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + 
				m_oSiteSettings.SiteCode + "\" AND RoleName=\"SMS Management Point\"";

			ManagementObjectCollection coll = m_oSiteSettings.Connection.ExecuteQuery(sQuery, m_oSiteSettings.Context);

			foreach (ManagementObject smsRole in coll)
			{
				arrManagementPoints.Add(new SMSManagementPoint(m_oSiteSettings, smsRole));
			}

			return arrManagementPoints.GetEnumerator();
		}
	}

	// This class represents a SMS Management Point object.  You find the distribution points using the
	// SMSSiteSystems.ManagementPoints enumerator.

	public class SMSManagementPoint
	{
		private string m_sNetworkOSPath;
		private string m_sWMIRelPath;
		private string m_sNALPath;
		private SMSSiteSettings m_oSiteSettings = null;

		/// <summary>
		/// The settings object of the associated site.
		/// </summary>
		
		public SMSSiteSettings OwnerSite
		{
			get
			{
				return m_oSiteSettings;
			}
		}
		
		/// <summary>
		/// The site code of the associated site.
		/// </summary>

		public string SiteCode
		{
			get
			{
				return m_oSiteSettings.SiteCode;
			}
		}

		/// <summary>
		/// The WMI path for this object.
		/// </summary>

		public string WMIRelPath
		{
			get
			{
				return m_sWMIRelPath;
			}
		}

		/// <summary>
		/// The NAL path for this object.
		/// </summary>

		public string NALPath
		{
			get
			{
				return m_sNALPath;
			}
		}

		/// <summary>
		/// The name of this management point.
		/// </summary>
		
		public string DisplayName
		{
			get
			{
				// Unlike a distribution point, the name is the machine name for every point, with
				// no type check.
				return MachineName;
			}
		}

		/// <summary>
		/// The name of the server to which this site system points.
		/// </summary>

		public string MachineName
		{
			get
			{
				// Drops the first two characters and returns the rest whole, without cutting at a
				// further backslash, so "\\SERVER1" gives "SERVER1".
				return m_sNetworkOSPath.Substring(2);
			}
		}


		/// <summary>
		/// The SMSSiteSystem object associated with this mnagement point, if available.
		/// </summary>

		public SMSSiteSystem SiteSystem
		{
			get
			{
				// Finds the site-system record for the same server by NAL path; the path is
				// escaped because it sits inside a quoted WQL string.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + 
					SiteCode + "\" AND NALPath=\"" + 
					SDKHelper.EscapeWMIString(m_sNALPath) + 
					"\" AND RoleName=\"SMS Site System\"";

				ManagementObjectCollection coll = m_oSiteSettings.Connection.ExecuteQuery(sQuery, m_oSiteSettings.Context);

				// one or none
				foreach (ManagementObject smsRole in coll)
				{
					return new SMSSiteSystem(m_oSiteSettings, smsRole);
				}

				return null;
			}
		}

		// namespace scope of this class

		internal SMSManagementPoint(SMSSiteSettings oSiteSettings, string sName)
		{
			m_oSiteSettings = oSiteSettings;

			// create a WindowsNTServer site system first
			SMSSiteSystem oSiteSystem = m_oSiteSettings.SiteSystems.Create(SiteSystemTypes.WindowsNTServer, sName);

			// now create a management point
			ManagementObject oSysResUse = SDKHelper.CreateSysResUse(
				oSiteSettings,
				SiteSystemTypes.WindowsNTServer,
				sName,
				"SMS Management Point");
			
			// The paths are read from the new record before the Put below writes it.
			m_sNetworkOSPath = (string) oSysResUse.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string) oSysResUse.GetPropertyValue("NALPath");

			// The relative path returned by Put becomes this object's identity for Delete, and
			// AutoCommit follows the write.
			m_sWMIRelPath = oSysResUse.Put(new PutOptions(m_oSiteSettings.Context)).RelativePath;
			m_oSiteSettings.AutoCommit();
		}

		internal SMSManagementPoint(SMSSiteSettings oSiteSettings, ManagementObject oMP)
		{
			m_oSiteSettings = oSiteSettings;
			// Built from a query row, so no site-system type is kept for a point found this way.
			m_sNetworkOSPath = (string) oMP.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string) oMP.GetPropertyValue("NALPath");
			m_sWMIRelPath = oMP.Path.RelativePath;
		}

		// public interface

		/// <summary>
		/// Deletes this SMS Management Point and SMS Site System.
		/// </summary>

		public void Delete()
		{
			// Removes the object at the stored relative path, then commits through the site
			// settings.
			m_oSiteSettings.Connection.DeleteObject(m_sWMIRelPath, m_oSiteSettings.Context);
			m_oSiteSettings.AutoCommit();
		}
	}
}

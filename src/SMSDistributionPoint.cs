/*
 * Wraps one distribution-point role record (an SMS_SCI_SysResUse object) on a site, either by
 * creating a new one or by wrapping one that was already read. Creation first makes a site system
 * for the server, then builds the role record through SDKHelper, writes it and keeps the relative
 * path the write returns. Deleting, reading or writing the BITS setting and finding the matching
 * site system all start again from that stored path or the NAL path, using the owning site
 * settings' connection and context. Every write is followed by AutoCommit on the same site
 * settings object.
 */
using System;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation
{
	// This class represents a SMS Distribution Point object.  You find the distribution points using the
	// SMSSiteSystems.DistributionPoints enumerator.

	public class SMSDistributionPoint
	{
		/// <summary>
		/// Either passed to the creating constructor or parsed from the record's NALType string.
		/// </summary>
		private SiteSystemTypes m_eType;
		/// <summary>
		/// The server path read from the role record; DisplayName and MachineName are both derived
		/// from it.
		/// </summary>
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
		/// The type of site system for this distribution point.
		/// </summary>

		public SiteSystemTypes SiteSystemType
		{
			get
			{
				return m_eType;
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
		/// The name of this distribution point.
		/// </summary>
		
		public string DisplayName
		{
			get
			{
				// For NetWare servers the first two characters are dropped; every other type shows
				// the path unchanged.
				if (m_eType == SiteSystemTypes.NetWareServer)
					return m_sNetworkOSPath.Substring(2);
				else
					return m_sNetworkOSPath;
			}
		}

		/// <summary>
		/// The name of the server to which this site system points.
		/// </summary>

		public string MachineName
		{
			get
			{
				// Drops the first two characters, then cuts at the next backslash, so
				// "\\SERVER1\SHARE" gives "SERVER1"; with no further backslash the rest is
				// returned whole.
				string sTemp = m_sNetworkOSPath.Substring(2);
				if (sTemp.IndexOf("\\") >= 0)
					sTemp = sTemp.Substring(0, sTemp.IndexOf("\\"));

				return sTemp;
			}
		}

		/// <summary>
		/// The SMSSiteSystem object associated with this distribution point, if available.
		/// </summary>

		public SMSSiteSystem SiteSystem
		{
			get
			{
				// Finds the site-system record for the same server by matching the NAL path; the
				// path is escaped because it sits inside a quoted WQL string.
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
		
		internal SMSDistributionPoint(SMSSiteSettings oSiteSettings, SiteSystemTypes eSiteSystemType, string sName)
		{
			m_oSiteSettings = oSiteSettings;
			m_eType = eSiteSystemType;

			// create a site system first
			SMSSiteSystem oSiteSystem = m_oSiteSettings.SiteSystems.Create(eSiteSystemType, sName);

			// The role record is built only after the site system exists, and its paths are read
			// from the new object before it is written.
			ManagementObject oSysResUse = SDKHelper.CreateSysResUse(
				oSiteSettings,
				eSiteSystemType,
				sName,
				"SMS Distribution Point");

			m_sNetworkOSPath = (string) oSysResUse.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string) oSysResUse.GetPropertyValue("NALPath");

			// Put writes the record and returns its path; that relative path is the identity later
			// used by Delete and BITSEnabled, and AutoCommit follows so the change reaches the
			// site.
			m_sWMIRelPath = oSysResUse.Put(new PutOptions(m_oSiteSettings.Context)).RelativePath;
			m_oSiteSettings.AutoCommit();
		}

		internal SMSDistributionPoint(SMSSiteSettings oSiteSettings, ManagementObject oDistributionPoint)
		{
			m_oSiteSettings = oSiteSettings;
			// The type comes from the record itself rather than from a caller, as this object was
			// found by a query.
			m_eType = SDKHelper.GetSiteSystemTypeFromString((string) oDistributionPoint.GetPropertyValue("NALType"));
			m_sNetworkOSPath = (string) oDistributionPoint.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string) oDistributionPoint.GetPropertyValue("NALPath");
			m_sWMIRelPath = oDistributionPoint.Path.RelativePath;

		}

		// public interface

		/// <summary>
		/// Deletes this SMS Distribution Point edn SMS Site System.
		/// </summary>

		public void Delete()
		{
			// Removes the object at the stored relative path, then commits through the site
			// settings.
			m_oSiteSettings.Connection.DeleteObject(m_sWMIRelPath, m_oSiteSettings.Context);
			m_oSiteSettings.AutoCommit();
		}

		/// <summary>
		/// Determines whether or not this distribution point can use BITS to download clients.
		/// </summary>

		public bool BITSEnabled
		{
			get
			{
				// Each read fetches the record again, so the value is never cached.
				ManagementObject oSite = m_oSiteSettings.Connection.GetObject(m_sWMIRelPath, m_oSiteSettings.Context);

				ManagementBaseObject oProp = m_oSiteSettings.GetEmbeddedProperty(oSite, "BITS download");
				
				// A missing embedded property reads as false, and only a stored value of 1 counts
				// as true.
				if (oProp == null)
					return false;

				uint n = (uint) oProp.GetPropertyValue("Value");
				return (n == 1);
			}
			set
			{
				ManagementObject oSite = m_oSiteSettings.Connection.GetObject(m_sWMIRelPath, m_oSiteSettings.Context);
				// Writes 1 or 0 with empty extra values; without the Put and AutoCommit that
				// follow, the change would stay on the local copy only.
				m_oSiteSettings.SetEmbeddedProperty(oSite, "BITS download", (value) ? 1 : 0, "", "");
				oSite.Put(new PutOptions(m_oSiteSettings.Context));
				m_oSiteSettings.AutoCommit();
			}
		}
	}
}

/*
 * Keeps track of which distribution points hold a package, through SMS_DistributionPoint instances
 * keyed by PackageID, ServerNALPath and SiteCode. SMSPackageDistributionPoints adds an instance
 * built from a site's distribution point object. It deletes one by building its key path, and on
 * each enumeration it queries the provider again and wraps every row in an
 * SMSPackageDistributionPoint. That wrapper copies the row's values once. Its DistributionPoint
 * property goes back through the owning site's settings to find the matching site system.
 */
using System;
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation
{
	/// <summary>
	/// Summary description for SMSPackageDistributionPoints.
	/// </summary>
	public class SMSPackageDistributionPoints : IEnumerable
	{
		SMSProvider m_oProvider = null;
		SMSPackage	m_oPackage = null;

		internal SMSPackageDistributionPoints(SMSProvider oProvider, SMSPackage oPackage)
		{
			m_oProvider = oProvider;
			m_oPackage = oPackage;
		}

		/// <summary>
		/// Creates a new SMS_DistributionPoint that links this package to the given server and
		/// writes it with the provider context; the returned relative path is not kept.
		/// </summary>
		public void Add(SMSDistributionPoint oDistributionPoint)
		{
			ManagementObject obj = m_oProvider.Connection.CreateInstance("SMS_DistributionPoint");
			obj.SetPropertyValue("PackageID",m_oPackage.PackageID);
			obj.SetPropertyValue("ServerNALPath",oDistributionPoint.NALPath);
			obj.SetPropertyValue("SiteCode",oDistributionPoint.SiteCode);
			obj.SetPropertyValue("SiteName",oDistributionPoint.OwnerSite.SiteName);
			string sPath = obj.Put(new PutOptions(m_oProvider.Context)).RelativePath;
			// this may be useful to whomever is using us
		}

		public void Remove(SMSDistributionPoint oDistributionPoint)
		{
			string sPath;
			// The key path uses the same three keys that Add sets; only the NAL path goes through
			// EscapeWMIString before it is placed inside its quoted key value.
			sPath = "SMS_DistributionPoint.PackageID=\"" + m_oPackage.PackageID + "\",ServerNALPath=\"" + SDKHelper.EscapeWMIString(oDistributionPoint.NALPath) + "\",SiteCode=\"" + oDistributionPoint.SiteCode + "\"";
			m_oProvider.Connection.DeleteObject(sPath,m_oProvider.Context);
		}

		public void Remove(SMSPackageDistributionPoint oDistributionPoint)
		{
			string sPath;
			// Builds the same key as the other overload, but from a listed row instead of a site
			// distribution point, so either kind of object removes the same instance.
			sPath = "SMS_DistributionPoint.PackageID=\"" + m_oPackage.PackageID + "\",ServerNALPath=\"" + SDKHelper.EscapeWMIString(oDistributionPoint.ServerNalPath) + "\",SiteCode=\"" + oDistributionPoint.SiteCode + "\"";
			m_oProvider.Connection.DeleteObject(sPath,m_oProvider.Context);
		}

		#region IEnumerable Members

		/// <summary>
		/// Runs a new query on every enumeration, so the result is a snapshot taken at that moment;
		/// a package with no distribution points yields an empty enumerator.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			ArrayList oDistributionPoints = new ArrayList();
			ManagementObjectCollection oDPs = m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_DistributionPoint WHERE PackageID=\"" + m_oPackage.PackageID + "\"");
			foreach (ManagementObject o in oDPs)
				oDistributionPoints.Add(new SMSPackageDistributionPoint(m_oProvider,m_oPackage,o));
			return oDistributionPoints.GetEnumerator();
		}

		#endregion
	}

	// note that we have to keep this piric as rudimentary as possible since 
	// the package really just uses a string value
	public class SMSPackageDistributionPoint
	{
		SMSProvider m_oProvider = null;
		SMSPackage	m_oPackage = null;
		DateTime m_dLastRefreshTime;
		string m_sServerNalPath;
		string m_sSiteCode;
		string m_sSiteName;
		string m_sSourceSite;


		#region Public Properties

		public SMSProvider Provider
		{
			get{return m_oProvider;}
		}

		public SMSPackage Package
		{
			get{return m_oPackage;}
		}

		public DateTime LastRefreshTime
		{
			get{return m_dLastRefreshTime;}
		}

		public string ServerNalPath
		{
			get{return m_sServerNalPath;}
		}

		public string SiteCode
		{
			get{return m_sSiteCode;}
		}

		public string SiteName
		{
			get{return m_sSiteName;}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Values are read once here, with LastRefreshTime converted from the provider's string
		/// time; later changes on the server are not seen by this object.
		/// </summary>
		internal SMSPackageDistributionPoint(SMSProvider oProvider, SMSPackage oPackage, ManagementObject oDP)
		{
			m_oProvider = oProvider;
			m_oPackage = oPackage;
			m_dLastRefreshTime = SDKHelper.ConvertSMSTimeToDateTime((string)oDP.GetPropertyValue("LastRefreshTime"));
			m_sServerNalPath = (string)oDP.GetPropertyValue("ServerNalPath");
			m_sSiteCode = (string)oDP.GetPropertyValue("SiteCode");
			m_sSiteName = (string)oDP.GetPropertyValue("SiteName");
			m_sSourceSite = (string)oDP.GetPropertyValue("SourceSite");
		}

		#endregion

		#region Public Methods and Properties

		// this is a functional requirement added during the extended check for client connectivity
		// and distribution point health; you can use it to map back to the NALPath and get
		// the physical DP object
		public SMSDistributionPoint DistributionPoint
		{
			get
			{
				SMSSiteSettings oSiteSettings = m_oProvider.GetSiteSettings(m_sSiteCode);
				// Looks up the site control entry whose role is distribution point and whose NAL
				// path equals this row's server path, within the site named by this row's site
				// code.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + m_sSiteCode + "\" AND RoleName=\"SMS Distribution Point\" AND NALPath=\"" + SDKHelper.EscapeWMIString(m_sServerNalPath) + "\"";
				ManagementObjectCollection oResUseCol = oSiteSettings.Connection.ExecuteQuery(sQuery, oSiteSettings.Context);
				// Returns the first match only; an empty result falls through to null.
				foreach (ManagementObject oResUse in oResUseCol)
				{
					return new SMSDistributionPoint(oSiteSettings,oResUse);
				}
				return null;
			}
		}
		
		#endregion
	}
}

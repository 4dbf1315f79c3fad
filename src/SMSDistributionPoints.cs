/*
 * Lists the site's distribution points through a new WMI query on each call to GetEnumerator, and
 * creates or deletes them through SMSDistributionPoint.
 */
using System;
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation
{
  ///<summary>Represents the collection of all distribution points in the site</summary>
  public class SMSDistributionPoints:System.Collections.IEnumerable
  {
    internal SMSDistributionPoints(SMSSiteSettings oSiteSettings)
    {
      m_oSiteSettings = oSiteSettings;
    }

    ///<summary>Creates a new distribution point that is commited to the site</summary> 
    public SMSDistributionPoint Create(SiteSystemTypes eSiteSystemType, string sName)
    {
      return new SMSDistributionPoint(m_oSiteSettings, eSiteSystemType, sName);
    }

    ///<summary>Deletes a distribution point from the site</summary>///<remarks>
    ///The SMSDistributionPoint is not automatically deleted when setting the reference to null
    ///</remarks>
	  public void Delete(SMSDistributionPoint oDistributionPoint)
	  {
      // Hands the work to the point's own Delete; a null argument throws NullReferenceException.
      oDistributionPoint.Delete();
    }

    ///<summary>Enumerate the collection of SMSDistributionPoints</summary>
    public System.Collections.IEnumerator GetEnumerator()
    {
      // Force query results - to allow non-forward only enumeration.
      ArrayList oDistributionPoints = new ArrayList();

      // Backslashes and double quotes are escaped so the site code stays inside the double-quoted
      // WQL string, and a null code queries for an empty one.
      string sSiteCode = (m_oSiteSettings.SiteCode ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
      ManagementObjectCollection rResults = m_oSiteSettings.Connection.ExecuteQuery("SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + sSiteCode + "\" AND RoleName=\"" + "SMS Distribution Point" + "\"", m_oSiteSettings.Context);
      foreach (ManagementObject obj in rResults)
        oDistributionPoints.Add(new SMSDistributionPoint(m_oSiteSettings, obj));

      // Each enumeration runs a new query, so the list reflects the repository at that moment.
      return oDistributionPoints.GetEnumerator();
    }

    private SMSSiteSettings m_oSiteSettings = null;
  }
}

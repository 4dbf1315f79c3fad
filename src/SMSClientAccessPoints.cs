/*
 * Manages the site's client access points, which are SMS_SCI_SysResUse records whose RoleName is
 * "SMS Client Access Point", through the connection and context of one shared SMSSiteSettings.
 * Creating a point first ensures its site system exists, then writes the role record, and deletion
 * removes that record by the relative path kept from creation or loading. Both creation and
 * deletion end by calling AutoCommit on the shared site settings. Enumeration queries the matching
 * records for the site code and wraps each one.
 */
namespace Microsoft.SystemsManagementServer.Automation
{
    using System;
    using System.Management;
    using System.Collections;

    public class SMSClientAccessPoints : System.Collections.IEnumerable
    {
        SMSSiteSettings m_oSiteSettings = null;

        internal SMSClientAccessPoints(SMSSiteSettings oSiteSettings)
        {
            m_oSiteSettings = oSiteSettings;
        }

        public SMSClientAccessPoint Create (SiteSystemTypes eSiteSystemType, string sName)
        {
            return new SMSClientAccessPoint(m_oSiteSettings, eSiteSystemType, sName);
        }

        public void Delete (SMSClientAccessPoint oClientAccessPoint)
        {
            oClientAccessPoint.Delete();
        }

        public IEnumerator GetEnumerator()
        {
            ArrayList alSystemResUses = new ArrayList();
            // Filters on both site code and role name, so other roles on the same servers are not
            // listed; the result is copied into a list before returning.
            ManagementObjectCollection oSysResUseQuery = m_oSiteSettings.Connection.ExecuteQuery("SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + m_oSiteSettings.SiteCode + "\" AND RoleName=\"SMS Client Access Point\"", m_oSiteSettings.Context);

            foreach (ManagementObject oCAP in oSysResUseQuery)
                alSystemResUses.Add(new SMSClientAccessPoint(m_oSiteSettings, oCAP));

            return alSystemResUses.GetEnumerator();
        }
    }

    /// <summary>
    /// Holds a snapshot of one access point's type, paths and WMI relative path; DisplayName,
    /// MachineName and SiteSystem are derived from these stored paths.
    /// </summary>
    public class SMSClientAccessPoint
    {
        SMSSiteSettings m_oSiteSettings = null;

        private SiteSystemTypes m_eType;
        private string m_sNetworkOSPath;
        private string m_sWMIRelPath;
        private string m_sNALPath;

        public SMSSiteSettings OwnerSite
        {
            get
            { return m_oSiteSettings; }
        }

        public SiteSystemTypes SiteSystemType
        {
            get { return m_eType; }
        }

        public string SiteCode
        {
            get { return m_oSiteSettings.SiteCode; }
        }

        public string WMIRelPath
        {
            get { return m_sWMIRelPath; }
        }

        public string NALPath
        {
            get { return m_sNALPath; }
        }

        public string DisplayName
        {
            get {
                // Only File points drop the first two characters, so \\SERVER\Share shows as
                // SERVER\Share.
                if (m_eType == SiteSystemTypes.File)
                    return m_sNetworkOSPath.Substring (2);
                else
                    return m_sNetworkOSPath;
            }
        }

        public string MachineName
        {
            get {
                // Drops the leading two characters, then keeps the text up to the next backslash,
                // so \\SERVER\Share gives SERVER; with no further backslash, the whole remainder
                // is returned.
                string sServer = m_sNetworkOSPath.Substring (2);
                    
                if (sServer.IndexOf("\\") >= 0)
                    sServer = sServer.Substring(0, sServer.IndexOf("\\"));
                return sServer;
            }
        }

        public SMSSiteSystem SiteSystem
        {
            get {
                // Pairs the access point with the Site System record on the same NAL path; the
                // path is escaped by SDKHelper before being placed in the WQL string, and the
                // getter returns the first match or null.
                string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SiteCode + "\" AND NALPath=\"" + SDKHelper.EscapeWMIString(m_sNALPath) + "\" AND RoleName=\"SMS Site System\"";
                ManagementObjectCollection oQuery = m_oSiteSettings.Connection.ExecuteQuery(sQuery, m_oSiteSettings.Context);

                foreach (ManagementObject oSiteSystem in oQuery)
                    return new SMSSiteSystem(m_oSiteSettings, oSiteSystem);
                return null;
            }
        }

        // Creating a client access point
        internal SMSClientAccessPoint(SMSSiteSettings oSiteSettings, SiteSystemTypes eSiteSystemType, string sName)
        {
            m_oSiteSettings = oSiteSettings;
            m_eType = eSiteSystemType;

            // Make sure site system exists
            SMSSiteSystem oSiteSystem = m_oSiteSettings.SiteSystems.Create (eSiteSystemType, sName);

            // Create client configured client access point
            ManagementObject oClientAccessPoint = SDKHelper.CreateSysResUse (oSiteSettings, eSiteSystemType, sName, "SMS Client Access Point");
            // The paths are read from the unsaved object, then Put stores it and returns the
            // relative path that Delete uses later.
            m_sNetworkOSPath = (string) oClientAccessPoint.GetPropertyValue ("NetworkOSPath");
            m_sNALPath = (string) oClientAccessPoint.GetPropertyValue ("NALPath");
            m_sWMIRelPath = oClientAccessPoint.Put (new PutOptions(m_oSiteSettings.Context)).RelativePath;
            
            // Autocommit if applicable
            m_oSiteSettings.AutoCommit();
        }

        // Loading existing client access point
        internal SMSClientAccessPoint (SMSSiteSettings oSiteSettings, ManagementObject oCAP)
        {
            m_oSiteSettings = oSiteSettings;
            // The type is parsed from the record's NALType string rather than passed in by the
            // caller.
            m_eType = SDKHelper.GetSiteSystemTypeFromString ((string) oCAP.GetPropertyValue ("NALType"));
            m_sNetworkOSPath = (string) oCAP.GetPropertyValue ("NetworkOSPath");
            m_sNALPath = (string) oCAP.GetPropertyValue ("NALPath");
            m_sWMIRelPath = oCAP.Path.RelativePath;
        }

        public void Delete()
        {
            // Uses the stored relative path, so it works the same for created and enumerated
            // points.
            m_oSiteSettings.Connection.DeleteObject(m_sWMIRelPath, m_oSiteSettings.Context);

            // Autocommit if applicable
            m_oSiteSettings.AutoCommit();
        }
    }   
}

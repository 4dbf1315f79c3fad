/*
 * Three classes load and save the directory discovery settings for users, systems and system
 * groups. Each works on one WMI component object fetched from the site settings by its own agent
 * name, and apart from that name their code is the same. Each constructor calls RefreshSettings,
 * which reads the enabled state, the container list and the polling schedule into fields. Callers
 * change those fields and call SaveSettings, which writes them back, puts the object and calls
 * AutoCommit; setting RunNow before saving raises the stored run count by one. Containers are held
 * in SMSActiveDirectoryContainerCollection and stored as a flat list of three strings per
 * container.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation
{
  ///<summary>Represents the AD User Discovery settings</summary>
  public class SMSActiveDirectoryUserDiscovery
  {
    /// <summary>
    /// Loads the current settings at once, so a new object matches the repository from the start.
    /// </summary>
    internal SMSActiveDirectoryUserDiscovery(SMSSiteSettings oSiteSettings)
    {
      m_oSiteSettings = oSiteSettings;
      RefreshSettings();

    }

    ///<summary>Refresh the SMSActiveDirectoryUserDiscovery settings with those from the WMI repository</summary>
    public void RefreshSettings()
    {
      // A new component object is fetched on every refresh. Enabled comes only from the "SETTINGS"
      // string, which must equal "ACTIVE" exactly, case included.
      ManagementObject oSCMAD = m_oSiteSettings.SMS_SCI_Component("SMS_AD_USER_DISCOVERY_AGENT");

      Enabled = ((string)m_oSiteSettings.GetEmbeddedProperty(oSCMAD, "SETTINGS").GetPropertyValue("Value1") == "ACTIVE");
      // Never run now when refreshing settings
      RunNow = false;

      // The container collection is cleared in place, so a reference taken from Containers stays
      // valid.
      m_cADContainers.Clear();
      string[] aADContainers = m_oSiteSettings.GetEmbeddedPropertyList(oSCMAD, "AD Containers");
      if (null!=aADContainers)
      {
        for (int i=0; i<=aADContainers.GetUpperBound(0); i+=3)
        {
          string sLDAPPath       = aADContainers[i];
          bool   bRecursive      = aADContainers[i+1].ToLower()=="0";
          bool   bIncludeGroups  = aADContainers[i+2].ToLower()=="0";
          m_cADContainers.Add(new SMSActiveDirectoryContainer(sLDAPPath, bRecursive, bIncludeGroups));
        }
      }

      // The schedule property must exist, because its value is read without a null check. An empty
      // token means no polling schedule and leaves PollingSchedule null.
      ManagementBaseObject oScheduleProperty = m_oSiteSettings.GetEmbeddedProperty(oSCMAD, "Startup Schedule");
      string sToken = (string)oScheduleProperty.GetPropertyValue("Value1");
      if (sToken == "")
        PollingSchedule = null;
      else
        PollingSchedule = SMSScheduleToken.ReadFromTokenString(sToken);
    }

    ///<summary>Save the SMSActiveDirectoryUserDiscovery settings into the WMI repository</summary>
    public void SaveSettings()
    {
      // Enabled is written twice: as Flag 6 or 2, and as the "SETTINGS" string that
      // RefreshSettings reads back.
      ManagementObject oSCMAD = m_oSiteSettings.SMS_SCI_Component("SMS_AD_USER_DISCOVERY_AGENT");

      oSCMAD.SetPropertyValue("Flag", (uint)(Enabled ? 6 : 2));  // reference SMS_ENUMERATOR_ACTIVITY from SMS2003SDK\SMSLibrary\ev.hpp
      m_oSiteSettings.SetEmbeddedProperty(oSCMAD, "SETTINGS", 0, Enabled == true ? "ACTIVE" : "INACTIVE", "");

      // Increment run count
      if (RunNow)
      {
         // Starts at 1 when no run count is stored yet. Otherwise the stored count, read from
         // "Value" rather than "Value1", goes up by one, so 4 becomes 5. The count is passed as
         // the numeric argument with empty strings for the others.
         int iRunCount = 1;
         ManagementBaseObject oRunCountProperty = m_oSiteSettings.GetEmbeddedProperty(oSCMAD,"Run Count");
         if (oRunCountProperty!=null)
         {
           iRunCount = System.Convert.ToInt32(oRunCountProperty.GetPropertyValue("Value"));
           iRunCount++; // add one to cause the agent to kick off
         }
         m_oSiteSettings.SetEmbeddedProperty(oSCMAD, "Run Count" ,iRunCount, "", "");
         // RunNow is cleared before Put, so it is false after this call even if the later write
         // throws.
         RunNow = false; //Reset 
      }
      
      // Save Containers
      StringCollection cContainers = new StringCollection();
      // Each container is written as three strings in the order the refresh loop reads them, with
      // true as "0" and false as "1".
      foreach (SMSActiveDirectoryContainer oContainer in m_cADContainers)
      {
        cContainers.Add(oContainer.LDAPPath);
        cContainers.Add(oContainer.Recursive  ? "0" : "1");
        cContainers.Add(oContainer.IncludeGroups ? "0" : "1");
      }
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMAD, "AD Containers", cContainers);

      // Save Schedule
      string sToken = "";
      // A null schedule is saved as an empty token, which RefreshSettings turns back into null.
      if (PollingSchedule!=null)
        sToken = PollingSchedule.GetTokenString();
      m_oSiteSettings.SetEmbeddedProperty(oSCMAD, "Startup Schedule", 0, sToken,"");
      
      // Write changes to the repository
      oSCMAD.Put(new PutOptions(m_oSiteSettings.Context));
      // AutoCommit is called only after Put has written the component object with the site
      // settings' context.
      m_oSiteSettings.AutoCommit();
    }

    ///<summary>Indicates weather the AD User Discovery Agent is enabled</summary>
    public bool Enabled;
 
    ///<summary>Collection of active directory user containers</summary>
    public SMSActiveDirectoryContainerCollection Containers
    { get { return m_cADContainers; } }
    
    ///<summary>Indicates weather the AD User Discovery Agent should run now</summary>
    public bool RunNow;

   ///<summary>Indicates User Discovery Agent polling schedule</summary>
    public SMSScheduleToken PollingSchedule;

    /// <summary>
    /// m_oSiteSettings supplies the WMI object and the context. The container collection is created
    /// once and only cleared and refilled after that.
    /// </summary>
    private SMSSiteSettings                      m_oSiteSettings = null;
    private SMSActiveDirectoryContainerCollection m_cADContainers = new SMSActiveDirectoryContainerCollection();
  }

  ///<summary>Represents the AD System Discovery settings</summary>
  public class SMSActiveDirectorySystemDiscovery
  {
    /// <summary>
    /// Loads at once, like the user discovery class.
    /// </summary>
    internal SMSActiveDirectorySystemDiscovery(SMSSiteSettings oSiteSettings)
    {
      m_oSiteSettings = oSiteSettings;
      RefreshSettings();
    }

    ///<summary>Refresh the SMSActiveDirectorySystemDiscovery settings with those from the WMI repository</summary>
    public void RefreshSettings()
    {
      // Same reading steps as the user class, applied to the system discovery agent's component
      // object.
      ManagementObject oSCMAD = m_oSiteSettings.SMS_SCI_Component("SMS_AD_SYSTEM_DISCOVERY_AGENT");

      Enabled = ((string)m_oSiteSettings.GetEmbeddedProperty(oSCMAD, "SETTINGS").GetPropertyValue("Value1") == "ACTIVE");
      // Never run now when refreshing settings
      RunNow = false;

      m_cADContainers.Clear();
      string[] aADContainers = m_oSiteSettings.GetEmbeddedPropertyList(oSCMAD, "AD Containers");
      if (null != aADContainers)
      {
        for (int i = 0; i <= aADContainers.GetUpperBound(0); i += 3)
        {
          string sLDAPPath = aADContainers[i];
          bool bRecursive = aADContainers[i + 1].ToLower() == "0";
          bool bIncludeGroups = aADContainers[i + 2].ToLower() == "0";
          m_cADContainers.Add(new SMSActiveDirectoryContainer(sLDAPPath, bRecursive, bIncludeGroups));
        }
      }

      // Needs the "Startup Schedule" property to exist, and an empty token leaves PollingSchedule
      // null.
      ManagementBaseObject oScheduleProperty = m_oSiteSettings.GetEmbeddedProperty(oSCMAD, "Startup Schedule");
      string sToken = (string)oScheduleProperty.GetPropertyValue("Value1");
      if (sToken == "")
        PollingSchedule = null;
      else
        PollingSchedule = SMSScheduleToken.ReadFromTokenString(sToken);
    }

    ///<summary>Save the SMSActiveDirectorySystemDiscovery settings into the WMI repository</summary>
    public void SaveSettings()
    {
      // Only this agent's component object is touched; the other two discovery classes save theirs
      // separately.
      ManagementObject oSCMAD = m_oSiteSettings.SMS_SCI_Component("SMS_AD_SYSTEM_DISCOVERY_AGENT");
      oSCMAD.SetPropertyValue("Flag", (uint)(Enabled ? 6 : 2));  // reference SMS_ENUMERATOR_ACTIVITY from SMS2003SDK\SMSLibrary\ev.hpp
      m_oSiteSettings.SetEmbeddedProperty(oSCMAD, "SETTINGS", 0, Enabled == true ? "ACTIVE" : "INACTIVE", "");

      // Increment run count
      if (RunNow)
      {
        // With no stored run count the value 1 is written; with one, the count is raised by one.
        int iRunCount = 1;
        ManagementBaseObject oRunCountProperty = m_oSiteSettings.GetEmbeddedProperty(oSCMAD, "Run Count");
        if (oRunCountProperty != null)
        {
          iRunCount = System.Convert.ToInt32(oRunCountProperty.GetPropertyValue("Value"));
          iRunCount++; // add one to cause the agent to kick off
        }
        m_oSiteSettings.SetEmbeddedProperty(oSCMAD, "Run Count", iRunCount, "", "");
        RunNow = false; //Reset
      }

      // Save Containers
      StringCollection cContainers = new StringCollection();
      // The encoding mirrors the refresh loop, so a refresh after a save returns the same
      // containers in the same order.
      foreach (SMSActiveDirectoryContainer oContainer in m_cADContainers)
      {
        cContainers.Add(oContainer.LDAPPath);
        cContainers.Add(oContainer.Recursive ? "0" : "1");
        cContainers.Add(oContainer.IncludeGroups ? "0" : "1");
      }
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMAD, "AD Containers", cContainers);

      // Save Schedule
      string sToken = "";
      if (PollingSchedule != null)
        sToken = PollingSchedule.GetTokenString();
      m_oSiteSettings.SetEmbeddedProperty(oSCMAD, "Startup Schedule", 0, sToken, "");

      // Write changes to the repository
      oSCMAD.Put(new PutOptions(m_oSiteSettings.Context));
      m_oSiteSettings.AutoCommit();
    }

    ///<summary>Indicates weather the AD System Discovery Agent is enabled</summary>
    public bool Enabled;
 
    ///<summary>Collection of active directory containers</summary>
    public SMSActiveDirectoryContainerCollection Containers
    { get { return m_cADContainers; } }
    
    ///<summary>Indicates weather the AD System Discovery Agent should run now</summary>
    public bool RunNow;

   ///<summary>Indicates System Discovery Agent polling schedule</summary>
    public SMSScheduleToken PollingSchedule;
 

    /// <summary>
    /// Same fields as the user class: the site settings source and a container collection created
    /// once.
    /// </summary>
    private SMSSiteSettings                       m_oSiteSettings = null;
    private SMSActiveDirectoryContainerCollection m_cADContainers = new SMSActiveDirectoryContainerCollection();
  }

  ///<summary>Represents the AD System Group Discovery settings</summary>
  public class SMSActiveDirectorySystemGroupDiscovery
  {
    /// <summary>
    /// Loads at once, like the other two discovery classes.
    /// </summary>
    internal SMSActiveDirectorySystemGroupDiscovery(SMSSiteSettings oSiteSettings)
    {
      m_oSiteSettings = oSiteSettings;
      RefreshSettings();
    }

    ///<summary>Refresh the SMSActiveDirectorySystemGroupDiscovery settings with those from the WMI repository</summary>
    public void RefreshSettings()
    {
      // Reads the system group discovery agent's component object, where Enabled is true only for
      // the exact string "ACTIVE".
      ManagementObject oSCMAD = m_oSiteSettings.SMS_SCI_Component("SMS_AD_SYSTEM_GROUP_DISCOVERY_AGENT");
      
      Enabled = ((string) m_oSiteSettings.GetEmbeddedProperty(oSCMAD, "SETTINGS").GetPropertyValue("Value1") == "ACTIVE");
      // Never run now when refreshing settings
      RunNow = false;
      
      m_cADContainers.Clear();
      string[] aADContainers = m_oSiteSettings.GetEmbeddedPropertyList(oSCMAD, "AD Containers");
      if (null!=aADContainers)
      {
        // Steps through the stored list three strings at a time. An empty list adds nothing and a
        // null list skips the loop.
        for (int i=0; i<=aADContainers.GetUpperBound(0); i+=3)
        {
          string sLDAPPath       = aADContainers[i];
          bool   bRecursive      = aADContainers[i+1].ToLower()=="0";
          bool   bIncludeGroups  = aADContainers[i+2].ToLower()=="0";
          m_cADContainers.Add(new SMSActiveDirectoryContainer(sLDAPPath, bRecursive, bIncludeGroups));
        }
      }

      // An empty token gives a null PollingSchedule; any other token is parsed by
      // SMSScheduleToken.ReadFromTokenString.
      ManagementBaseObject oScheduleProperty = m_oSiteSettings.GetEmbeddedProperty(oSCMAD, "Startup Schedule");
      string sToken = (string)oScheduleProperty.GetPropertyValue("Value1");
      if (sToken == "")
        PollingSchedule = null;
      else
        PollingSchedule = SMSScheduleToken.ReadFromTokenString(sToken);     
    }

    ///<summary>Save the SMSActiveDirectorySystemGroupDiscovery settings into the WMI repository</summary>
    public void SaveSettings()
    {
      ManagementObject oSCMAD = m_oSiteSettings.SMS_SCI_Component("SMS_AD_SYSTEM_GROUP_DISCOVERY_AGENT");
      oSCMAD.SetPropertyValue("Flag", (uint)(Enabled ? 6 : 2));  // reference SMS_ENUMERATOR_ACTIVITY from SMS2003SDK\SMSLibrary\ev.hpp
      m_oSiteSettings.SetEmbeddedProperty(oSCMAD, "SETTINGS", 0, Enabled == true ? "ACTIVE" : "INACTIVE", "");

      // Increment run count
      if (RunNow)
      {
        // RunNow affects only the run count. The enabled state, containers and schedule are
        // written whether or not it is set.
        int iRunCount = 1;
        ManagementBaseObject oRunCountProperty = m_oSiteSettings.GetEmbeddedProperty(oSCMAD, "Run Count");
        if (oRunCountProperty != null)
        {
          iRunCount = System.Convert.ToInt32(oRunCountProperty.GetPropertyValue("Value"));
          iRunCount++; // add one to cause the agent to kick off
        }
        m_oSiteSettings.SetEmbeddedProperty(oSCMAD, "Run Count", iRunCount, "", "");
        RunNow = false; //Reset
      }

      // Save Containers
      StringCollection cContainers = new StringCollection();
      // Containers are written as path, recursive and groups strings, with "0" for true.
      foreach (SMSActiveDirectoryContainer oContainer in m_cADContainers)
      {
        cContainers.Add(oContainer.LDAPPath);
        cContainers.Add(oContainer.Recursive ? "0" : "1");
        cContainers.Add(oContainer.IncludeGroups ? "0" : "1");
      }
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMAD, "AD Containers", cContainers);

      // Save Schedule
      string sToken = "";
      if (PollingSchedule != null)
        sToken = PollingSchedule.GetTokenString();
      m_oSiteSettings.SetEmbeddedProperty(oSCMAD, "Startup Schedule", 0, sToken, "");

      // Write changes to the repository
      oSCMAD.Put(new PutOptions(m_oSiteSettings.Context));
      // Runs only after the object has been put with the site settings' context.
      m_oSiteSettings.AutoCommit();
    }
 
    ///<summary>Indicates weather the AD System Group Discovery Agent is enabled</summary>
    public bool Enabled;
 
    ///<summary>Collection of active directory containers</summary>
    public SMSActiveDirectoryContainerCollection Containers
    { get { return m_cADContainers; } }
    
    ///<summary>Indicates weather the AD System Group Discovery Agent should run now</summary>
    public bool RunNow;

   ///<summary>Indicates System Group Discovery Agent polling schedule</summary>
    public SMSScheduleToken PollingSchedule;
 
    private SMSSiteSettings m_oSiteSettings = null;
    private SMSActiveDirectoryContainerCollection m_cADContainers = new SMSActiveDirectoryContainerCollection();
  }

  ///<summary>Class represents an AD Container</summary>
  public class SMSActiveDirectoryContainer
  {
    /// <summary>
    /// Recursive and IncludeGroups are saved as "0" when true and "1" when false. No check is made
    /// on the path string.
    /// </summary>
    public SMSActiveDirectoryContainer(string sLDAPPath, bool bRecursive, bool bIncludeGroups)
    {
      LDAPPath = sLDAPPath;
      Recursive = bRecursive;
      IncludeGroups = bIncludeGroups;
    }
    
    ///<summary>LDAP path to the container</summary>
    public string LDAPPath;

    ///<summary>True to also search the AD containers within a container</summary>
    public bool   Recursive;
    
    ///<summary>Are groups being discovered</summary>
    public bool   IncludeGroups;
  }

  ///<summary>Collection of SMSActiveDirectoryContainer objects</summary>
  public class SMSActiveDirectoryContainerCollection : System.Collections.IEnumerable
  {
    /// <summary>
    /// Internal, so callers reach the collection only through a discovery object's Containers
    /// property.
    /// </summary>
    internal SMSActiveDirectoryContainerCollection()
    {
    }

    ///<summary>Returns the quantity of items in the collection</summary>
    public int Count { get { return m_alItems.Count; } }
  
    ///<summary>Clears all items from the collection</summary>
    public void Clear()
    {
      m_alItems.Clear();
    }

    ///<summary>Returns true if the collection already contains a LDAP formatted container path</summary>
    public bool Contains(string sLDAPPath)
    {
      // Paths are compared ignoring case. Add does not call this, so duplicates are possible
      // unless the caller checks.
      foreach (SMSActiveDirectoryContainer c in m_alItems)
        if (c.LDAPPath.ToLower() == sLDAPPath.ToLower())
          return true;
      return false;
    }
    
    ///<summary>Adds anitem of type SMSActiveDirectoryContainer to the collection</summary>
    public void Add(SMSActiveDirectoryContainer oItem)
    {
      m_alItems.Add(oItem);
    }

    ///<summary>Inserts an item of SMSActiveDirectoryContainer to the collection at the specified index</summary>
      public void Insert(SMSActiveDirectoryContainer oItem, int iIndex)
    {
      // Takes the item first and the index second, the reverse of ArrayList.Insert.
      m_alItems.Insert(iIndex, oItem);
    }

    ///<summary>Removes an item of SMSActiveDirectoryContainer from the collection</summary>
    public void Remove(SMSActiveDirectoryContainer oItem)
    {
      // Removal is by instance, as SMSActiveDirectoryContainer does not override Equals.
      m_alItems.Remove(oItem);
    }

    ///<summary>Removes an item of SMSActiveDirectoryContainer from the collection at the specified index</summary>
    public void RemoveAt(int iIndex)
    {
      m_alItems.RemoveAt(iIndex);
    }

    ///<summary>Returns the item from the collection located at the specified index</summary>  
    public SMSActiveDirectoryContainer this[int iIndex]
    {
      get { return (SMSActiveDirectoryContainer)m_alItems[iIndex]; }
    }

    ///<summary>Enumerator for collection</summary>
    public System.Collections.IEnumerator GetEnumerator() 
    { 
      // Changing the collection while enumerating throws InvalidOperationException.
      return m_alItems.GetEnumerator();
    }

    private ArrayList m_alItems = new ArrayList(); // Array of items in the collection
  }
}

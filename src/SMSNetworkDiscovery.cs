/*
 * Loads the site's network discovery settings from two WMI objects, a component object and a
 * configuration object both fetched under the name SMS_NETWORK_DISCOVERY, into public fields and
 * collections, and writes them back. The constructor calls RefreshSettings at once, so the object
 * is filled before any caller sees it. Callers then change fields or collections and call
 * SaveSettings, which fetches both objects again, sets every value, puts both and then calls
 * AutoCommit. Several values are read from only one object but saved to both. The subnet and
 * domain types and their collections hold the include and exclude lists, and each entry's Enabled
 * flag decides which list it is saved to.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Management;


namespace Microsoft.SystemsManagementServer.Automation
{ 
  ///<summary>Class represents the site wide settings for SMS Network Discovery</summary>
  public class SMSNetworkDiscovery
  {
    /// <summary>
    /// Keeps the site settings used for every later WMI fetch and loads the current values straight
    /// away, so an exception while reading comes out of the constructor.
    /// </summary>
    internal SMSNetworkDiscovery(SMSSiteSettings oSiteSettings)
    {
      m_oSiteSettings = oSiteSettings;
      RefreshSettings();
    }

    ///<summary>Refresh the SMSNetworkDiscovery settings with those from the WMI repository</summary>
    public void RefreshSettings()
    {
      // Each refresh fetches new objects from the site settings and caches nothing from an earlier
      // call. Most values come from the component object, while the discovery type and network
      // speed come from the configuration object.
      ManagementObject oSCMND   = m_oSiteSettings.SMS_SCI_Component("SMS_NETWORK_DISCOVERY");      
      ManagementObject oSCDND   = m_oSiteSettings.SMS_SCI_Configuration("SMS_NETWORK_DISCOVERY");
 

      // Enabled
      Enabled = ((uint) oSCMND.GetPropertyValue("Flag") == 6);
      
      // DiscoveryType
      string sDiscoveryType = (string) m_oSiteSettings.GetEmbeddedProperty(oSCDND, "Discovery Type").GetPropertyValue("Value1");
      // Matching ignores case, and any value other than the two named ones falls to the default.
      // The string "Topology Client And Client OS" written by SaveSettings therefore maps back to
      // TopologyClientAndClientOS, as would any unknown value.
      switch (sDiscoveryType.ToLower())
      {
        case "topology":
          DiscoveryType = NetworkDiscoveryTypes.Topology;
          break;
        case "topology and client":
          DiscoveryType = NetworkDiscoveryTypes.TopologyAndClient;
          break;
        default:
          DiscoveryType = NetworkDiscoveryTypes.TopologyClientAndClientOS;
          break;
      }

      // SlowNetwork
      SlowNetwork = (((string) m_oSiteSettings.GetEmbeddedProperty(oSCDND, "Network Speed").GetPropertyValue("Value1")).ToLower() == "slow"); 
 
      // SearchLocalSubnets
      SearchLocalSubnets = ((string)m_oSiteSettings.GetEmbeddedProperty(oSCMND, "Subnet Include Local").GetPropertyValue("Value1") == "TRUE");

      // The collections are cleared in place rather than replaced, so references a caller already
      // holds from Subnets or Domains stay valid and see the reloaded entries. All include entries
      // are added before all exclude entries, whatever order they were stored in.
      m_cSubnets.Clear();
      string[] aSubnetInclude = m_oSiteSettings.GetEmbeddedPropertyList(oSCMND, "Subnet Include");
      string[] aSubnetExclude = m_oSiteSettings.GetEmbeddedPropertyList(oSCMND, "Subnet Exclude");
      // There are some subnets to add
      if (aSubnetInclude!=null)
        foreach(string sSubnet in aSubnetInclude)
        {
          int iSeparator = sSubnet.IndexOf(" ");
          string sNetworkAddress = sSubnet.Substring(0,iSeparator);
          string sSubnetMask    = sSubnet.Substring(iSeparator+1);
          m_cSubnets.Add(new SMSNetworkDiscoverySubnet(true, sNetworkAddress, sSubnetMask));
        }
      // There are some subnets to exclude
      if (aSubnetExclude!=null)
        foreach (string sSubnet in aSubnetExclude)
        {
          // Excluded subnets use the same format and are added with Enabled false, which is how
          // SaveSettings routes them back to the exclude list.
          int iSeparator = sSubnet.IndexOf(" ");
          string sNetworkAddress = sSubnet.Substring(0, iSeparator);
          string sSubnetMask = sSubnet.Substring(iSeparator + 1);
          m_cSubnets.Add(new SMSNetworkDiscoverySubnet(false, sNetworkAddress, sSubnetMask));
        }
      
      // SearchLocalDomain
      SearchLocalDomain = ((string)m_oSiteSettings.GetEmbeddedProperty(oSCMND, "Domain Include Local").GetPropertyValue("Value1") == "TRUE");

      // Domains have no mask, so each stored string becomes one entry, and a null list from the
      // site settings leaves the collection empty.
      m_cDomains.Clear();
      string[] aDomainInclude = m_oSiteSettings.GetEmbeddedPropertyList(oSCMND, "Domain Include");
      string[] aDomainExclude = m_oSiteSettings.GetEmbeddedPropertyList(oSCMND, "Domain Exclude");
      // There are some domain to add
      if (aDomainInclude!=null)
        foreach (string sDomain in aDomainInclude)
          m_cDomains.Add(new SMSNetworkDiscoveryDomain(true, sDomain));
      // There are some domains to exclude  
      if (aDomainExclude!=null)
        foreach (string sDomain in aDomainExclude)
          m_cDomains.Add(new SMSNetworkDiscoveryDomain(false, sDomain));
      
      // MaxSNMPHops
      MaxSNMPHops = System.Convert.ToInt32((string)m_oSiteSettings.GetEmbeddedProperty(oSCMND, "Router Hop Count").GetPropertyValue("Value1"));
      
      // UseLocalDHCP
      UseLocalDHCP = ((string)m_oSiteSettings.GetEmbeddedProperty(oSCMND, "DHCP Include Local").GetPropertyValue("Value1") == "TRUE");
      
      // SNMPCommunityNames
      m_cSNMPCommunityNames.Clear();
      // The three plain string lists are copied unchanged into collections cleared in place, and a
      // null list leaves the collection empty.
      string[] aSNMPCommunityNames = m_oSiteSettings.GetEmbeddedPropertyList(oSCMND, "Community Names");
      if (aSNMPCommunityNames!=null)
        m_cSNMPCommunityNames.AddRange(aSNMPCommunityNames);

      // SNMPDevices 
      m_cSNMPDevices.Clear();
      string[] aSNMPDevices = m_oSiteSettings.GetEmbeddedPropertyList(oSCMND, "Address Include");
      if (aSNMPDevices!=null)
        m_cSNMPDevices.AddRange(aSNMPDevices);

      // DHCPServers
      m_cDHCPServers.Clear();
      string[] aDHCPServers = m_oSiteSettings.GetEmbeddedPropertyList(oSCMND, "DHCP Include");
      if (aDHCPServers!=null)
        m_cDHCPServers.AddRange(aDHCPServers);

      // Schedule
      m_cSchedules.Clear();
      // If the schedule property is absent, the schedules stay as the empty collection cleared
      // above. Otherwise the field is replaced with a new collection parsed from the token, so a
      // reference taken earlier from Schedules no longer shows the loaded schedule.
      ManagementBaseObject oScheduleProperty = m_oSiteSettings.GetEmbeddedProperty(oSCMND, "Startup Schedule");
      if (oScheduleProperty!=null)
      {
        string sToken = (string)oScheduleProperty.GetPropertyValue("Value1");
        m_cSchedules = new SMSScheduleTokenCollection(sToken);
      }
    }


    /// <summary>
    /// Writes every field and collection back to the two WMI objects and persists them. The
    /// in-memory values are left as they are, so calling it twice writes the same settings.
    /// </summary>
    public void SaveSettings()
    {
      // Both objects are fetched again here. Only the properties set below change on them;
      // anything else they carry is put back as fetched.
      ManagementObject oSCMND   = m_oSiteSettings.SMS_SCI_Component("SMS_NETWORK_DISCOVERY");      
      ManagementObject oSCDND   = m_oSiteSettings.SMS_SCI_Configuration("SMS_NETWORK_DISCOVERY");

      // Save Enabled
      oSCMND.SetPropertyValue("Flag",  (uint)(Enabled ? 6 : 2));  // reference SMS_ENUMERATOR_ACTIVITY from SMS2003SDK\SMSLibrary\ev.hpp
      // The enabled state is written to the Flag property and also as "Discovery Enabled" on each
      // object, but RefreshSettings reads back only Flag, treating 6 as enabled.
      m_oSiteSettings.SetEmbeddedProperty(oSCMND, "Discovery Enabled", 0, Enabled==true?"TRUE":"FALSE", "");
      m_oSiteSettings.SetEmbeddedProperty(oSCDND, "Discovery Enabled", 0, Enabled==true?"TRUE":"FALSE", "");

      // Save DiscoverTypes Have to delete and create new list
      switch (DiscoveryType)
      {
        // The discovery type is saved as protocol lists on the component object plus a descriptive
        // string on the configuration object, and only that string is read back. Topology uses
        // OSPF and RIP, the client type adds NETBIOS and DHCP discovery, and the client OS type
        // also adds NETBIOS validation.
        case NetworkDiscoveryTypes.TopologyClientAndClientOS:
          m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Address Discovery Protocols", new string[] {"OSPF", "RIP", "NETBIOS", "DHCP"});
          m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Address Validation Protocols", new string[] { "ICMP", "NAME_RESOLVE", "NETBIOS"});
          m_oSiteSettings.SetEmbeddedProperty(oSCDND, "Discovery Type",                                    0,  "Topology Client And Client OS","");
          break;
         
        case NetworkDiscoveryTypes.TopologyAndClient:
          m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Address Discovery Protocols", new string[] {"OSPF", "RIP", "NETBIOS", "DHCP"});
          m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Address Validation Protocols", new string[] {"ICMP", "NAME_RESOLVE"});
          m_oSiteSettings.SetEmbeddedProperty(oSCDND, "Discovery Type",                                   0,  "Topology And Client","");
          break;
          
        case NetworkDiscoveryTypes.Topology:
          m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Address Discovery Protocols", new string[] {"OSPF", "RIP"});
          m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Address Validation Protocols", new string[] {"ICMP", "NAME_RESOLVE"});
          m_oSiteSettings.SetEmbeddedProperty(oSCDND, "Discovery Type",                                   0,  "Topology","");
          break;
      }    
      
      // Save NetworkSppedOptions
      if (SlowNetwork)
      {
        // Network speed is stored as five tuning values on the component object and as "Slow" or
        // "Fast" on the configuration object, which is all RefreshSettings reads back. The slow
        // set uses fewer outstanding pings and sessions and longer timeouts than the fast set.
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "NetToMediaTable Retrieval", 0,"ROUTERS_ONLY","");
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "Maximum Number Outstanding ICMP Pings", 0, "10", "");
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "ICMP Ping Timeout", 0, "2000", "");
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "Number Concurrent Device Sessions", 0,"5","");
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "SNMP Retry Timeout", 0, "2000","");
        m_oSiteSettings.SetEmbeddedProperty(oSCDND, "Network Speed",0, "Slow","");
      }
      else
      {
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "NetToMediaTable Retrieval", 0, "ALL_DEVICES", "");
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "Maximum Number Outstanding ICMP Pings", 0, "50", "");
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "ICMP Ping Timeout", 0, "1000", "");
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "Number Concurrent Device Sessions", 0, "10", "");
        m_oSiteSettings.SetEmbeddedProperty(oSCMND, "SNMP Retry Timeout", 0, "1000", "");
        m_oSiteSettings.SetEmbeddedProperty(oSCDND, "Network Speed", 0, "Fast", "");
      }
        
      // Save SearchLocalSubnets
      m_oSiteSettings.SetEmbeddedProperty(oSCMND, "Subnet Include Local", 0, SearchLocalSubnets==true?"TRUE":"FALSE","");
      // Subnets are split by Enabled into include and exclude lists, each entry written as address
      // and mask joined by one space, the format RefreshSettings parses. An empty collection
      // writes two empty lists.
      StringCollection cSubnetInclude = new StringCollection();
      StringCollection cSubnetExclude = new StringCollection();
      foreach(SMSNetworkDiscoverySubnet oSubnet in m_cSubnets)
      {
        if (oSubnet.Enabled)
          cSubnetInclude.Add(oSubnet.Subnet + " " + oSubnet.Mask);
        else
          cSubnetExclude.Add(oSubnet.Subnet + " " + oSubnet.Mask);
      }
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Subnet Include", cSubnetInclude);
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Subnet Exclude", cSubnetExclude);
      
      // Save SearchLocalDomain
      m_oSiteSettings.SetEmbeddedProperty(oSCMND, "Domain Include Local", 0, SearchLocalDomain==true?"TRUE":"FALSE", "");
      // Domains are split the same way by Enabled, each written as the bare domain string.
      StringCollection cDomainInclude = new StringCollection();
      StringCollection cDomainExclude = new StringCollection();
      foreach(SMSNetworkDiscoveryDomain oDomain in m_cDomains)
      {
        if (oDomain.Enabled)
          cDomainInclude.Add(oDomain.Domain);
        else
          cDomainExclude.Add(oDomain.Domain);
      }
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Domain Include", cDomainInclude);
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Domain Exclude", cDomainExclude);
      
      // Save MaxHops
      m_oSiteSettings.SetEmbeddedProperty(oSCMND, "Router Hop Count", 0, System.Convert.ToString(MaxSNMPHops), "");
      // The hop count is stored as a decimal string on both objects, so 3 becomes "3".
      // RefreshSettings reads it from the component object, where a non-numeric value makes
      // Convert.ToInt32 throw.
      m_oSiteSettings.SetEmbeddedProperty(oSCDND, "Router Hop Count", 0, System.Convert.ToString(MaxSNMPHops), "");
     
      // Save UseLocalDHCP
      m_oSiteSettings.SetEmbeddedProperty(oSCMND, "DHCP Include Local", 0, UseLocalDHCP==true?"TRUE":"FALSE", "");

      // Save SNMPCommunityNames
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Community Names", m_cSNMPCommunityNames);
      // Community names, SNMP devices and DHCP servers are each written to both objects from the
      // same collection, while RefreshSettings reads them only from the component object.
      m_oSiteSettings.SetEmbeddedPropertyList(oSCDND, "Community Names", m_cSNMPCommunityNames);

      // Save SNMPDevices
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "Address Include", m_cSNMPDevices);
      m_oSiteSettings.SetEmbeddedPropertyList(oSCDND, "Address Include",m_cSNMPDevices);

      // Save DHCPServers
      m_oSiteSettings.SetEmbeddedPropertyList(oSCMND, "DHCP Include", m_cDHCPServers);
      m_oSiteSettings.SetEmbeddedPropertyList(oSCDND, "DHCP Include", m_cDHCPServers);

      // Save Schedule
      string sToken = m_cSchedules.GetTokenString();
      // The schedule collection becomes one token string stored on both objects, and
      // RefreshSettings reads it back from the component object.
      m_oSiteSettings.SetEmbeddedProperty(oSCMND, "Startup Schedule", 0, sToken, "");
      m_oSiteSettings.SetEmbeddedProperty(oSCDND, "Startup Schedule", 0, sToken, "");

      // Nothing above is persisted until Put, which writes each object with the site settings'
      // context. AutoCommit runs only after both puts return, so an exception from the first put
      // skips the second put and AutoCommit.
      oSCMND.Put(new PutOptions(m_oSiteSettings.Context));
      oSCDND.Put(new PutOptions(m_oSiteSettings.Context));
      m_oSiteSettings.AutoCommit();
    }

    ///<summary>Indicates weather the network discovery agent is enabled</summary>
    public bool Enabled;

    ///<summary>What type of discovery is being performed</summary>
    public NetworkDiscoveryTypes DiscoveryType;

    ///<summary>Is the site server connect to the central site by a slow network</summary>
    public bool SlowNetwork;

    ///<summary>Search local subnets for network enabled devices</summary>
    public bool SearchLocalSubnets;

    ///<summary>Subnets to be checked for network enabled devices</summary> 
    public SMSNetworkDiscoverySubnetCollection Subnets
    {get{return m_cSubnets;} }
    
    ///<summary>Search local domain for LM servers</summary>
    public bool SearchLocalDomain;
    
    ///<summary>Domains to be checked for LM Servers</summary>
    public SMSNetworkDiscoveryDomainCollection Domains
    { get { return m_cDomains; } }
    
    ///<summary>Maximum number of SNMP routing hops</summary>
    public int MaxSNMPHops;

    ///<summary>SNMP Community Names</summary>
    public StringCollection SNMPCommunityNames
    { get { return m_cSNMPCommunityNames; } }
    
    ///<summary>Specific SNMP devices to locate</summary>
    public StringCollection SNMPDevices
    { get { return m_cSNMPDevices; } }
    
    ///<summary>Should the site server include DHCP servers located on servers when adding devices it processes</summary>
    public bool UseLocalDHCP;
    
    ///<summary>DHCP Servers to seed during discovery</summary>
    public StringCollection DHCPServers
    {get { return m_cDHCPServers; }}
 
    ///<summary>Discovery schedule</summary>
    public SMSScheduleTokenCollection Schedules
    { get { return m_cSchedules; } }

    /// <summary>
    /// Source of the WMI objects and the context for every refresh and save, set once by the
    /// constructor.
    /// </summary>
    private SMSSiteSettings           m_oSiteSettings              = null;
 
    /// <summary>
    /// These are created once with the object. RefreshSettings clears and refills them, except the
    /// schedule collection, which it replaces when a schedule is stored.
    /// </summary>
    private SMSNetworkDiscoverySubnetCollection m_cSubnets         = new SMSNetworkDiscoverySubnetCollection();
    private SMSNetworkDiscoveryDomainCollection m_cDomains         = new SMSNetworkDiscoveryDomainCollection();
    private StringCollection                    m_cSNMPCommunityNames = new StringCollection();
    private StringCollection                    m_cSNMPDevices        = new StringCollection();
    private StringCollection                    m_cDHCPServers        = new StringCollection(); 
    private SMSScheduleTokenCollection          m_cSchedules          = new SMSScheduleTokenCollection();
  }
  
  ///<summary>Class represents a single subnet that is being searched by SMS Network Discovery</summary>
  public class SMSNetworkDiscoverySubnet
  {
    /// <summary>
    /// Holds one subnet entry: Enabled true saves it to the include list and false to the exclude
    /// list.
    /// </summary>
    public SMSNetworkDiscoverySubnet(bool bEnabled, string sSubnet, string sMask)
    {
      Enabled = bEnabled;
      Subnet  = sSubnet;
      Mask    = sMask;
    }

    ///<summary>Is this subnet enabled for discovery</summary>
    public bool   Enabled;
    
    ///<summary>Subnet to search</summary>
    public string Subnet;
    
    ///<summary>Subnet mask</summary>
    public string Mask;
  }
  
  ///<summary>Collection of SMSNetworkDiscoverySubnet objects</summary>
  public class SMSNetworkDiscoverySubnetCollection : System.Collections.IEnumerable
  {
    /// <summary>
    /// Internal, so only code in this assembly creates the collection; callers reach it through
    /// SMSNetworkDiscovery.Subnets.
    /// </summary>
    internal SMSNetworkDiscoverySubnetCollection()
    {
    }

    ///<summary>Quantitiy of items in the collection</summary>
    public int Count { get { return m_alItems.Count; } }

    ///<summary>Removes all items from the collection</summary>
    public void Clear()
    {
      m_alItems.Clear();
    }

    ///<summary>Returns true if the collection already contains a subnet with the same mask</summary>
    public bool Contains(string sSubnet, string sMask)
    {
      // Compares address and mask ignoring case, across the whole list. Add does not call this, so
      // duplicates are kept unless the caller checks first.
      foreach (SMSNetworkDiscoverySubnet oSubnet in m_alItems)
        if (oSubnet.Subnet.ToLower() == sSubnet.ToLower() && oSubnet.Mask.ToLower() == sMask.ToLower())
          return true;
      return false;
    }
    
    ///<summary>Adds an item of type SMSNetworkDiscoverySubnet to the end of the collection</summary>
    public void Add(SMSNetworkDiscoverySubnet oItem)
    {
      m_alItems.Add(oItem);
    }

    ///<summary>Inserts an item of type SMSNetworkDiscoverySubnet at the specified index</summary>
      public void Insert(SMSNetworkDiscoverySubnet oItem, int iIndex)
    {
      // Takes the item first and the index second, the reverse of ArrayList.Insert. An index above
      // Count throws.
      m_alItems.Insert(iIndex, oItem);
    }

    ///<summary>Removes an item of type SMSNetworkDiscoverySubnet from the collection</summary>
    public void Remove(SMSNetworkDiscoverySubnet oItem)
    {
      // SMSNetworkDiscoverySubnet does not override Equals, so only the same instance is removed
      // and not an equal subnet. Removing an item that is not in the list does nothing.
      m_alItems.Remove(oItem);
    }

    ///<summary>Removes an item of type SMSNetworkDiscoverySubnet at the specified index</summary>
    public void RemoveAt(int iIndex)
    {
      m_alItems.RemoveAt(iIndex);
    }

    ///<summary>Returns the collectioon item located at the specifed index</summary>  
    public SMSNetworkDiscoverySubnet this[int iIndex]
    {
      // The index must be from 0 to Count-1, or ArrayList throws ArgumentOutOfRangeException.
      get { return (SMSNetworkDiscoverySubnet)m_alItems[iIndex]; }
    }

    ///<summary>Enumerator for collection</summary>
    public System.Collections.IEnumerator GetEnumerator() 
    { 
      // Enumerates the live list, so changing the collection during a foreach throws
      // InvalidOperationException.
      return m_alItems.GetEnumerator();
    }

    private ArrayList m_alItems = new ArrayList(); // Array of items in the collection
  }

  ///<summary>Class represents a domain to be checked for LM servers</summary>
  public class SMSNetworkDiscoveryDomain
  {
    /// <summary>
    /// Enabled decides whether SaveSettings writes this domain to the include or the exclude list.
    /// </summary>
    public SMSNetworkDiscoveryDomain(bool bEnabled, string sDomain)
    {
      Enabled = bEnabled;
      Domain = sDomain;
    }

    ///<summary>Is this domain enabled for discovery</summary>
    public bool Enabled;

    ///<summary>Domain to search</summary>
    public string Domain;
  }

  ///<summary>Collection of SMSNetworkDiscoveryDomain objects</summary>
  public class SMSNetworkDiscoveryDomainCollection : System.Collections.IEnumerable
  {
    internal SMSNetworkDiscoveryDomainCollection()
    {
    }

    ///<summary>Quantitiy of items in the collection</summary>
    public int Count { get { return m_alItems.Count; } }

    ///<summary>Removes all items from the collection</summary>
    public void Clear()
    {
      m_alItems.Clear();
    }

    ///<summary>Returns true if the collection already contains a domain</summary>
    public bool Contains(string sDomain)
    {
      // Domain names are compared ignoring case. As with subnets, Add does not check for
      // duplicates.
      foreach (SMSNetworkDiscoveryDomain oDomain in m_alItems)
        if (oDomain.Domain.ToLower() == sDomain.ToLower())
          return true;
      return false;
    }


    ///<summary>Adds an item of type SMSNetworkDiscoveryDomain to the end of the collection</summary>
    public void Add(SMSNetworkDiscoveryDomain oItem)
    {
      m_alItems.Add(oItem);
    }

    ///<summary>Inserts an item of type SMSNetworkDiscoveryDomain at the specified index</summary>
    public void Insert(SMSNetworkDiscoveryDomain oItem, int iIndex)
    {
      // Same item-then-index order as the subnet collection.
      m_alItems.Insert(iIndex, oItem);
    }

    ///<summary>Removes an item of type SMSNetworkDiscoveryDomain from the collection</summary>
    public void Remove(SMSNetworkDiscoveryDomain oItem)
    {
      // Removal is by instance, since SMSNetworkDiscoveryDomain does not override Equals.
      m_alItems.Remove(oItem);
    }

    ///<summary>Removes an item of type SMSNetworkDiscoveryDomain at the specified index</summary>
    public void RemoveAt(int iIndex)
    {
      m_alItems.RemoveAt(iIndex);
    }

    ///<summary>Returns the collection item located at the specifed index</summary>  
    public SMSNetworkDiscoveryDomain this[int iIndex]
    {
      get { return (SMSNetworkDiscoveryDomain)m_alItems[iIndex]; }
    }

    ///<summary>Enumerator for collection</summary>
    public System.Collections.IEnumerator GetEnumerator()
    {
      // Changing the collection during enumeration throws InvalidOperationException.
      return m_alItems.GetEnumerator();
    }

    private ArrayList m_alItems = new ArrayList(); // Array of items in the collection
  }
}

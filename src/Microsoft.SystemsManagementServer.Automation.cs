/*
 * Wraps a site's WMI provider in typed objects for scripting site administration.
 * SMSProvider.Connect first asks the site server's root\sms namespace where the provider lives and
 * which site code it serves. It then opens a WMIConnection to that site namespace and builds a
 * ManagementNamedValueCollection context that most later queries, gets, puts and deletes pass
 * along. Site system objects hold an SMSSiteSettings owner and read, create or delete
 * SMS_SCI_SysResUse rows through its connection, calling its AutoCommit after each change;
 * SMSIISPorts reads and rewrites the management point component's embedded port properties in the
 * same way. Conversion rules go straight through the provider's connection, keyed by RuleId. Each
 * enumerator runs a fresh query on every call and returns a snapshot, so objects read earlier
 * don't follow later changes.
 */
using System;
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation
{
	/// <summary>
	/// Contains iis port settings
	/// </summary>
	public class SMSIISPorts : IEnumerable
	{
		/// <summary>
		/// Preferred iis port number
		/// </summary>
		public int PreferedPort = 0;
		/// <summary>
		/// List of iis port
		/// </summary>
		private ArrayList m_alPorts = new ArrayList();
		/// <summary>
		/// Contains a reference to the owner of the settings.
		/// </summary>
		private SMSSiteSettings m_oSiteSettings = null;

		/// <summary>
		/// Loads the stored ports at once, so a new instance already mirrors the component.
		/// oSiteSettings must be non-null, because RefreshSettings dereferences it straight away.
		/// </summary>
		internal SMSIISPorts(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings = oSiteSettings;
			RefreshSettings();
		}

		/// <summary>
		/// Returns the number of iis ports.
		/// </summary>
		public int Count
		{
			get
			{
				// Counts the local list, so unsaved Add, Remove and Clear calls are already
				// reflected here.
				return m_alPorts.Count;
			}
		}

		/// <summary>
		/// Clears the list of iis ports
		/// </summary>
		public void Clear()
		{
			// Only the in-memory list changes; PreferedPort keeps its value until SaveSettings
			// finds it unlisted and sets it to 0, then writes empty lists.
			m_alPorts.Clear();
		}

		/// <summary>
		/// Detects if a iis port is already defined
		/// </summary>
		/// <param name="iPort">iis port number</param>
		public bool PortDefined(int iPort)
		{
			// Linear scan that compares port numbers only; descriptions are ignored, so 80 "A" and
			// 80 "B" count as the same port.
			foreach(SMSIISPort oPort in m_alPorts)
				if (oPort.Port == iPort)
					return true;

			return false;
		}

		/// <summary>
		/// Adds a new iis port to the collection, unless its port number is already defined.
		/// </summary>
		/// <param name="oPort">iis port containing the port number and its description.</param>
		public void Add(SMSIISPort oPort)
		{
			// A duplicate is dropped silently: adding port 80 again when 80 is listed leaves Count
			// unchanged and keeps the first entry's description.
			if (PortDefined(oPort.Port) == false)
				m_alPorts.Add(oPort);
		}

		/// <summary>
		/// ArrayList.Remove matches by Equals, which SMSIISPort doesn't override, so only the very
		/// instance held in the list is removed; a new SMSIISPort(80, "x") removes nothing, and
		/// Remove(int) is the way to remove by number.
		/// </summary>
		public void Remove(SMSIISPort oPort)
		{
			m_alPorts.Remove(oPort);
		}

		/// <summary>
		/// Removes a iis port by finding a iis port with a given port number.
		/// </summary>
		/// <param name="iPortNumber">Port number of the iis port to remove.</param>
		public void Remove(int iPortNumber)
		{
			// Stops right after the first removal, which is enough because Add keeps numbers
			// unique, and it also leaves the foreach before it could step on, which the ArrayList
			// enumerator rejects once its list has changed.
			foreach(SMSIISPort oPort in m_alPorts)
				if (oPort.Port == iPortNumber)
				{
					m_alPorts.Remove(oPort);
					return;
				}
		}

		/// <summary>
		/// Find a iis port inside the list of iis ports
		/// </summary>
		public SMSIISPort this[int iPortNumber]
		{
			get
			{
				// Looks up by port number, not by position: ports[80] returns the entry for port
				// 80, or null when none is listed.
				foreach(SMSIISPort oPort in m_alPorts)
					if (oPort.Port == iPortNumber)
						return oPort;
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates the live list, so adding or removing ports inside the foreach makes the
			// enumerator throw.
			return m_alPorts.GetEnumerator();
		}

		/// <summary>
		/// Refreshes the iis port settings by querying the SMS_SCI_Component in class object manager
		/// </summary>
		public void RefreshSettings()
		{
			// Local edits are thrown away before the reload, so unsaved Add and Remove calls are
			// lost.
			m_alPorts.Clear();

			// The ports are embedded properties of the management point component; SaveSettings
			// fetches the same component again before writing.
			ManagementObject oMPComponent = m_oSiteSettings.SMS_SCI_Component("SMS_MP_CONTROL_MANAGER","SMS Management Point");
			ManagementBaseObject oPortsList = m_oSiteSettings.GetEmbeddedProperty(oMPComponent,"IISPortsList");
			// Either embedded property can be absent, which is why both results are tested for
			// null below.
			ManagementBaseObject oPortsListDesc = m_oSiteSettings.GetEmbeddedProperty(oMPComponent,"IISPortsListDesc");
			if (oPortsList != null)
			{
				// The numbers arrive as one comma-separated string in Value1, for example
				// "80,8080".
				string sPortNumbers = (string)oPortsList.GetPropertyValue("Value1");
				string sPortDescriptions = "";
				if (oPortsListDesc != null)
					sPortDescriptions=(string)oPortsListDesc.GetPropertyValue("Value1");
				else
				{
					// Without a description list, each number becomes its own description:
					// "80,8080" becomes "80\t8080", which the tab split below pairs one to one
					// with the numbers.
					sPortDescriptions = sPortNumbers.Replace(',','\t');
				}
				// An empty number string leaves the list empty; an empty description string is one
				// empty description, as a single port with no description is saved.
				if (sPortNumbers != "")
				{
					// Numbers and descriptions are paired by index, the i-th comma field with the
					// i-th tab field; a number that isn't numeric text makes Convert.ToInt32
					// throw.
					string[] arrPortNumbers = sPortNumbers.Split(new char[]{','});
					string[] arrPortDescriptions = sPortDescriptions.Split(new char[]{'\t'});
					if (arrPortNumbers != null && arrPortDescriptions != null)
						for(int i=arrPortNumbers.GetLowerBound(0); i<=arrPortNumbers.GetUpperBound(0); i++ )
							m_alPorts.Add(new SMSIISPort(Convert.ToInt32(arrPortNumbers[i]),arrPortDescriptions[i]));
				}
			}

			// The preferred port is stored as text in Value1 and converted; when it is missing,
			// the first listed port is used, or 0 for an empty list.
			ManagementBaseObject oPreferedPort = m_oSiteSettings.GetEmbeddedProperty(oMPComponent,"IISPreferedPort");

			if (oPreferedPort != null)
				this.PreferedPort = Convert.ToInt32((string)oPreferedPort.GetPropertyValue("Value1"));
			else
				this.PreferedPort = (m_alPorts.Count > 0) ? ((SMSIISPort)m_alPorts[0]).Port : 0;

		}

		/// <summary>
		/// Saves the current settings.
		/// </summary>
		public void SaveSettings()
		{
			// Keeps the saved preferred port among the listed ports: if it was removed, the first
			// port takes its place, and with no ports it becomes 0.
			if (PortDefined(this.PreferedPort)==false)
				if (m_alPorts.Count > 0)
					this.PreferedPort = ((SMSIISPort)m_alPorts[0]).Port;
				else
					this.PreferedPort = 0;

			ManagementObject oMPComponent = m_oSiteSettings.SMS_SCI_Component("SMS_MP_CONTROL_MANAGER","SMS Management Point");
			string sPortNumbers = "";
			string sPortDescriptions = "";
			// bFirst puts separators only between entries, so ports 80 "A" and 8080 "B" give
			// "80,8080" and "A\tB", the format RefreshSettings splits. Descriptions must not
			// contain tabs, or they read back as extra fields.
			bool bFirst = true;
			foreach (SMSIISPort oPort in m_alPorts)
			{
				if (bFirst)
					bFirst = false;
				else
				{
					sPortNumbers+=",";
					sPortDescriptions+="\t";
				}
				sPortNumbers+=oPort.Port;
				sPortDescriptions+=oPort.Description;
			}

			// All three properties are rewritten on every save, so the stored lists always match
			// the local list, with an empty list stored as empty strings.
			m_oSiteSettings.SetEmbeddedProperty(oMPComponent,"IISPortsList",0,sPortNumbers,"");
			m_oSiteSettings.SetEmbeddedProperty(oMPComponent,"IISPortsListDesc",0,sPortDescriptions,"");
			m_oSiteSettings.SetEmbeddedProperty(oMPComponent,"IISPreferedPort",0,Convert.ToString(this.PreferedPort),"");
			// Put sends the changed component back, with the owner's context.
			oMPComponent.Put(new PutOptions(m_oSiteSettings.Context));

			// AutoCommit on the owning site settings follows this Put, as it follows every
			// site-settings write here.
			m_oSiteSettings.AutoCommit();

		}
	}

	/// <summary>
	/// An iis port contains an port number for incoming connections and a description
	/// </summary>
	public class SMSIISPort
	{
		/// <summary>
		/// Port number(ie 80)
		/// </summary>
		public int Port;

		/// <summary>
		/// Port description(ie MGR IIS)
		/// </summary>
		public string Description;

		/// <summary>
		/// Constuctor method
		/// </summary>
		/// <param name="iPort">Port number</param>
		/// <param name="sDescription">Port description</param>
		public SMSIISPort(int iPort, string sDescription)
		{
			// No range check is made: any int is accepted and later written out as text by
			// SaveSettings.
			Port = iPort;
			Description = sDescription;
		}
	}

	/// <summary>
	/// Cannot be instantiated. Use <code>SMSSiteSettings.SiteSystems</code> to get an instance.
	/// </summary>
	/// <example>
	/// <code>
	/// // Creates a SMSProvider object
	/// SMSProvider client = new SMSProvider("siteserver","sms_admin","password");
	/// 
	/// // Gets the site settings object for a given site
	/// SMSSiteSettings siteSettings = client.GetSiteSettings("HK");
	/// 
	/// // Gets the site system object 
	/// SMSSiteSystems siteSystems = siteSettings.SiteSystems;
	/// 
	/// // Creates a new site system
	/// SMSSiteSystem newSiteSystem = siteSystems.Create(SiteSystemTypes.WindowsNTServer,"SMSDP02");
	/// 
	/// // Sets the site system as a management point
	/// newSiteSystem.IsManagementPoint = true;
	/// 
	/// // Sets the site system as a reporting point
	/// newSiteSystem.IsReportingPoint = true;
	/// 
	/// // Enumerate all site systems objects
	/// foreach(SMSSiteSystem siteSystem in siteSystems)
	///		Console.WriteLine(siteSystem.DisplayName);
	///	</code>
	/// </example>
	public class SMSSiteSystems: IEnumerable
	{
		/// <summary>
		/// Contains a reference to the owner of the settings.
		/// </summary>
		private SMSSiteSettings m_oSiteSettings = null;

		internal SMSSiteSystems(SMSSiteSettings oSiteSettings)
		{
			// Only the owner is kept; nothing is cached, so each enumeration queries the provider
			// again.
			m_oSiteSettings = oSiteSettings;
		}

		/// <summary>
		/// Creates a SMSSiteSystem object from a given site system name.
		/// </summary>
		/// <param name="eSiteSystemType">Site System Type.</param>
		/// <param name="sName">The name of the system for which you want to create role. </param>
		/// <returns>SMSSiteSystem object matching the given site system name.</returns>
		public SMSSiteSystem Create(SiteSystemTypes eSiteSystemType, string sName)
		{
			// Create the desired SMSSiteSystem object
			return new SMSSiteSystem(m_oSiteSettings,eSiteSystemType,sName);
		}

		/// <summary>
		/// Deletes a SMSSiteSystem object.
		/// </summary>
		/// <param name="oSiteSystem">SMSSiteSystem object to delete.</param>
		public void Delete (SMSSiteSystem oSiteSystem)
		{
			// The object's own Delete removes every SysResUse row with its NALPath, so the role
			// rows on that system go with it.
			oSiteSystem.Delete();
		}

		/// <summary>
		/// GetEnumerator implementation.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// A new list on every call gives a snapshot; a site system created later needs a new
			// enumeration to appear.
			ArrayList alSiteSystems = new ArrayList();
			// Filtering on RoleName "SMS Site System" returns one row per site system, so the role
			// rows of the same machine aren't listed again. The site code goes inside double
			// quotes in the WQL text.
			string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + m_oSiteSettings.SiteCode + "\" AND RoleName=\"SMS Site System\"";
			// The owner's context goes with the query.
			ManagementObjectCollection rResults = m_oSiteSettings.Connection.ExecuteQuery(sQuery,m_oSiteSettings.Context);
			foreach(ManagementObject oSiteSystem in rResults)
				alSiteSystems.Add(new SMSSiteSystem(m_oSiteSettings,oSiteSystem));
			return alSiteSystems.GetEnumerator();
		}
	}

	/// <summary>
	/// Represents a SMS site system.
	/// </summary>
	/// <example>
	/// <code>
	/// // Creates a SMSProvider object
	/// SMSProvider client = new SMSProvider("siteserver","sms_admin","password");
	/// 
	/// // Gets the site settings object for a given site
	/// SMSSiteSettings siteSettings = client.GetSiteSettings("HK");
	/// 
	/// // Gets the site system object 
	/// SMSSiteSystems siteSystems = siteSettings.SiteSystems;
	/// 
	/// // Creates a new site system
	/// SMSSiteSystem newSiteSystem = siteSystems.Create(SiteSystemTypes.WindowsNTServer,"SMSDP02");
	/// 
	/// // Sets the site system as a management point
	/// newSiteSystem.IsManagementPoint = true;
	/// 
	/// // Sets the site system as a reporting point
	/// newSiteSystem.IsReportingPoint = true;
	/// 
	/// // Enumerate all site systems objects
	/// foreach(SMSSiteSystem siteSystem in siteSystems)
	///		Console.WriteLine(siteSystem.DisplayName);
	///	</code>
	/// </example>
	public class SMSSiteSystem
	{
		/// <summary>
		/// Gets the owner site.
		/// </summary>
		public SMSSiteSettings OwnerSite
		{
			get
			{
				return m_oSiteSettings;
			}
		}

		/// <summary>
		/// Gets the site system type.
		/// </summary>
		public SiteSystemTypes SiteSystemType
		{
			get
			{
				return m_eType;
			}
		}

		/// <summary>
		/// Gets the Site Code on which the system is a site system.
		/// </summary>
		public string SiteCode
		{
			get
			{
				// Read from the owner each time rather than stored in the object.
				return m_oSiteSettings.SiteCode;
			}
		}

		/// <summary>
		/// Gets the site system WMI relative path.
		/// </summary>
		public string WMIRelPath
		{
			get
			{
				// Set once at construction, from the Put result or from the queried row's path,
				// and never updated afterwards.
				return m_sWMIRelPath;
			}
		}

		/// <summary>
		/// Gets the site system NAL path.
		/// </summary>
		public string NALPath
		{
			get
			{
				return m_sNALPath;
			}
		}

		/// <summary>
		/// Gets the site system displayed network name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				// For WindowsNTServer the first two characters of NetworkOSPath are dropped before
				// display; every other type shows the stored path unchanged. The path must then
				// hold at least two characters, or Substring throws.
				if (m_eType == SiteSystemTypes.WindowsNTServer)
					return m_sNetworkOSPath.Substring(2);
				else
					return m_sNetworkOSPath;
			}
		}

		/// <summary>
		/// Gets the site system machine name.
		/// </summary>
		public string MachineName
		{
			get
			{
				// Drops the first two characters for every type, then cuts at the first backslash:
				// a path whose remainder is "HOST\share" gives "HOST", and a remainder without a
				// backslash is returned whole.
				string sMachineName = m_sNetworkOSPath.Substring(2);
				if (sMachineName.IndexOf("\\") >= 0)
					sMachineName = sMachineName.Substring(0,sMachineName.IndexOf("\\"));
				return sMachineName;
			}
		}

		/// <summary>
		/// Site system type
		/// </summary>
		private SiteSystemTypes m_eType;

		/// <summary>
		/// Network OS Path
		/// </summary>
		private string m_sNetworkOSPath;

		/// <summary>
		/// Contains the site system WMI relative path
		/// </summary>
		private string m_sWMIRelPath;

		/// <summary>
		/// Contains the site system NAL path
		/// </summary>
		private string m_sNALPath;

		/// <summary>
		/// Contains a reference to the owner of the settings.
		/// </summary>
		private SMSSiteSettings m_oSiteSettings = null;

		/// <summary>
		/// Creates and saves a site system: SDKHelper builds the SysResUse instance with role name
		/// "SMS Site System", its two paths are read from that instance, and Put stores it.
		/// </summary>
		internal SMSSiteSystem(SMSSiteSettings oSiteSettings, SiteSystemTypes eSiteSystemType, string sName)
		{
			m_oSiteSettings = oSiteSettings;
			m_eType = eSiteSystemType;

			ManagementObject oSiteSystem = SDKHelper.CreateSysResUse(oSiteSettings,eSiteSystemType,sName,"SMS Site System");
			m_sNetworkOSPath = (string)oSiteSystem.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string)oSiteSystem.GetPropertyValue("NALPath");
			// Put stores the new row with the owner's context; its returned path is the only
			// source of the relative path for a newly created system.
			m_sWMIRelPath = oSiteSystem.Put(new PutOptions(m_oSiteSettings.Context)).RelativePath;
			// Commits through the owner only after the Put has succeeded.
			m_oSiteSettings.AutoCommit();
		}

		/// <summary>
		/// Wraps an existing row without writing anything; the type comes from the row's NALType
		/// text through SDKHelper.
		/// </summary>
		internal SMSSiteSystem(SMSSiteSettings oSiteSettings, ManagementObject oSiteSystem)
		{
			m_oSiteSettings = oSiteSettings;
			m_eType = SDKHelper.GetSiteSystemTypeFromString((string)oSiteSystem.GetPropertyValue("NALType"));
			m_sNetworkOSPath = (string)oSiteSystem.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string)oSiteSystem.GetPropertyValue("NALPath");
			m_sWMIRelPath = oSiteSystem.Path.RelativePath;
		}

		/// <summary>
		/// Deletes the SiteSystem role.
		/// </summary>
		public void Delete()
		{
			// Deletes the site system
			string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SiteCode + "\" AND NALPath=\""+ SDKHelper.EscapeWMIString(m_sNALPath) + "\"";
			// The query has no RoleName filter, so every row in the site that shares this NALPath
			// is deleted, the site system row and each role row alike. NALPath is escaped before
			// going into the quoted WQL literal.
			m_oSiteSettings.Connection.DeleteQueryResults(sQuery,m_oSiteSettings.Context);
			// Commits only after every matching row has been deleted.
			m_oSiteSettings.AutoCommit();
		}

		/// <summary>
		/// Creates an SMSDistributionPoint object if the System is a distribution point.
		/// Returns null if the System if not a distribution point.
		/// </summary>
		/// <value>
		/// An object of SMSDistributionPoint type if the System is a distribution point
		/// else return null.
		/// </value>
		public SMSDistributionPoint DistributionPoint
		{
			get
			{
				// Each role getter runs this query with a different RoleName, so every read costs
				// a provider round trip; the first matching row is wrapped and any further rows
				// are ignored.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SiteCode + "\" AND NALPath=\""+ SDKHelper.EscapeWMIString(m_sNALPath) + "\" AND RoleName=\"SMS Distribution Point\"";
				ManagementObjectCollection rResults = m_oSiteSettings.Connection.ExecuteQuery(sQuery,m_oSiteSettings.Context);
				foreach(ManagementObject oSysResUse in rResults)
					return new SMSDistributionPoint(m_oSiteSettings,oSysResUse);
				// Null means no distribution point row exists for this NALPath in the site.
				return null;
			}
		}

		/// <summary>
		/// Gets or sets whether the System is a distribution point.
		/// Setting it creates or deletes the distribution point role.
		/// </summary>
		/// <value>
		/// true if the System is a distribution point, else false.
		/// </value>
		public bool IsDistributionPoint
		{
			get
			{
				// Costs the same provider query as reading DistributionPoint.
				return (DistributionPoint != null);
			}
			set
			{
				// Reading the current role first makes the setter idempotent: setting true twice
				// adds no second role, and setting false on a system without the role does
				// nothing.
				SMSDistributionPoint oDP = DistributionPoint;
				if (value == true)
				{
					// The role is created only through this constructor call, which gets the site
					// system type and NetworkOSPath of this system; nothing else in the setter
					// writes.
					if (oDP==null)
						// SMSDistributionPoint object not yet created, let's create it !
						oDP = new SMSDistributionPoint(m_oSiteSettings,m_eType,m_sNetworkOSPath);
				}
				else
				{
					// Removal goes through the role object's own Delete.
					if(oDP != null)
						oDP.Delete();
				}
			}
		}

		/// <summary>
		/// Creates an SMSClientAccessPoint object if the System is a client access point.
		/// Returns null if the System if not a client access point.
		/// </summary>
		/// <value>
		/// An object of SMSClientAccessPoint type if the System is a client access point
		/// else return null.
		/// </value>
		public SMSClientAccessPoint ClientAccessPoint
		{
			get
			{
				// Same lookup as DistributionPoint, with RoleName "SMS Client Access Point"; only
				// the first row is wrapped.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SiteCode + "\" AND NALPath=\""+ SDKHelper.EscapeWMIString(m_sNALPath) + "\" AND RoleName=\"SMS Client Access Point\"";
				ManagementObjectCollection rResults = m_oSiteSettings.Connection.ExecuteQuery(sQuery,m_oSiteSettings.Context);
				foreach(ManagementObject oSysResUse in rResults)
					return new SMSClientAccessPoint(m_oSiteSettings,oSysResUse);
				return null;
			}
		}

		/// <summary>
		/// Gets or sets whether the System is a client access point.
		/// Setting it creates or deletes the client access point role.
		/// </summary>
		/// <value>
		/// true if the System is a client access point, else false.
		/// </value>
		public bool IsClientAccessPoint
		{
			get
			{
				return (ClientAccessPoint != null);
			}
			set
			{
				// Reads the current role first, so repeated sets with the same value change
				// nothing.
				SMSClientAccessPoint oCAP = ClientAccessPoint;
				if (value == true)
				{
					// The role is created only through this constructor call, which gets the
					// system's type and NetworkOSPath.
					if (oCAP==null)
						// SMSClientAccessPoint object not yet created, let's create it !
						oCAP = new SMSClientAccessPoint(m_oSiteSettings,m_eType,m_sNetworkOSPath);
				}
				else
				{
					if(oCAP != null)
						oCAP.Delete();
				}
			}
		}

		/// <summary>
		/// Creates an SMSServerLocatorPoint object if the System is a server locator point.
		/// Returns null if the System if not a server locator point.
		/// </summary>
		/// <value>
		/// An object of SMSServerLocatorPoint type if the System is a server locator point
		/// else return null.
		/// </value>
		public SMSServerLocatorPoint ServerLocatorPoint
		{
			get
			{
				// Same lookup with RoleName "SMS Server Locator Point"; only the first matching
				// row is wrapped.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SiteCode + "\" AND NALPath=\""+ SDKHelper.EscapeWMIString(m_sNALPath) + "\" AND RoleName=\"SMS Server Locator Point\"";
				ManagementObjectCollection rResults = m_oSiteSettings.Connection.ExecuteQuery(sQuery,m_oSiteSettings.Context);
				foreach(ManagementObject oSysResUse in rResults)
					return new SMSServerLocatorPoint(m_oSiteSettings,oSysResUse);
				return null;
			}
		}

		/// <summary>
		/// Gets or sets whether the System is a server locator point.
		/// Setting it creates or deletes the server locator point role.
		/// </summary>
		/// <value>
		/// true if the System is a server locator point, else false.
		/// </value>
		public bool IsServerLocatorPoint
		{
			get
			{
				return (ServerLocatorPoint != null);
			}
			set
			{
				// Looks up the current role first, so nothing is created twice or deleted when
				// absent.
				SMSServerLocatorPoint oSLP = ServerLocatorPoint;
				if (value == true)
				{
					// Unlike the distribution and client access point constructors, this one gets
					// no site system type, only the network path.
					if (oSLP == null)
						oSLP = new SMSServerLocatorPoint(m_oSiteSettings,m_sNetworkOSPath);
				}
				else
				{
					if(oSLP != null)
						oSLP.Delete();
				}
			}
		}

		/// <summary>
		/// Creates an SMSManagementPoint object if the System if a management point.
		/// Returns null if the System if not a management point.
		/// </summary>
		/// <value>
		/// An object of SMSManagementPoint type if the System if a management point
		/// else return null.
		/// </value>
		public SMSManagementPoint ManagementPoint
		{
			get
			{
				// Same lookup with RoleName "SMS Management Point"; only the first matching row is
				// wrapped.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SiteCode + "\" AND NALPath=\""+ SDKHelper.EscapeWMIString(m_sNALPath) + "\" AND RoleName=\"SMS Management Point\"";
				ManagementObjectCollection rResults = m_oSiteSettings.Connection.ExecuteQuery(sQuery,m_oSiteSettings.Context);
				foreach(ManagementObject oSysResUse in rResults)
					return new SMSManagementPoint(m_oSiteSettings,oSysResUse);
				return null;
			}
		}

		/// <summary>
		/// Gets or sets whether the System is a management point.
		/// Setting it creates or deletes the management point role.
		/// </summary>
		/// <value>
		/// true if the System is a management point, else false.
		/// </value>
		public bool IsManagementPoint
		{
			get
			{
				return (ManagementPoint != null);
			}
			set
			{
				// Looks up the current role first, so setting the value it already has is a no-op.
				SMSManagementPoint oMP = ManagementPoint;
				if (value == true)
				{
					// The role is created only through this constructor call, given the owner and
					// NetworkOSPath.
					if (oMP == null)
						oMP = new SMSManagementPoint(m_oSiteSettings,m_sNetworkOSPath);
				}
				else
				{
					if(oMP != null)
						oMP.Delete();
				}
			}
		}

		/// <summary>
		/// Creates an SMSReportingPoint object if the System is a reporting point.
		/// Returns null if the System if not a reporting point.
		/// </summary>
		/// <value>
		/// An object of SMSReportingPoint type if the System is a reporting point
		/// else return null.
		/// </value>
		public SMSReportingPoint ReportingPoint
		{
			get
			{
				// Same lookup with RoleName "SMS Reporting Point"; only the first matching row is
				// wrapped.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SiteCode + "\" AND NALPath=\""+ SDKHelper.EscapeWMIString(m_sNALPath) + "\" AND RoleName=\"SMS Reporting Point\"";
				ManagementObjectCollection rResults = m_oSiteSettings.Connection.ExecuteQuery(sQuery,m_oSiteSettings.Context);
				foreach(ManagementObject oSysResUse in rResults)
					return new SMSReportingPoint(m_oSiteSettings,oSysResUse);
				return null;
			}
		}

		/// <summary>
		/// Gets or sets whether the System is a reporting point.
		/// Setting it creates or deletes the reporting point role.
		/// </summary>
		/// <value>
		/// true if the System is a reporting point, else false.
		/// </value>
		public bool IsReportingPoint
		{
			get
			{
				return (ReportingPoint != null);
			}
			set
			{
				// Looks up the current role first, so repeated sets with the same value change
				// nothing.
				SMSReportingPoint oRP = ReportingPoint;
				if (value == true)
				{
					// The role is created only through this constructor call, given the owner and
					// NetworkOSPath.
					if (oRP == null)
						oRP = new SMSReportingPoint(m_oSiteSettings,m_sNetworkOSPath);
				}
				else
				{
					if(oRP != null)
						oRP.Delete();
				}
			}
		}

	}

	/// <summary>
	/// Manages a SMS site hierarchy. Instantiates objects.
	/// </summary>
	/// <remarks>
	/// For an overview and getting started guide for the SMS WMI classes, see 
	/// SMS Wmi Provider Overview.
	/// </remarks>
	/// <example>
	/// <code>
	/// SMSProvider client = new SMSProvider("siteserver","sms_admin","password");
	/// 
	/// // Gets the site settings object for a given site
	/// SMSSiteSettings siteSettings = client.GetSiteSettings("HK");
	/// 
	/// // Inspects each client (string) on the site
	/// foreach (SMSClient item in siteSettings.Clients)
	/// {
	///		// Write SMSClient.SystemName property
	///		Console.WriteLine(item.SystemName);
	/// }
	///	</code>
	/// </example>
	public class SMSProvider
	{
		/// <summary>
		/// Contains the default name of the application.
		/// </summary>
		private const string c_sDefaultApplicationName = "SMS Automation Framework";
		/// <summary>
		/// Contains the Site Server name
		/// </summary>
		private string m_sSiteServer;
		/// <summary>
		/// Contains the Site Server's SMSProvider name
		/// </summary>
		private string m_sProviderMachine;
		/// <summary>
		/// Contains the Site Code
		/// </summary>
		private string m_sSiteCode;

		/// <summary>
		/// Gets a reference to the connection.
		/// </summary>
		public WMIConnection Connection
		{
			// Set by Connect, which both constructors call, so a constructed provider always has a
			// connection.
			get{ return m_oWMIConnection; }
		}

		/// <summary>
		/// Gets a reference to the visual automation context
		/// </summary>
		public ManagementNamedValueCollection Context
		{
			// Holds ApplicationName and MachineName; callers pass it to queries, gets, puts and
			// deletes.
			get{ return m_oWMIContext; }
		}

// PUBLIC PROPERTIES

		/// <summary>
		/// Gets the Site Server name.
		/// read-only property 
		/// </summary>
		public string SiteServer
		{
			// Upper-cased, and "." has already been replaced by the local machine name.
			get{ return m_sSiteServer; }
		}

		/// <summary>
		/// Gets the Site Server's SMSProvider name.
		/// read-only property 
		/// </summary>
		public string ProviderMachine
		{
			// Taken from the first SMS_ProviderLocation row found during Connect; it isn't set
			// when the server reports no row.
			get{ return m_sProviderMachine; }
		}

		/// <summary>
		/// Gets the Site Code.
		/// read-only property 
		/// </summary>
		public string SiteCode
		{
			// Comes from the same row as ProviderMachine; GetSiteSettings() without arguments uses
			// it.
			get{ return m_sSiteCode; }
		}

		/// <summary>
		/// Gets a SMSPackages object to access the package collection.
		/// </summary>
		public SMSPackages Packages
		{
			// Every container object is replaced on each Connect, so references taken before a
			// reconnect still point at the earlier ones.
			get{ return m_oPackages; }
		}

		/// <summary>
		/// Gets a SMSCollections object to access the collection collection.
		/// </summary>
		public SMSCollections Collections
		{
			get{ return m_oCollections; }
		}

		/// <summary>
		/// Gets a SMSAdvertisements object to access the advertisement collection.
		/// </summary>
		public SMSAdvertisements Advertisements
		{
			get{ return m_oAdvertisements; }
		}

		/// <summary>
		/// Gets a SMSMeteringRules object to access the metering rule collection.
		/// </summary>
		public SMSMeteringRules MeteringRules
		{
			get{ return m_oMeteringRules; }
		}

		/// <summary>
		/// Gets a SMSReports object to access the report collection.
		/// </summary>
		public SMSReports Reports
		{
			get{ return m_oReports; }
		}

		/// <summary>
		/// Gets a SMSDashboards object to access the dashboard collection.
		/// </summary>
		public SMSDashboards Dashboards
		{
			get{ return m_oDashboards; }
		}

		/// <summary>
		/// Gets a SMSQueries object to access the query collection.
		/// </summary>
		public SMSQueries Queries
		{
			get{ return m_oQueries; }
		}

		/// <summary>
		/// Gets a SMSSecurity object to access the security manager.
		/// </summary>
		public SMSSecurityManager Security
		{
			get{ return m_oSecurity; }
		}

		/// <summary>
		/// Handle to the SMS SDK WMI connection
		/// </summary>
		private WMIConnection m_oWMIConnection = null;
		/// <summary>
		/// Handle to the SMS visual automation SDK context
		/// </summary>
		/// <remarks>
		/// Minimum is a non null collection containing an ApplicationName property.
		/// </remarks>
		private ManagementNamedValueCollection m_oWMIContext = null;

		/// <summary>
		/// Handle to the SMS packages object collection
		/// </summary>
		private SMSPackages m_oPackages = null;
		/// <summary>
		/// Handle to the SMS collections object collection
		/// </summary>
		private SMSCollections m_oCollections = null;
		/// <summary>
		/// Handle to the SMS advertisements object collection
		/// </summary>
		private SMSAdvertisements m_oAdvertisements = null;
		/// <summary>
		/// Handle to the SMS metering rules object collection
		/// </summary>
		private SMSMeteringRules m_oMeteringRules = null;

		/// <summary>
		/// Handle to the SMS reports object collection
		/// </summary>
		private SMSReports m_oReports = null;
		/// <summary>
		/// Handle to the SMS dashboards object collection
		/// </summary>
		private SMSDashboards m_oDashboards = null;
		/// <summary>
		/// Handle to the SMS queries object collection
		/// </summary>
		private SMSQueries m_oQueries = null;
		/// <summary>
		/// Handle to the SMS security object collection
		/// </summary>
		private SMSSecurityManager m_oSecurity = null;

		/// <summary>
		/// Creates a SMSProvider object with a given application name, connecting to a central site server.
		/// </summary>
		/// <param name="sSiteServer">Central site server to connect to.</param>
		/// <param name="sWMIUsername">The username to connect to the WMI SMS Namespace.</param>
		/// <param name="sWMIPassword">The password to connect to the WMI SMS Namespace.</param>
		/// <param name="sAppName">Currently displayed and logged as the application name.</param>
		public SMSProvider(string sSiteServer, string sWMIUsername, string sWMIPassword, string sAppName)
		{
			// All connection work happens in Connect, so a failure there surfaces from this
			// constructor.
			Connect(sSiteServer,sWMIUsername,sWMIPassword,sAppName);
		}

		/// <summary>
		/// Creates a SMSProvider object with a default application name, connecting to a central site server.
		/// </summary>
		/// <param name="sSiteServer">Central site server to connect to.</param>
		/// <param name="sWMIUsername">The username to connect to the WMI SMS Namespace.</param>
		/// <param name="sWMIPassword">The password to connect to the WMI SMS Namespace.</param>
		public SMSProvider(string sSiteServer, string sWMIUsername, string sWMIPassword)
		{
			// Goes through the three-argument Connect, which supplies the default application
			// name.
			Connect(sSiteServer,sWMIUsername,sWMIPassword);
		}

		/// <summary>
		/// Connects the SMS SDK object model to a central site server.
		/// </summary>
		/// <param name="sSiteServer">Central site server to connect to.</param>
		/// <param name="sWMIUsername">The username to connect to the WMI SMS Namespace.</param>
		/// <param name="sWMIPassword">The password to connect to the WMI SMS Namespace.</param>
		public void Connect(string sSiteServer, string sWMIUsername, string sWMIPassword)
		{
			// The default application name is the constant c_sDefaultApplicationName.
			Connect(sSiteServer,sWMIUsername,sWMIPassword,c_sDefaultApplicationName);
		}

		/// <summary>
		/// Connects the SMS SDK object model to a central site server.
		/// </summary>
		/// <param name="sSiteServer">Central site server to connect to.</param>
		/// <param name="sWMIUsername">The username to connect to the WMI SMS Namespace.</param>
		/// <param name="sWMIPassword">The password to connect to the WMI SMS Namespace.</param>
		/// <param name="sAppName">Currently displayed and logged as the application name.</param>
		public void Connect(string sSiteServer, string sWMIUsername, string sWMIPassword, string sAppName)
		{
			// Change local machine references to its real name.
			if (sSiteServer == ".")
				sSiteServer = System.Environment.MachineName;

			// Stored upper-cased and used to build the server namespace path; with "." replaced
			// first, that path names the machine, so WMIConnection can tell a local connection.
			m_sSiteServer = sSiteServer.ToUpper();

			// Connects to the SMS _SERVER namespace
			WMIConnection oSMSServerConnection = null;
			// This first connection, to root\sms on the site server, only serves to find the
			// provider and is not kept.
			oSMSServerConnection = new WMIConnection("\\\\" + m_sSiteServer + "\\root\\sms",sWMIUsername,sWMIPassword);

			// Queries the SMS_ProviderLocation class to find the machine where the SMS Provider is located.
			ManagementObjectCollection rResults = oSMSServerConnection.ExecuteQuery("SELECT * FROM SMS_ProviderLocation WHERE ProviderForLocalSite=\"TRUE\"");
			// Only the first row counts, because the loop breaks at once; with no row, the
			// provider machine and site code keep their earlier values, which are null on a first
			// connect.
			foreach(ManagementObject oProvider in rResults)
			{
				// Gets the machine where the SMS Provider is located
				m_sProviderMachine = oProvider.GetPropertyValue("Machine").ToString();
				// Gets the site code of the central site
				m_sSiteCode = oProvider.GetPropertyValue("SiteCode").ToString();
				break;
			}

			// Connects to the SMS Provider.
			m_oWMIConnection = new WMIConnection("\\\\" + m_sProviderMachine + "\\root\\sms\\site_" + m_sSiteCode, sWMIUsername, sWMIPassword);
			// Establish the context to connect to the SMS Provider.
			m_oWMIContext = new ManagementNamedValueCollection();
			// The application name given by the caller or the default goes into the context that
			// later calls pass along.
			m_oWMIContext.Add("ApplicationName",sAppName);
			// MachineName is the local computer's name, not the provider's.
			m_oWMIContext.Add("MachineName",System.Environment.MachineName);

			// Create container objects
			m_oPackages = new SMSPackages(this);
			// The containers are built after the connection and context are assigned, so both are
			// set when their constructors run.
			m_oCollections = new SMSCollections(this);
			m_oAdvertisements = new SMSAdvertisements(this);
			m_oMeteringRules = new SMSMeteringRules(this);
			m_oReports = new SMSReports(this);
			m_oDashboards = new SMSDashboards(this);
			m_oQueries = new SMSQueries(this);
			m_oSecurity = new SMSSecurityManager(this);
		}

		/// <summary>
		/// Creates a SMSSiteSettings object from a given site code
		/// </summary>
		/// <param name="sSiteCode">
		/// Site code of the desired site settings.
		/// </param>
		/// <returns>
		/// SMSSiteSettings object of the desired site.
		/// </returns>
		public SMSSiteSettings GetSiteSettings(string sSiteCode)
		{
			// Gets the desired SMSSiteSettings object from the SMSProvider object
			return new SMSSiteSettings(this,sSiteCode);
		}

		/// <summary>
		/// Creates a SMSSiteSettings object from the default site code
		/// </summary>
		/// <returns>
		/// SMSSiteSettings object of the desired site.
		/// </returns>
		/// <example><code>
		/// // Gets the Site Settings object
		/// SMSSiteSettings siteSettings = client.GetSiteSettings();
		/// </code></example>
		public SMSSiteSettings GetSiteSettings()
		{
			// Gets the desired SMSSiteSettings object from the SMSProvider object
			return GetSiteSettings(m_sSiteCode);
		}
	}

	/// <summary>
	/// Cannot be instantiated.
	/// </summary>
	public class SMSSoftwareConversionRules: IEnumerable
	{
		/// <summary>
		/// Contains a reference to the owner of the settings.
		/// </summary>
		private SMSProvider m_oProvider = null;

		internal SMSSoftwareConversionRules(SMSProvider oProvider)
		{
			// Only the provider is kept; each Get and enumeration queries it afresh.
			m_oProvider = oProvider;
		}

		/// <summary>
		/// Creates a SMSSoftwareConversionRule object from a given type, display and inventoried name.
		/// </summary>
		/// <param name="eRuleType">Rule type.</param>
		/// <param name="sDisplayName">Rule display conversion.</param>
		/// <param name="sInventoriedName">Rule inventoried name.</param>
		/// <returns>SMSSoftwareConversionRule object matching the given type, display and inventoried name.</returns>
		public SMSSoftwareConversionRule Create(ConversionRuleTypes eRuleType, string sDisplayName, string sInventoriedName)
		{
			// return the desired SMSSoftwareConversionRule object
			return new SMSSoftwareConversionRule(m_oProvider,eRuleType,sDisplayName,sInventoriedName);
		}

		/// <summary>
		/// Gets a SMSSoftwareConversionRule object from a given type, display and inventoried name.
		/// </summary>
		/// <param name="eRuleType">Rule type.</param>
		/// <param name="sDisplayName">Rule display conversion.</param>
		/// <param name="sInventoriedName">Rule inventoried name.</param>
		/// <returns>SMSSoftwareConversionRule object matching the given type, display and inventoried name.</returns>
		public SMSSoftwareConversionRule Get(ConversionRuleTypes eRuleType, string sDisplayName, string sInventoriedName)
		{
			// Manufacturer maps to "Manufacturer"; every other value, including an out-of-range
			// cast, maps to "Product".
			string sConversionType = (eRuleType==ConversionRuleTypes.Manufacturer) ? "Manufacturer" : "Product";

			// Both names go through EscapeQueryValue, and a match needs type, display name and
			// inventoried name all equal; a null name is searched as empty text.
			string sQuery = "SELECT * FROM SMS_SoftwareConversionRules WHERE ConvertType=\"" + sConversionType + "\" AND NewName=\"" + SMSSoftwareConversionRule.EscapeQueryValue(sDisplayName) + "\"  AND OriginalName=\"" + SMSSoftwareConversionRule.EscapeQueryValue(sInventoriedName) + "\"";
			// Runs without the provider context, unlike the site system queries.
			ManagementObjectCollection rResults = m_oProvider.Connection.ExecuteQuery(sQuery);
			// Returns the first match; null means no such rule exists.
			foreach(ManagementObject oRule in rResults)
				return new SMSSoftwareConversionRule(m_oProvider,oRule);
			return null;
		}

		/// <summary>
		/// Deletes a SMSSoftwareConversionRule object.
		/// </summary>
		/// <param name="oRule">SMSSoftwareConversionRule object to delete.</param>
		public void Delete (SMSSoftwareConversionRule oRule)
		{
			// Deletion goes through the rule's own Delete, keyed by its RuleId.
			oRule.Delete();
		}

		/// <summary>
		/// GetEnumerator implementation.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// A snapshot of every rule of both types, built anew on each call.
			ArrayList alRules = new ArrayList();
			string sQuery = "SELECT * FROM SMS_SoftwareConversionRules";
			ManagementObjectCollection rResults = m_oProvider.Connection.ExecuteQuery(sQuery);
			foreach(ManagementObject oRule in rResults)
				alRules.Add(new SMSSoftwareConversionRule(m_oProvider,oRule));
			return alRules.GetEnumerator();
		}
	}

	/// <summary>
	/// Represents a software conversion rule.
	/// </summary>
	public class SMSSoftwareConversionRule 
	{
		/// <summary>
		/// Rule type.
		/// </summary>
		public ConversionRuleTypes ConversionType;

		/// <summary>
		/// Rule display name.
		/// </summary>
		public string DisplayName;

		/// <summary>
		/// Rule inventoried name.
		/// </summary>
		public string InventoriedName;

		/// <summary>
		/// Contains a reference to the owner of the settings.
		/// </summary>
		private SMSProvider m_oProvider = null;
		/// <summary>
		/// Contains the Software Conversion Rule id
		/// </summary>
		private uint m_uiRuleID = 0;

		/// <summary>
		/// Find-or-create: an existing rule with the same type and both names is loaded instead of
		/// a duplicate being added, so creating the same values twice yields two objects for one
		/// stored rule.
		/// </summary>
		internal SMSSoftwareConversionRule(SMSProvider oProvider, ConversionRuleTypes eRuleType, string sDisplayName, string sInventoriedName)
		{
			m_oProvider = oProvider;

			// Same type-to-text mapping as in Get: Manufacturer or, for anything else, Product.
			string sConversionType = (eRuleType==ConversionRuleTypes.Manufacturer) ? "Manufacturer" : "Product";

			// Check if the rule is not already defined
			string sQuery = "SELECT * FROM SMS_SoftwareConversionRules WHERE ConvertType=\"" + sConversionType + "\" AND NewName=\"" + EscapeQueryValue(sDisplayName) + "\"  AND OriginalName=\"" + EscapeQueryValue(sInventoriedName) + "\"";
			ManagementObjectCollection rResults = m_oProvider.Connection.ExecuteQuery(sQuery);
			foreach(ManagementObject oRule in rResults)
			{
				// Load copies RuleId and both names from the match, and the constructor returns
				// before any instance is created.
				Load(oRule);
				return;
			}

			// Create newly created SoftwareConversionRule object
			ManagementObject oNewRule = m_oProvider.Connection.CreateInstance("SMS_SoftwareConversionRules");
			// ConvertType, NewName and OriginalName are the same three properties the lookup above
			// matched on.
			oNewRule.SetPropertyValue("ConvertType",sConversionType);
			// NewName holds the display name and OriginalName the inventoried name; Load reads
			// them back with the same mapping.
			oNewRule.SetPropertyValue("NewName",sDisplayName);
			oNewRule.SetPropertyValue("OriginalName",sInventoriedName);
			// Save the new object
			string sNewRulePath = oNewRule.Put(new PutOptions(m_oProvider.Context)).RelativePath;
			// Bind to the newly created object
			oNewRule = m_oProvider.Connection.GetObject(sNewRulePath,m_oProvider.Context);

			// The object is fetched again from the path Put returned before loading, so RuleId
			// comes from the stored rule, not from the local instance built by CreateInstance.
			Load(oNewRule);
		}

		internal SMSSoftwareConversionRule(SMSProvider oProvider, ManagementObject oRule)
		{
			m_oProvider = oProvider;
			// Wraps a row returned by a query; nothing is written.
			Load(oRule);
		}

		/// <summary>
		/// Escapes a value to be placed between double quotes inside a WQL query.
		/// </summary>
		internal static string EscapeQueryValue(string sValue)
		{
			// Doubles backslashes first, then prefixes quotes with a backslash; the other order
			// would double the backslash added before each quote. For example a"b\c becomes
			// a\"b\\c, and null becomes an empty string.
			return (sValue == null) ? "" : sValue.Replace("\\","\\\\").Replace("\"","\\\"");
		}

		private void Load(ManagementObject oRule)
		{
			// RuleId is unboxed directly to uint, so the property must arrive as an unsigned
			// 32-bit value or the cast throws.
			m_uiRuleID = (uint)oRule.GetPropertyValue("RuleId");
			this.DisplayName = (string)oRule.GetPropertyValue("NewName");
			this.InventoriedName = (string)oRule.GetPropertyValue("OriginalName");
			// Compared in lower case, so any casing of "manufacturer" maps to Manufacturer and
			// every other value becomes Product; a missing ConvertType makes ToLower throw.
			switch(((string)oRule.GetPropertyValue("ConvertType")).ToLower())
			{
				case "manufacturer" : this.ConversionType = ConversionRuleTypes.Manufacturer; break;
				default : this.ConversionType = ConversionRuleTypes.Product; break;
			}
		}
		/// <summary>
		/// Saves settings.
		/// </summary>
		public void Save()
		{
			// Re-reads the stored rule by RuleId, then overwrites all three properties from the
			// public fields, so whatever the fields hold at this point is what gets saved.
			ManagementObject oRule = m_oProvider.Connection.GetObject("SMS_SoftwareConversionRules.RuleId=" + this.m_uiRuleID,m_oProvider.Context);
			string sConversionType = (this.ConversionType==ConversionRuleTypes.Manufacturer) ? "Manufacturer" : "Product";
			oRule.SetPropertyValue("ConvertType",sConversionType);
			oRule.SetPropertyValue("NewName",this.DisplayName);
			oRule.SetPropertyValue("OriginalName",this.InventoriedName);
			// Put writes the rule back with the provider context.
			oRule.Put(new PutOptions(m_oProvider.Context));
		}

		/// <summary>
		/// Deletes the rule.
		/// </summary>
		public void Delete()
		{
			// Deletes by key path; the object keeps its RuleId, which no longer names a stored
			// rule, so a later Save has nothing to fetch.
			string sPath = "SMS_SoftwareConversionRules.RuleId=" + this.m_uiRuleID;
			m_oProvider.Connection.DeleteObject(sPath,m_oProvider.Context);
		}
	}
}

namespace Microsoft.SystemsManagementServer.Automation
{
	public enum AccessAccountRights
	{
		NoAccess		= 0,
		Read			= 101,
		Change			= 383,
		FullControl		= 511
	}
	public enum AccessAccountTypes
	{
		User = 0,
		Group = 1
	}
	public enum AddressTypes
	{
		Standard = 0,
		AsynchronousRAS = 1,
		ISDNRAS = 2,
		X25RAS = 3,
		SNARAS = 4,
		Courier = 5
	}
	/// <summary>
	/// No member has the value 0, so a field of this type left at its default holds a value that
	/// matches no member.
	/// </summary>
	public enum AdvertisementPriorities
	{
		High = 1,
		Normal = 2,
		Low = 3
	}
	public enum ClientTypes
	{
		Legacy = 0,
		Advanced = 1,
		Device = 2
	}
	public enum CollectionRefreshTypes
	{
		Manual = 1,
		Periodic = 2
	}
	public enum CompressionLevels
	{
		Low = 0,
		High = 1,
		Automatic = 2
	}
	/// <summary>
	/// The conversion rule classes test only for Manufacturer; Product and any other cast value are
	/// written as "Product".
	/// </summary>
	public enum ConversionRuleTypes
	{
		Manufacturer = 0,
		Product = 1
	}
	public enum CountdownSoundSettings
	{
		DontPlayCountdownSounds = 0,
		OnlyPlayWhenCountdownBeginsAndEnds = 1,
		PlayRepeatedlyDuringCountdown = 2
	}
	public enum DefaultMPTypes
	{
		None = 0,
		MPServer = 1,
		NLB = 2
	}
	public enum DriveModes
	{
		UNC = 0,
		MappedDrive = 1
	}
	public enum IntervalTypes
	{
		Minutes = 0,
		Hours = 1,
		Days = 2
	}
	public enum LocalDPOptions
	{
		RunFromDistributionPoint = 0,
		DownloadFromDistributionPoint = 1
	}
	public enum NetworkDiscoveryTypes
	{
		Topology = 0,
		TopologyAndClient = 1,
		TopologyClientAndClientOS = 2
	}
	/// <summary>
	/// Numbering starts at 1, so the default value 0 matches no member.
	/// </summary>
	public enum PackagePriorityLevels
	{
		High = 1,
		Medium = 2,
		Low = 3
	}
	public enum PackageShareTypes
	{
		CommonShare = 1,
		CustomShare = 2
	}
	public enum PlaySoundOptions
	{
		Off = 0,
		RepeatedlyDuringSession = 1,
		WhenSessionBeginsAndEnds = 2
	}
	public enum ProgramAfterRunningFlags
	{
		NoAction = 0,
		SMSReboots = 1,
		ProgramReboots = 2,
		SMSLogsOff = 3
	}
	public enum ProgramRunAssignments
	{
		RunOnce = 0,
		RunForEveryUser = 1
	}
	public enum ProgramRunModes
	{
		Normal = 0,
		Minimized = 1,
		Maximized = 2,
		Hidden = 3
	}
	public enum PushInstallationClientTypes
	{
		LegacyClient = 0,
		AdvancedClient = 1,
		PlatformDependent = 2
	}

	public enum RemoteAssistanceAccessLevels
	{
		None =         	0,
		RemoteViewing =	1,
		FullControl = 	2
	}
	public enum RemoteControlAccessLevels
	{
		None = 0,
		Limited = 1,
		Full = 2
	}
	public enum RemoteDPOptions
	{
		RunFromDistributionPoint = 0,
		DownloadFromDistributionPoint = 1,
		DoNotRun = 2
	}
	public enum SecurityModes
	{
		Standard = 0,
		Advanced = 1
	}
	public enum SecurityObjectKeys
	{
		Collections = 1,
		Packages = 2,
		Advertisements = 3,
		StatusMessages = 4,
		Sites = 6,
		Queries = 7,
		Reports = 8,
		MeteringRules = 9,
		SoftwareUpdates = 10
	}
	public enum SiteStatusValues
	{
		Active = 1,
		Pending = 2,
		Failed = 3,
		Deleted = 4,
		Upgrade = 5
	}
	public enum SiteSystemTypes
	{
		WindowsNTServer = 0,
		WindowsNTShare = 1,
		NetWareServer = 2,
		File = 3
	}
	public enum SiteTypes
	{
		SecondarySite = 1,
		PrimarySite = 2
	}
	public enum StatusReportingLevels
	{
		None = 0,
		ErrorMilestones = 1,
		ErrorAndWarningMilestones = 2,
		AllMilestones = 3,
		AllMilestonesAndAllDetails = 4
	}
	public enum TransferProtocols
	{
		HTTP = 0,
		HTTPS = 1
	}
	public enum UserRequirementsFlags
	{
		RunWhetherLoggedOnOrOff = 0,
		OnlyRunWhenUserLoggedOn = 1,
		OnlyRunWhenUserLoggedOff = 2
	}
	public enum VisualIndicatorTypes
	{
		None = 0,
		IconOnTaskbar = 1,
		Desktop = 2
	}
	public enum WeekDays
	{
		Sunday = 1,
		Monday = 2,
		Tuesday = 3,
		Wednesday = 4,
		Thursday = 5,
		Friday = 6,
		Saturday = 7
	}
	public enum WeekOrders
	{
		Last = 0,
		First = 1,
		Second = 2,
		Third = 3,
		Fourth = 4
	}
}

namespace Microsoft.SystemsManagementServer.Automation
{
	/// <summary>
	/// Used to handle already exists error.
	/// </summary>
	public class AlreadyExistsException : System.Exception 
	{
		/// <summary>
		/// AlreadyExistsException constructor.
		/// </summary>
		/// <param name="sMessage">Message associated to the exception.</param>
		/// <param name="innerException">Inner exception</param>
		public AlreadyExistsException(string sMessage, System.Exception innerException) : base(sMessage,innerException) {}

		/// <summary>
		/// AlreadyExistsException constructor.
		/// </summary>
		/// <param name="sMessage">Message associated to the exception.</param>
		public AlreadyExistsException(string sMessage) : base(sMessage) {}

		/// <summary>
		/// AlreadyExistsException constructor.
		/// </summary>
		public AlreadyExistsException() {}
	}

	/// <summary>
	/// Wraps a connection to a WMI namespace.
	/// </summary>
	public class WMIConnection
	{
		/// <summary>
		/// Gets the management scope of the connection.
		/// </summary>
		public ManagementScope Scope
		{
			// Set by whichever Connect overload ran; every constructor calls one, so a constructed
			// connection always has a scope.
			get{ return m_oScope; }
		}

		/// <summary>
		/// Gets the connected namespace.
		/// </summary>
		public string NameSpace
		{
			// Recorded only after the scope has connected successfully.
			get{ return m_sNameSpace; }
		}

		/// <summary>
		/// Contains the management scope
		/// </summary>
		private ManagementScope m_oScope = null;
		/// <summary>
		/// Contains the connected namespace
		/// </summary>
		private string m_sNameSpace = "";

		/// <summary>
		/// Connects to a namespace with given connection options.
		/// </summary>
		/// <param name="sNameSpace">Namespace to connect to.</param>
		/// <param name="oOptions">Connection options.</param>
		public WMIConnection(string sNameSpace, ConnectionOptions oOptions)
		{
			// Connects at once, so a bad namespace or bad options fail in the constructor.
			Connect(sNameSpace,oOptions);
		}

		/// <summary>
		/// Connects to a namespace with given credentials.
		/// </summary>
		/// <param name="sNameSpace">Namespace to connect to.</param>
		/// <param name="sUserName">The username to connect with.</param>
		/// <param name="sPassWord">The password to connect with.</param>
		public WMIConnection(string sNameSpace, string sUserName, string sPassWord)
		{
			Connect(sNameSpace,sUserName,sPassWord);
		}

		/// <summary>
		/// Connects to a namespace with the permissions of the current user.
		/// </summary>
		/// <param name="sNameSpace">Namespace to connect to.</param>
		public WMIConnection(string sNameSpace)
		{
			Connect(sNameSpace);
		}

		/// <summary>
		/// Connects to a namespace with given connection options.
		/// </summary>
		public void Connect(string sNameSpace, ConnectionOptions oOptions)
		{
			// ManagementScope.Connect connects immediately, so a wrong namespace or bad options
			// throw here rather than on the first query.
			m_oScope = new ManagementScope(sNameSpace,oOptions);
			m_oScope.Connect();
			// The namespace is recorded only once the connection has succeeded.
			m_sNameSpace = sNameSpace;
		}

		/// <summary>
		/// Connects to a namespace with given credentials.
		/// The credentials are not used when the namespace is on the local machine.
		/// </summary>
		public void Connect(string sNameSpace, string sUserName, string sPassWord)
		{
			ConnectionOptions oOptions = new ConnectionOptions();
			// WMI refuses credentials on local connections, so they are set only when the
			// upper-cased namespace doesn't start with two backslashes, the machine name and a
			// backslash: on machine HOST, "\\host\root\sms" matches and connects as the current
			// user, while a namespace naming another machine gets the credentials.
			if (!sNameSpace.ToUpper().StartsWith("\\\\" + System.Environment.MachineName.ToUpper() + "\\"))
			{
				oOptions.Username = sUserName;
				oOptions.Password = sPassWord;
			}
			m_oScope = new ManagementScope(sNameSpace,oOptions);
			// Connects at once, so bad credentials or an unreachable machine fail here.
			m_oScope.Connect();
			m_sNameSpace = sNameSpace;
		}

		/// <summary>
		/// Connects to a namespace with the permissions of the current user.
		/// </summary>
		public void Connect(string sNameSpace)
		{
			// Uses default connection options, so the current user's identity applies.
			m_oScope = new ManagementScope(sNameSpace);
			m_oScope.Connect();
			m_sNameSpace = sNameSpace;
		}

		/// <summary>
		/// Gets an object from its path.
		/// </summary>
		public ManagementObject GetObject(string sPath, ObjectGetOptions oOptions)
		{
			// Get fetches the object immediately, so a path that names no object throws here.
			ManagementObject oObject = new ManagementObject(m_oScope,new ManagementPath(sPath),oOptions);
			oObject.Get();
			return oObject;
		}

		/// <summary>
		/// Gets an object from its path within a given context.
		/// </summary>
		public ManagementObject GetObject(string sPath, ManagementNamedValueCollection oContext)
		{
			// Wraps the context in ObjectGetOptions, so the provider receives it with the get.
			return GetObject(sPath,new ObjectGetOptions(oContext));
		}

		/// <summary>
		/// Gets an object from its path.
		/// </summary>
		public ManagementObject GetObject(string sPath)
		{
			return GetObject(sPath,new ObjectGetOptions());
		}

		/// <summary>
		/// Gets a class from its name.
		/// </summary>
		public ManagementClass GetClass(string sClassName, ObjectGetOptions oOptions)
		{
			// Unlike GetObject, nothing is fetched here; a ManagementClass binds to its class only
			// when a member is first used.
			ManagementClass oClass = new ManagementClass(m_oScope,new ManagementPath(sClassName),oOptions);
			return oClass;
		}

		/// <summary>
		/// Gets a class from its name within a given context.
		/// </summary>
		public ManagementClass GetClass(string sClassName, ManagementNamedValueCollection oContext)
		{
			return GetClass(sClassName,new ObjectGetOptions(oContext));
		}

		/// <summary>
		/// Gets a class from its name.
		/// </summary>
		public ManagementClass GetClass(string sClassName)
		{
			return GetClass(sClassName,new ObjectGetOptions());
		}

		/// <summary>
		/// Creates a new instance of a given class.
		/// </summary>
		public ManagementObject CreateInstance(string sClass)
		{
			// The class is built from its name alone and then given this connection's scope;
			// CreateInstance returns an unsaved instance that is stored only by a later Put.
			ManagementClass oClass = new ManagementClass(sClass);
			oClass.Scope = m_oScope;
			return oClass.CreateInstance();
		}

		/// <summary>
		/// Deletes an object from its path within a given context.
		/// </summary>
		public void DeleteObject(string sPath, ManagementNamedValueCollection oContext)
		{
			ManagementObject oObject = GetObject(sPath,oContext);
			// Fetches the object first, so a missing path throws before any delete; the delete
			// then runs with the caller's context and no timeout.
			DeleteOptions oOptions = new DeleteOptions(oContext,ManagementOptions.InfiniteTimeout);
			oObject.Delete(oOptions);
		}

		/// <summary>
		/// Deletes an object from its path.
		/// </summary>
		public void DeleteObject(string sPath)
		{
			ManagementObject oObject = GetObject(sPath);
			// Uses default delete options, without any context.
			oObject.Delete(new DeleteOptions());
		}

		/// <summary>
		/// Deletes every object returned by a query within a given context.
		/// </summary>
		public void DeleteQueryResults(string sQuery, ManagementNamedValueCollection oContext)
		{
			// Deletes the returned objects one by one: an empty result deletes nothing, and a
			// failure stops midway, leaving earlier deletions in place.
			DeleteOptions oOptions = new DeleteOptions(oContext,ManagementOptions.InfiniteTimeout);
			ManagementObjectCollection rResults = ExecuteQuery(sQuery,oContext);
			foreach(ManagementObject oObject in rResults)
				oObject.Delete(oOptions);
		}

		/// <summary>
		/// Deletes every object returned by a query.
		/// </summary>
		public void DeleteQueryResults(string sQuery)
		{
			// Same as the context version, but with default options on both the query and each
			// delete.
			ManagementObjectCollection rResults = ExecuteQuery(sQuery);
			foreach(ManagementObject oObject in rResults)
				oObject.Delete();
		}

		/// <summary>
		/// Executes a query with given enumeration options.
		/// </summary>
		public ManagementObjectCollection ExecuteQuery(string sQuery, EnumerationOptions oEnumOptions)
		{
			// Get runs the query and returns the resulting collection.
			ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(m_oScope,new ObjectQuery(sQuery),oEnumOptions);
			return oSearcher.Get();
		}

		/// <summary>
		/// Executes a query within a given context.
		/// </summary>
		public ManagementObjectCollection ExecuteQuery(string sQuery, ManagementNamedValueCollection oContext)
		{
			// Default enumeration options with only the context set.
			EnumerationOptions oEnumOptions = new EnumerationOptions();
			oEnumOptions.Context = oContext;
			return ExecuteQuery(sQuery,oEnumOptions);
		}

		/// <summary>
		/// Executes a query.
		/// </summary>
		public ManagementObjectCollection ExecuteQuery(string sQuery)
		{
			// The context-free form, used by SMSProvider.Connect and the conversion rule classes.
			ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(m_oScope,new ObjectQuery(sQuery));
			return oSearcher.Get();
		}
	}
}

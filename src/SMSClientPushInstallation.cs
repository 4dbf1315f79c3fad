/*
 * Reads and writes automatic client push settings kept in two site components, one for discovery
 * data and one for client configuration. RefreshSettings and SaveSettings each fetch both
 * components through the shared site settings object and map their embedded properties to the
 * public fields. The three install-target flags share one bitmask in which a set bit means
 * exclusion. The client type is stored as a numeric string. SaveSettings puts both objects back
 * and then calls AutoCommit.
 */
using System;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation {
	/// <summary>
	/// Represents Client Push Installation Settings of the ConfigMgr Site.
	/// </summary>
	public class SMSClientPushInstallation {
		#region Member Variables
		SMSSiteSettings m_oSiteSettings = null;
		/// <summary>
		/// These are bits of the FILTERS mask, where a set bit excludes that resource type. A mask
		/// of 0 includes all three types; 6 excludes domain controllers and servers but keeps
		/// workstations.
		/// </summary>
		private const int FILTER_WORKSTATIONS = 1;
		private const int FILTER_DOMAINCONTROLLERS = 2;
		private const int FILTER_SERVERS = 4;
		#endregion
		#region Properties
		//GET SMS_SCI_Component where ComponentName = 'SMS_DISCOVERY_DATA_MANAGER'
		//SMS_SCI_Component.Props -> Embedded property List. Iterate and find Name = 'SETTINGS' 
		//Inside SMS_SCI_Prop where PropertyName= 'SETTINGS', Value1 has the flag. Active / Inactive. 
		//SETTINGS : value
		/// <summary>
		/// Indicates whether client push is enabled.
		/// </summary>
		public bool Enabled;
		/// <summary>
		/// Indicates whether LocalAdmins group on detected site systems is to be included in 
		/// Configuration Manager client push installation account list. Do not set to TRUE as 
		/// this is a discouraged security practice.
		/// </summary>
		public bool InstallOnSiteSystems;
		/// <summary>
		/// Indicates whether workstations are to be included in automatic client push installation.
		/// </summary>
		public bool InstallOnWorkstations;
		/// <summary>
		/// Indicates whether servers are to be included in automatic client push installation.
		/// </summary>
		public bool InstallOnServers;
		/// <summary>
		/// Indicates whether domain controllers are to be included in automatic client push installation.
		/// </summary>
		public bool InstallOnDomainControllers;
		/// <summary>
		/// Indicates the default Configuration Manager 2007 client type that is installed.
		/// </summary>
		public PushInstallationClientTypes PushClientType;
		//In SMS_SCI_Component where ComponentName = 'SMS_DISCOVERY_DATA_MANAGER'
		//Inside prop 'AutoInstallSiteSystem', Value has the whether SSCM LocalAdmin groups on detected sitesystems is to be included in CCM installation account list.
		//AutoInstallSiteSystem : value
		//Inside prop 'FILTERS', Value has the Filter flags. 
		//	First Bit represents Workstations, second Bit represents Domain Controllers and the third bit represents 
		//	servers. If that bit is set to 0, the corresponding workstation ad servers etc., will be excluded for CCM push installation.
		//FILTERS : value
		
		//In SMS_SCI_Component where ComponentName = 'SMS_CLIENT_CONFIG_MANAGER'
		//inside prop 'Default Client Type', Value1 indicates the default agent installed in the client push installation. 
		//value1 = -1 indicates that the CMClienttype will be set based on the architecture of the client
		//value1 = 0 indicates that the CMClients (2007 Client in Platform independant format) alone will be installed
		//value1 = 1 indicates that the CMAdvancedClient alone will be installed
		#endregion

		#region Constructor
		/// <summary>
		/// Uses SMSClientInstallationMethods.ClientPushInstallation to get this class.
		/// </summary>
		internal SMSClientPushInstallation(SMSSiteSettings oSiteSettings){
			// Loads values at construction, so a failed lookup or cast surfaces from the
			// ClientPushInstallation getter that creates this object.
			m_oSiteSettings = oSiteSettings;
			RefreshSettings();
		}
		#endregion

		#region Public Methods
		public void RefreshSettings() {
			ManagementObject oDiscoverySCI = m_oSiteSettings.SMS_SCI_Component("SMS_DISCOVERY_DATA_MANAGER");
			ManagementObject oCCMSCI = m_oSiteSettings.SMS_SCI_Component("SMS_CLIENT_CONFIG_MANAGER");
			// Enabled is true only for the exact, case-sensitive string ACTIVE; any other value,
			// including null, gives false.
			Enabled = ((string)m_oSiteSettings.GetEmbeddedProperty(oDiscoverySCI,"SETTINGS").GetPropertyValue("Value1") == "ACTIVE");
			InstallOnSiteSystems = ((uint)m_oSiteSettings.GetEmbeddedProperty(oDiscoverySCI,"AutoInstallSiteSystem").GetPropertyValue("Value") == 1U);
			// Convert.ToInt32 accepts whatever numeric type the property holds, unlike the direct
			// uint unboxing used just above; a null value converts to 0, which includes all three
			// types.
			int iFilterFlags = Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oDiscoverySCI,"FILTERS").GetPropertyValue("Value"));
			// Each flag is the inverse of its bit: with mask 5, workstations and servers are
			// excluded and only InstallOnDomainControllers is true.
			InstallOnWorkstations = ((iFilterFlags & FILTER_WORKSTATIONS) == 0);
			InstallOnServers = ((iFilterFlags & FILTER_SERVERS) == 0);
			InstallOnDomainControllers = ((iFilterFlags & FILTER_DOMAINCONTROLLERS) == 0);
			string sDefaultClientType = (string)m_oSiteSettings.GetEmbeddedProperty(oCCMSCI,"Default Client Type").GetPropertyValue("Value1");
			// A string that is not recognized, or null, falls back to PlatformDependent, the same
			// result as -1.
			switch( sDefaultClientType){
				case "-1":  PushClientType = PushInstallationClientTypes.PlatformDependent;
					break;
				case "0": PushClientType = PushInstallationClientTypes.LegacyClient;
					break;
				case "1":  PushClientType = PushInstallationClientTypes.AdvancedClient;
					break;
				default: PushClientType = PushInstallationClientTypes.PlatformDependent;
					break;
			}
		}
		/// <summary>
		/// Writes both components from the fields, puts discovery before client config, and calls
		/// AutoCommit last. If the first Put throws, the second object is not stored.
		/// </summary>
		public void SaveSettings() {
			ManagementObject oDiscoverySCI = m_oSiteSettings.SMS_SCI_Component("SMS_DISCOVERY_DATA_MANAGER");
			ManagementObject oCCMSCI = m_oSiteSettings.SMS_SCI_Component("SMS_CLIENT_CONFIG_MANAGER");
			// The state is passed as the ACTIVE or INACTIVE string with 0 as the number, the same
			// string RefreshSettings compares against.
			m_oSiteSettings.SetEmbeddedProperty(oDiscoverySCI, "SETTINGS", 0, Enabled ? "ACTIVE" : "INACTIVE", "");
			m_oSiteSettings.SetEmbeddedProperty(oDiscoverySCI, "AutoInstallSiteSystem", InstallOnSiteSystems ? 1 : 0, "", "");
			
			//0 = include the resource type in client installation
			//1 = exclude resource type from client installation
			int iFilterFlags = (InstallOnWorkstations ? 0 : FILTER_WORKSTATIONS) | 
				(InstallOnServers ? 0 : FILTER_SERVERS) | 
				(InstallOnDomainControllers ? 0 : FILTER_DOMAINCONTROLLERS);
			// The mask is the reverse of the read: installing on workstations only writes 4 | 2 =
			// 6, and installing on all three writes 0.
			m_oSiteSettings.SetEmbeddedProperty(oDiscoverySCI, "FILTERS", iFilterFlags, "", "");
			// Preset to -1 so that any enum value not listed in the switch is saved as platform
			// dependent.
			string sDefaultClientType = "-1";
			switch ( PushClientType ) { 
				case PushInstallationClientTypes.PlatformDependent:
					sDefaultClientType = "-1";
					break;
				case PushInstallationClientTypes.LegacyClient:
					sDefaultClientType = "0";
					break;
				case PushInstallationClientTypes.AdvancedClient:
					sDefaultClientType = "1";
					break;
			} 
			// The client type is written as a string, matching the string comparison in
			// RefreshSettings.
			m_oSiteSettings.SetEmbeddedProperty(oCCMSCI, "Default Client Type", 0, sDefaultClientType, "");
			oDiscoverySCI.Put(new PutOptions(m_oSiteSettings.Context));
			oCCMSCI.Put(new PutOptions(m_oSiteSettings.Context));
			m_oSiteSettings.AutoCommit();
		}
		#endregion
	}
}

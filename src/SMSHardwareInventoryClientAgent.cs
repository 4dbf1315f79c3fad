/*
 * Loads and stores the hardware inventory agent's settings: its enabled flag, its custom MIF size
 * limit, a schedule token, and four MIF collection switches packed into one bit mask. The
 * constructor refreshes at once. SaveSettings fetches the agent's object again, writes every
 * field, then calls Put and AutoCommit on the shared site settings.
 */
namespace Microsoft.SystemsManagementServer.Automation
{
	using System.Management;

	public class SMSHardwareInventoryClientAgent
	{
		private const string		c_sSCIAgentName					= "Hardware Inventory Agent";

		/// <summary>
		/// Bit flags combined in the "MIF Collection" value, one bit for each boolean switch below.
		/// </summary>
		private const int			STANDARDCLIENT_COLLECT_NOIDMIFS	= 1;
		private const int			STANDARDCLIENT_COLLECT_IDMIFS	= 2;
		private const int			ADVANCEDCLIENT_COLLECT_NOIDMIFS	= 4;
		private const int			ADVANCEDCLIENT_COLLECT_IDMIFS	= 8;

		public bool					Enabled;
		public SMSScheduleToken		InventorySchedule;
		public int					MaxCustomMIFSize;
		public bool					LegacyClient_CollectIDMIFFiles;
		public bool					LegacyClient_CollectNOIDMIFFiles;
		public bool					AdvancedClient_CollectIDMIFFiles;
		public bool					AdvancedClient_CollectNOIDMIFFiles;

		private SMSSiteSettings		m_oSiteSettings					= null;

		internal SMSHardwareInventoryClientAgent(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings		= oSiteSettings;
			RefreshSettings();
		}

		public void RefreshSettings()
		{
			ManagementObject oSCIObject	= m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);
			uint uiValue				= 0;
			string sValue				= "";

			//	Load base settings
			Enabled						= (uint)oSCIObject.GetPropertyValue("Flags") == 1;
			MaxCustomMIFSize			= System.Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Maximum 3rd Party MIF Size").GetPropertyValue("Value"));

			// Example: a stored 10 is 8|2, so both ID MIF switches read true and both NOIDMIF
			// switches read false. Bits outside these four are dropped and are not written back.
			uiValue						= (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"MIF Collection").GetPropertyValue("Value");
			LegacyClient_CollectIDMIFFiles		= (uiValue & STANDARDCLIENT_COLLECT_IDMIFS) != 0;
			LegacyClient_CollectNOIDMIFFiles	= (uiValue & STANDARDCLIENT_COLLECT_NOIDMIFS) != 0;
			AdvancedClient_CollectIDMIFFiles	= (uiValue & ADVANCEDCLIENT_COLLECT_IDMIFS) != 0;
			AdvancedClient_CollectNOIDMIFFiles	= (uiValue & ADVANCEDCLIENT_COLLECT_NOIDMIFS) != 0;


			sValue						= (string)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Inventory Schedule").GetPropertyValue("Value2");

			// An empty stored string means no schedule and maps to null. SaveSettings writes null
			// back as an empty string.
			if (sValue == "")
				InventorySchedule = null;
			else
				InventorySchedule = SMSScheduleToken.ReadFromTokenString(sValue);
		}

		public void SaveSettings()
		{
			ManagementObject oSCIObject	= m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);

			//	Save base settings properties
			oSCIObject.SetPropertyValue("Flags",(uint)(Enabled ? 1 : 0));
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Maximum 3rd Party MIF Size",MaxCustomMIFSize,"REG_DWORD","");

			//	Save schedule token

			string sValue = "";
			if (InventorySchedule != null)
				sValue = InventorySchedule.GetTokenString();

			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Inventory Schedule",1,"REG_SZ",sValue);


			// Rebuilds the mask from the switches: collecting ID MIFs for both client kinds gives
			// 2|8 = 10.
			int iValue						= (LegacyClient_CollectIDMIFFiles ? STANDARDCLIENT_COLLECT_IDMIFS : 0) |
											  (LegacyClient_CollectNOIDMIFFiles ? STANDARDCLIENT_COLLECT_NOIDMIFS : 0) |
											  (AdvancedClient_CollectIDMIFFiles ? ADVANCEDCLIENT_COLLECT_IDMIFS : 0) |
											  (AdvancedClient_CollectNOIDMIFFiles ? ADVANCEDCLIENT_COLLECT_NOIDMIFS : 0);
												

			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"MIF Collection",iValue,"REG_DWORD","");

			//	And write the settings back to SCI
			oSCIObject.Put(new PutOptions(m_oSiteSettings.Context));
			m_oSiteSettings.AutoCommit();
		}
	}
}

/*
 * Loads and stores the software metering agent's enabled flag and two schedule tokens, one for
 * data collection and one for downloading metering rules. Each schedule is kept as a token string;
 * an empty string stands for no schedule and maps to a null field. The constructor refreshes at
 * once. SaveSettings fetches the agent's object again, writes the fields, then calls Put and
 * AutoCommit.
 */
namespace Microsoft.SystemsManagementServer.Automation
{
	using System.Management;

	public class SMSSoftwareMeteringClientAgent
	{
		private const string	c_sSCIAgentName					= "Software Metering Agent";

		public bool				Enabled;
		public SMSScheduleToken	DataCollectionSchedule;
		public SMSScheduleToken	MeteringRulesDownloadSchedule;

		private SMSSiteSettings	m_oSiteSettings					= null;

		internal SMSSoftwareMeteringClientAgent(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings		= oSiteSettings;
			RefreshSettings();
		}

		public void RefreshSettings()
		{
			ManagementObject oSCIObject	= m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);

			//	Load base settings
			Enabled					= (uint)oSCIObject.GetPropertyValue("Flags") == 1;

			//	Load schedule tokens
			string	sValue			= (string)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Data Collection Schedule").GetPropertyValue("Value2");

			// An empty string reads as null, matching SaveSettings, which writes null as "".
			if (sValue == "")
				DataCollectionSchedule = null;
			else
				DataCollectionSchedule = SMSScheduleToken.ReadFromTokenString(sValue);

			sValue					= (string)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Application Download Schedule").GetPropertyValue("Value2");

			if (sValue == "")
				MeteringRulesDownloadSchedule = null;
			else
				MeteringRulesDownloadSchedule = SMSScheduleToken.ReadFromTokenString(sValue);
		}

		public void SaveSettings()
		{
			ManagementObject oSCIObject	= m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);

			//	Save base settings properties
			oSCIObject.SetPropertyValue("Flags",(uint)(Enabled ? 1 : 0));

			//	Save schedule tokens

			string sValue = "";
			if (DataCollectionSchedule != null)
				sValue = DataCollectionSchedule.GetTokenString();
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Data Collection Schedule",0,"REG_SZ",sValue);

			// Reset, so that a null download schedule is written as "" rather than as the data
			// collection token.
			sValue = "";
			if (MeteringRulesDownloadSchedule != null)
				sValue = MeteringRulesDownloadSchedule.GetTokenString();
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Application Download Schedule",0,"REG_SZ",sValue);

			//	And write the settings back to SCI
			oSCIObject.Put(new PutOptions(m_oSiteSettings.Context));
			m_oSiteSettings.AutoCommit();
		}
	}
}

/*
 * Loads and stores the software distribution agent's settings through public fields; the settings
 * live as embedded properties of one WMI configuration object. The constructor calls
 * RefreshSettings at once, so the fields hold stored values before any caller sees the object.
 * RefreshSettings and SaveSettings each fetch the agent's object again through the shared
 * SMSSiteSettings. Edits to the fields therefore stay local until SaveSettings runs Put and then
 * AutoCommit. Return code lists pass through a brace-wrapped, comma-separated string form, which
 * the two private helpers read and write.
 */
namespace Microsoft.SystemsManagementServer.Automation
{
	using System.Management;

	public class SMSSoftwareDistributionClientAgent
	{
		/// <summary>
		/// Component name passed to SMS_SCI_ClientComp in both RefreshSettings and SaveSettings to
		/// pick this agent's object.
		/// </summary>
		private const string	c_sSCIAgentName			= "Software Distribution";

		public bool				Enabled;
		public bool				ClientCannotChangeAgentSettings;
		public int				ProgramPollingInterval;
		public int				PolicyPollingInterval;
		public bool				NotificationOpensARP;
		public bool				DisplayNotificationMessage;
		public bool				PlaySound;
		public bool				ProvideCountdown;
		public int				CountdownTime;
		public bool				ShowAdvertNotificationIcons;
		public int[]			SuccessReturnCodes;
		public int[]			RebootReturnCodes;
		public int[]			LogoffReturnCodes;
		public int[]			ExecutionFailureRetryErrorCodes;
		public int				ExecutionFailureRetryCount;
		public int				ExecutionFailureRetryInterval;
		public CountdownSoundSettings	CountdownSounds;

		/// <summary>
		/// Set once in the constructor and used by every later call for the WMI object, embedded
		/// property access, the Put context and the commit step.
		/// </summary>
		private SMSSiteSettings	m_oSiteSettings					= null;

		internal SMSSoftwareDistributionClientAgent(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings		= oSiteSettings;
			RefreshSettings();
		}

		public void RefreshSettings()
		{
			// Fetched on each call, so no WMI object is kept between calls.
			ManagementObject oSCIObject	= m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);

			//	Load base settings
			Enabled										= (uint)oSCIObject.GetPropertyValue("Flags") == 1;
			// Each unboxing (uint) cast needs the WMI value to be a boxed uint, or it throws
			// InvalidCastException. The int settings go through Convert.ToInt32 instead, which
			// accepts any convertible numeric type.
			ClientCannotChangeAgentSettings				= (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Use Settings").GetPropertyValue("Value") == 1;
			ProgramPollingInterval						= System.Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Refresh Minutes").GetPropertyValue("Value"));
			PolicyPollingInterval						= System.Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Policy Refresh Interval").GetPropertyValue("Value"));
			// Any string other than exactly "ARP", including another letter case, reads as false.
			// Saving false then writes "RAP", so such a stored value is replaced on the next save.
			NotificationOpensARP						= (string)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"New Program Notification UI").GetPropertyValue("Value2") == "ARP";
			DisplayNotificationMessage					= (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Visible Signal on Available").GetPropertyValue("Value") == 1;
			PlaySound									= (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Audible Signal on Available").GetPropertyValue("Value") == 1;
			ProvideCountdown							= (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Countdown Signal").GetPropertyValue("Value") == 1;
			CountdownTime								= System.Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Countdown Minutes").GetPropertyValue("Value"));
			ShowAdvertNotificationIcons					= (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Show Icon").GetPropertyValue("Value") == 1;
			ExecutionFailureRetryCount					= System.Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Execution Failure Retry Count").GetPropertyValue("Value"));
			ExecutionFailureRetryInterval				= System.Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Execution Failure Retry Interval").GetPropertyValue("Value"));
			
			//	Load return code settings
			SuccessReturnCodes							= GetInt32ArrayFromErrorCodeString((string)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Success Return Codes").GetPropertyValue("Value2"));
			RebootReturnCodes							= GetInt32ArrayFromErrorCodeString((string)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Reboot Return Codes").GetPropertyValue("Value2"));
			LogoffReturnCodes							= GetInt32ArrayFromErrorCodeString((string)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Logoff Return Codes").GetPropertyValue("Value2"));
			ExecutionFailureRetryErrorCodes				= GetInt32ArrayFromErrorCodeString((string)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Execution Failure Retry Error Codes").GetPropertyValue("Value2"));
			
			//	Load countdown sound settings
			switch((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Audible Countdown Signal").GetPropertyValue("Value"))
			{
				// Stored 1 and 2 map to the two sound modes, and every other value, 0 included,
				// maps to DontPlayCountdownSounds. SaveSettings writes (int)CountdownSounds, so
				// the round trip holds only while those enum members' numeric values are 1 and 2.
				case 1:		CountdownSounds = CountdownSoundSettings.OnlyPlayWhenCountdownBeginsAndEnds;	break;
				case 2:		CountdownSounds = CountdownSoundSettings.PlayRepeatedlyDuringCountdown;		break;
				default:	CountdownSounds = CountdownSoundSettings.DontPlayCountdownSounds;				break;
			}
		}

		public void SaveSettings()
		{
			// Refetched here, so the property writes below go onto a newly fetched object.
			ManagementObject oSCIObject	= m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);

			//	Save base settings properties
			oSCIObject.SetPropertyValue("Flags",(uint)(Enabled ? 1 : 0));
			// Booleans are stored as REG_DWORD 1 or 0, matching RefreshSettings, which treats only
			// 1 as true.
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Use Settings",(ClientCannotChangeAgentSettings ? 1 : 0),"REG_DWORD","");
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Refresh Minutes",ProgramPollingInterval,"REG_DWORD","");
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Policy Refresh Interval",PolicyPollingInterval,"REG_DWORD","");
			// For REG_SZ entries the string goes in the last argument and the numeric argument is
			// 0; RefreshSettings reads this setting back from Value2.
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"New Program Notification UI",0,"REG_SZ",(NotificationOpensARP ? "ARP" : "RAP"));
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Visible Signal on Available",(DisplayNotificationMessage ? 1 : 0),"REG_DWORD","");
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Audible Signal on Available",(PlaySound ? 1 : 0),"REG_DWORD","");
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Countdown Signal",(ProvideCountdown ? 1 : 0),"REG_DWORD","");
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Countdown Minutes",CountdownTime,"REG_DWORD","");
			// Writes the enum's numeric value; see the mapping in RefreshSettings for which values
			// read back.
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Audible Countdown Signal",(int)CountdownSounds,"REG_DWORD","");
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Show Icon",(ShowAdvertNotificationIcons ? 1 : 0),"REG_DWORD","");

			//	Save return code properties
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Success Return Codes",0,"REG_SZ",GetErrorCodeStringFromInt32Array(SuccessReturnCodes));
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Reboot Return Codes",0,"REG_SZ",GetErrorCodeStringFromInt32Array(RebootReturnCodes));
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Logoff Return Codes",0,"REG_SZ",GetErrorCodeStringFromInt32Array(LogoffReturnCodes));
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Execution Failure Retry Error Codes",0,"REG_SZ",GetErrorCodeStringFromInt32Array(ExecutionFailureRetryErrorCodes));
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Execution Failure Retry Count",ExecutionFailureRetryCount,"REG_DWORD","");
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Execution Failure Retry Interval",ExecutionFailureRetryInterval,"REG_DWORD","");

			//	And write the settings back to SCI
			oSCIObject.Put(new PutOptions(m_oSiteSettings.Context));
			// Put writes the edited object through the site settings' context, and AutoCommit is
			// called only after it. Without Put, SetPropertyValue changes only the local copy.
			m_oSiteSettings.AutoCommit();
		}

		///	<summary>
		///	Parses an int array from the SCI error code string format.
		///	</summary>
		private int[] GetInt32ArrayFromErrorCodeString(string sValue)
		{
			// An empty stored string yields an empty array, as "{}" does at the second check, so
			// both forms read the same.
			if(sValue.Length == 0) return new int[0];
			
			// Drops the first and last characters as braces without checking them: "{0,3010}"
			// becomes "0,3010".
			sValue = sValue.Substring(1,sValue.Length - 2);
			if(sValue.Length == 0) return new int[0];

			// Each part goes through Convert.ToInt32, so a non-numeric part throws
			// FormatException; "0,3010" gives [0, 3010].
			string[]	saValues		= sValue.Split(',');
			// GetUpperBound(0) + 1 is the number of parts.
			int[]		iaReturnValues	= new int[saValues.GetUpperBound(0) + 1];

			for(int i = 0; i <= saValues.GetUpperBound(0); i++)
				iaReturnValues[i] = System.Convert.ToInt32(saValues[i]);

			return iaReturnValues;
		}

		///	<summary>
		///	Builds the SCI error code string from an int array.
		///	</summary>
		private string GetErrorCodeStringFromInt32Array(int[] iaValues)
		{
			// An empty array (upper bound -1) is written as "{}", which the parser turns back into
			// an empty array. The array fields must not be null when SaveSettings runs.
			if(iaValues.GetUpperBound(0) == -1) return "{}";
			
			string	sValue = "";

			// For [0, 1707] this builds "0,1707,"; the trailing comma is cut next, giving
			// "{0,1707}".
			foreach(int i in iaValues)
				sValue += i.ToString() + ",";
			sValue = sValue.Substring(0,sValue.Length - 1);
			
			return "{" + sValue + "}";
		}
	}
}

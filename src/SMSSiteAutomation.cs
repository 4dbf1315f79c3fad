/*
 * Gives access to a site's discovery methods and reads and saves three of them: Windows user
 * discovery, Windows user group discovery and heartbeat discovery. SMSDiscoveryMethods creates
 * each discovery object on first request and keeps it. Each of the three classes here reads its
 * settings from the shared SMSSiteSettings when constructed. Callers change the public fields and
 * the Domains collection, then call SaveSettings, which fetches the component or client
 * configuration object again, writes the embedded properties, puts the object with the site's
 * Context and calls AutoCommit. Domains are stored as a flat list with four entries per domain,
 * and only the first entry of each group holds the name.
 */
using System;
using System.Management;
using System.Collections.Specialized;

namespace Microsoft.SystemsManagementServer.Automation
{
	#region Discovery Methods Class Definition
	public class SMSDiscoveryMethods
	{
		/// <summary>
		/// Each object is built on first access and then cached, so later calls return the same
		/// instance, unsaved edits included. For the three classes defined below, construction also
		/// reads the settings from the server.
		/// </summary>
		public SMSWindowsUserDiscovery WindowsUserDiscovery
		{
			get
			{
				if( m_oWindowsUserDiscovery == null )
					m_oWindowsUserDiscovery = new SMSWindowsUserDiscovery( m_oSiteSettings );
				return m_oWindowsUserDiscovery;
			}
		}
		public SMSWindowsUserGroupDiscovery WindowsUserGroupDiscovery
		{
			get
			{
				if( m_oWindowsUserGroupDiscovery == null )
					m_oWindowsUserGroupDiscovery = new SMSWindowsUserGroupDiscovery( m_oSiteSettings );
				return m_oWindowsUserGroupDiscovery;
			}
		}

		public SMSHeartbeatDiscovery HeartbeatDiscovery
		{
			get
			{
				if( m_oHeartbeatDiscovery == null )
					m_oHeartbeatDiscovery = new SMSHeartbeatDiscovery( m_oSiteSettings );
				return m_oHeartbeatDiscovery;
			}
		}

		/// <summary>
		/// The remaining getters follow the same build-once pattern.
		/// </summary>
		public SMSNetworkDiscovery NetworkDiscovery
		{
			get
			{
				if( m_oNetworkDiscovery == null )
					m_oNetworkDiscovery = new SMSNetworkDiscovery( m_oSiteSettings );
				return m_oNetworkDiscovery;
			}
		}
		
		public SMSActiveDirectoryUserDiscovery ActiveDirectoryUserDiscovery
		{
			get
			{
				if( m_oADUserDiscovery == null )
					m_oADUserDiscovery = new SMSActiveDirectoryUserDiscovery( m_oSiteSettings );
				return m_oADUserDiscovery;
			}
		}
		
		public SMSActiveDirectorySystemDiscovery ActiveDirectorySystemDiscovery
		{
			get
			{
				if( m_oADSystemDiscovery == null )
					m_oADSystemDiscovery = new SMSActiveDirectorySystemDiscovery( m_oSiteSettings );
				return m_oADSystemDiscovery;
			}
		}
		
		public SMSActiveDirectorySystemGroupDiscovery ActiveDirectorySystemGroupDiscovery
		{
			get
			{
				if( m_oADSystemGroupDiscovery == null )
					m_oADSystemGroupDiscovery = new SMSActiveDirectorySystemGroupDiscovery( m_oSiteSettings );
				return m_oADSystemGroupDiscovery;
			}
		}

		SMSSiteSettings m_oSiteSettings = null;
		SMSWindowsUserDiscovery m_oWindowsUserDiscovery = null;
		SMSWindowsUserGroupDiscovery m_oWindowsUserGroupDiscovery = null;
		SMSHeartbeatDiscovery m_oHeartbeatDiscovery = null;
		SMSNetworkDiscovery m_oNetworkDiscovery = null;
		SMSActiveDirectoryUserDiscovery m_oADUserDiscovery = null;
		SMSActiveDirectorySystemDiscovery m_oADSystemDiscovery = null;
		SMSActiveDirectorySystemGroupDiscovery m_oADSystemGroupDiscovery = null;
		
		internal SMSDiscoveryMethods( SMSSiteSettings oSiteSettings )
		{
			m_oSiteSettings = oSiteSettings;
		}
	}
	#endregion

	#region Discovery Method Class Definitions

	#region Windows User Discovery Class Definition
	public class SMSWindowsUserDiscovery
	{
		public bool Enabled;
		/// <summary>
		/// Asks for one extra run at the next save. RefreshSettings resets it to false, and so does
		/// SaveSettings once it has used it.
		/// </summary>
		public bool RunNow;
		public SMSScheduleToken PollingSchedule;
		/// <summary>
		/// Returns the live collection, so callers add or remove domains in place. RefreshSettings
		/// clears and refills this same instance.
		/// </summary>
		public StringCollection Domains
		{
			get{ return m_cDomains; }
		}

		SMSSiteSettings m_oSiteSettings = null;
		StringCollection m_cDomains = new StringCollection();

		internal SMSWindowsUserDiscovery( SMSSiteSettings oSiteSettings )
		{
			m_oSiteSettings = oSiteSettings;
			RefreshSettings();
		}

		public void RefreshSettings()
		{
			ManagementObject oSCIComponent = m_oSiteSettings.SMS_SCI_Component( "SMS_NT_USER_DISCOVERY_AGENT" );

			// Enabled only when SETTINGS Value1 is exactly ACTIVE; the comparison is
			// case-sensitive.
			Enabled = ( (string)m_oSiteSettings.GetEmbeddedProperty( oSCIComponent, "SETTINGS" ).GetPropertyValue("Value1") == "ACTIVE" );
			RunNow = false;

			m_cDomains.Clear();
			string[] sDomainValues = m_oSiteSettings.GetEmbeddedPropertyList( oSCIComponent, "NT Domains" );
			// Entries come in groups of four with the domain name first. Example: 8 entries give
			// names at indexes 0 and 4. An empty list has an upper bound of -1, so no domains are
			// added.
			for( int i=0; i<=sDomainValues.GetUpperBound(0); i+=4 )
			{
				m_cDomains.Add( sDomainValues[i] );
			}

			string sStartupSchedule = (string)m_oSiteSettings.GetEmbeddedProperty( oSCIComponent, "Startup Schedule" ).GetPropertyValue("Value1");
			// An empty schedule string maps to a null PollingSchedule, and SaveSettings writes a
			// null schedule back as an empty string.
			if( sStartupSchedule == "" )
			{
				PollingSchedule = null;
			}
			else
			{
				PollingSchedule = SMSScheduleToken.ReadFromTokenString( sStartupSchedule );
			}
		}

		public void SaveSettings()
		{
			ManagementObject oSCIComponent = m_oSiteSettings.SMS_SCI_Component( "SMS_NT_USER_DISCOVERY_AGENT" );

			// Flag is written as 6 when Enabled and 2 otherwise, alongside the ACTIVE or INACTIVE
			// text that RefreshSettings reads.
			oSCIComponent.SetPropertyValue( "Flag", (UInt32)(Enabled?6:2) );
			m_oSiteSettings.SetEmbeddedProperty( oSCIComponent, "SETTINGS", 0, Enabled?"ACTIVE":"INACTIVE", "" );

			if( RunNow )
			{
				// Run Count starts at 1 when the property is absent. Otherwise the stored value is
				// incremented, so 3 becomes 4.
				int iRunCount = 1;

				ManagementBaseObject oRunCountProperty = m_oSiteSettings.GetEmbeddedProperty( oSCIComponent, "Run Count" );
				if( oRunCountProperty != null )
				{
					iRunCount = Convert.ToInt32( oRunCountProperty.GetPropertyValue ( "Value" ) );
					iRunCount++;
				}

				m_oSiteSettings.SetEmbeddedProperty( oSCIComponent, "Run Count", iRunCount, "", "" );
				// Clearing RunNow stops a second SaveSettings from raising the count again.
				RunNow = false;
			}

			// Set the Domains
			string[] sDomainValues = new string[ m_cDomains.Count * 4 ];
			// Each domain goes in the first of its four slots, and the other three slots stay
			// null. Example: two domains give an eight-entry array with names at 0 and 4.
			for( int i=0; i < m_cDomains.Count; i++ )
			{
				sDomainValues[ i*4 ] = m_cDomains[i];
			}
			m_oSiteSettings.SetEmbeddedPropertyList( oSCIComponent, "NT Domains", sDomainValues );

			string sStartupSchedule = "";
			if( PollingSchedule != null ) 
				sStartupSchedule = PollingSchedule.GetTokenString();
			m_oSiteSettings.SetEmbeddedProperty( oSCIComponent, "Startup Schedule", 0, sStartupSchedule, "" );

			// The changes above live only on the fetched object until this Put, which is followed
			// by AutoCommit.
			oSCIComponent.Put( new PutOptions( m_oSiteSettings.Context ) );
			m_oSiteSettings.AutoCommit();
		}
	}
	#endregion

	#region Window User Group Discovery Class Definition
	/// <summary>
	/// Same fields, four-entry domain layout, Run Count rule and Flag values as
	/// SMSWindowsUserDiscovery, applied to the SMS_NT_USER_GROUP_DISCOVERY_AGENT component.
	/// </summary>
	public class SMSWindowsUserGroupDiscovery
	{
		public bool Enabled;
		public bool RunNow;
		public SMSScheduleToken PollingSchedule;
		public StringCollection Domains
		{
			get{ return m_cDomains; }
		}

		SMSSiteSettings m_oSiteSettings = null;
		StringCollection m_cDomains = new StringCollection();

		internal SMSWindowsUserGroupDiscovery( SMSSiteSettings oSiteSettings )
		{
			m_oSiteSettings = oSiteSettings;
			RefreshSettings();
		}

		public void RefreshSettings()
		{
			ManagementObject oSCIComponent = m_oSiteSettings.SMS_SCI_Component( "SMS_NT_USER_GROUP_DISCOVERY_AGENT" );

			Enabled = ( (string)m_oSiteSettings.GetEmbeddedProperty( oSCIComponent, "SETTINGS" ).GetPropertyValue("Value1") == "ACTIVE" );
			RunNow = false;

			m_cDomains.Clear();
			string[] sDomainValues = m_oSiteSettings.GetEmbeddedPropertyList( oSCIComponent, "NT Domains" );
			// Only every fourth entry is a domain name; an empty list adds nothing.
			for( int i=0; i<=sDomainValues.GetUpperBound(0); i+=4 )
			{
				m_cDomains.Add( sDomainValues[i] );
			}

			string sStartupSchedule = (string)m_oSiteSettings.GetEmbeddedProperty( oSCIComponent, "Startup Schedule" ).GetPropertyValue("Value1");
			if( sStartupSchedule == "" )
			{
				PollingSchedule = null;
			}
			else
			{
				PollingSchedule = SMSScheduleToken.ReadFromTokenString( sStartupSchedule );
			}
		}

		public void SaveSettings()
		{
			ManagementObject oSCIComponent = m_oSiteSettings.SMS_SCI_Component( "SMS_NT_USER_GROUP_DISCOVERY_AGENT" );

			oSCIComponent.SetPropertyValue( "Flag", (UInt32)(Enabled?6:2) );
			m_oSiteSettings.SetEmbeddedProperty( oSCIComponent, "SETTINGS", 0, Enabled?"ACTIVE":"INACTIVE", "" );

			if( RunNow )
			{
				int iRunCount = 1;

				ManagementBaseObject oRunCountProperty = m_oSiteSettings.GetEmbeddedProperty( oSCIComponent, "Run Count" );
				if( oRunCountProperty != null )
				{
					// Increments the stored count; when no count is stored, it is set to 1.
					iRunCount = Convert.ToInt32( oRunCountProperty.GetPropertyValue ( "Value" ) );
					iRunCount++;
				}

				m_oSiteSettings.SetEmbeddedProperty( oSCIComponent, "Run Count", iRunCount, "", "" );
				RunNow = false;
			}

			// Set the Domains
			string[] sDomainValues = new string[ m_cDomains.Count * 4 ];
			for( int i=0; i < m_cDomains.Count; i++ )
			{
				sDomainValues[ i*4 ] = m_cDomains[i];
			}
			m_oSiteSettings.SetEmbeddedPropertyList( oSCIComponent, "NT Domains", sDomainValues );

			string sStartupSchedule = "";
			if( PollingSchedule != null ) 
				sStartupSchedule = PollingSchedule.GetTokenString();
			m_oSiteSettings.SetEmbeddedProperty( oSCIComponent, "Startup Schedule", 0, sStartupSchedule, "" );

			oSCIComponent.Put( new PutOptions( m_oSiteSettings.Context ) );
			m_oSiteSettings.AutoCommit();
		}
	}
	#endregion

	#region Heartbeat Discovery Class Definition
	/// <summary>
	/// Keeps its settings in the Client Properties client configuration rather than in a component
	/// object, and has no run-now request.
	/// </summary>
	public class SMSHeartbeatDiscovery
	{
		public bool Enabled;
		public SMSScheduleToken Schedule;
		
		SMSSiteSettings m_oSiteSettings = null;

		internal SMSHeartbeatDiscovery( SMSSiteSettings oSiteSettings )
		{
			m_oSiteSettings = oSiteSettings;
			RefreshSettings();
		}

		public void RefreshSettings()
		{
			ManagementObject oClientConfig = m_oSiteSettings.SMS_SCI_ClientConfig( "Client Properties" );

			// Enabled when Enable Heartbeat DDR is 1. The stored value must be a UInt32 for the
			// cast.
			Enabled = ( (UInt32)m_oSiteSettings.GetEmbeddedProperty( oClientConfig, "Enable Heartbeat DDR" ).GetPropertyValue("Value") == 1 );

			// The schedule text is read from Value2, and empty text gives a null Schedule.
			string sDDRScheduleValue = (string)m_oSiteSettings.GetEmbeddedProperty( oClientConfig, "DDR Refresh Interval" ).GetPropertyValue("Value2");
			if( sDDRScheduleValue == "" )
				Schedule = null;
			else
				Schedule = SMSScheduleToken.ReadFromTokenString( sDDRScheduleValue );
		}

		public void SaveSettings()
		{
			ManagementObject oClientConfig = m_oSiteSettings.SMS_SCI_ClientConfig( "Client Properties" );

			// The flag goes in the integer argument as REG_DWORD, and the schedule goes in the
			// second string argument as REG_SZ. This matches the Value and Value2 reads in
			// RefreshSettings.
			m_oSiteSettings.SetEmbeddedProperty( oClientConfig, "Enable Heartbeat DDR", Enabled?1:0, "REG_DWORD", "");
			
			string sDDRScheduleValue = "";
			if( Schedule != null )
				sDDRScheduleValue = Schedule.GetTokenString();

			m_oSiteSettings.SetEmbeddedProperty( oClientConfig, "DDR Refresh Interval", 0, "REG_SZ", sDDRScheduleValue );
			
			// The client configuration is put before AutoCommit. A Put that throws stops the
			// method before the commit.
			oClientConfig.Put( new PutOptions( m_oSiteSettings.Context ) );
			m_oSiteSettings.AutoCommit();
		}
	}
	#endregion

	#endregion
}

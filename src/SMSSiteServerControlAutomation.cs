/*
 * Reads and saves two site components through the shared SMSSiteSettings: the default management
 * point held by the management point control manager, and the database fullness alert held by the
 * SQL monitor. Each class fills its public members in RefreshSettings, which its internal
 * constructor runs. SaveSettings fetches the component again, writes the embedded properties, puts
 * the object with the site's Context and calls AutoCommit. For the default management point,
 * DefaultMPType can be set directly or through the two property setters. Saving also moves the
 * MPDefault flag from the old default management point object to the new one.
 */
using System;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation
{
	#region MP Component Control

	public class SMSManagementPointComponentConfiguration
	{
		/// <summary>
		/// Assigning a non-null system also sets DefaultMPType to MPServer. Assigning null leaves
		/// the type unchanged, and neither setter clears the other property's value.
		/// </summary>
		public SMSManagementPoint DefaultMPSystem
		{
			get
			{ 
				return m_oDefaultMPSystem; 
			}
			set
			{ 
				m_oDefaultMPSystem = value;
				if( value != null )
				{
					DefaultMPType = DefaultMPTypes.MPServer;
				}
			}
		}
		/// <summary>
		/// A non-empty address sets DefaultMPType to NLB. Whichever of the two properties last
		/// received a non-empty value decides the type.
		/// </summary>
		public string DefaultMPNLBAddress
		{
			get
			{
				return m_sDefaultMPNLBAddress;
			}
			set
			{
				m_sDefaultMPNLBAddress = value;
				if( value != null && value != "" )
				{
					DefaultMPType = DefaultMPTypes.NLB;
				}
			}
		}
		public DefaultMPTypes DefaultMPType;
		
		SMSSiteSettings m_oSiteSettings = null;
		SMSManagementPoint m_oDefaultMPSystem = null;
		string m_sDefaultMPNLBAddress = "";

		internal SMSManagementPointComponentConfiguration( SMSSiteSettings oSiteSettings )
		{
			m_oSiteSettings = oSiteSettings;
			RefreshSettings();
		}

		public void RefreshSettings()
		{
			ManagementObject oMPControlObject = m_oSiteSettings.SMS_SCI_Component( "SMS_MP_CONTROL_MANAGER", "SMS Management Point" );

			// Clearing through the setters leaves DefaultMPType alone, so the type depends only on
			// the stored MPType read next.
			DefaultMPSystem = null;
			DefaultMPNLBAddress = "";

			// A missing MPType property means there is no default. Otherwise the stored value must
			// be a UInt32, or the unboxing cast throws.
			ManagementBaseObject oDefaultMPTypeObject = m_oSiteSettings.GetEmbeddedProperty( oMPControlObject, "MPType" );
			if( oDefaultMPTypeObject == null )
			{
				DefaultMPType = DefaultMPTypes.None;
			}
			else
			{
				DefaultMPType = (DefaultMPTypes)(UInt32)( oDefaultMPTypeObject.GetPropertyValue("Value") );
			}

			if( DefaultMPType == DefaultMPTypes.MPServer )
			{
				// The default is matched by exact machine name against the site's management
				// points, and the match is stored in the backing field, so the setter is not
				// involved.
				string sDefaultMPMachineName = (string)m_oSiteSettings.GetEmbeddedProperty( oMPControlObject, "MPDefault" ).GetPropertyValue("Value2");
				foreach( SMSManagementPoint oMP in m_oSiteSettings.ManagementPoints )
				{
					if( oMP.MachineName == sDefaultMPMachineName )
					{
						m_oDefaultMPSystem = oMP;
						break;
					}
				}
				if( m_oDefaultMPSystem == null )
				{
					// PROBLEM, we should have found the default management point!
					DefaultMPType = DefaultMPTypes.None;
				}
			}
			else
				if( DefaultMPType == DefaultMPTypes.NLB )
					m_sDefaultMPNLBAddress = (string)m_oSiteSettings.GetEmbeddedProperty( oMPControlObject, "MPDefault" ).GetPropertyValue("Value2");		
		}
		
		public void SaveSettings()
		{
			ManagementObject oMPControlObject = m_oSiteSettings.SMS_SCI_Component( "SMS_MP_CONTROL_MANAGER", "SMS Management Point" );

			// Validation runs before anything is written, so a rejected call leaves the server
			// unchanged.
			if( DefaultMPType == DefaultMPTypes.MPServer && DefaultMPSystem == null )
			{
				throw new ArgumentException( "You must specify a Management Point when using a default mp of type: MPSystem" );
			}

			if( DefaultMPType == DefaultMPTypes.NLB )
				if( DefaultMPNLBAddress == null || DefaultMPNLBAddress == "" )
					throw new ArgumentException( "You must specify an NLB IPAddress when using a default mp of type: NLB" );
			
			// Correctly change the Flags on the selecte management point objects
			ManagementBaseObject oMPTypeProperty = m_oSiteSettings.GetEmbeddedProperty( oMPControlObject, "MPType" );
			DefaultMPTypes OldDefaultMPType;
			string oldDefaultMPSystem;
			// The previous type is read from the server before MPType is overwritten, so the old
			// default management point can be unflagged first. If the old default is the same
			// machine as the new one, the later call flags it again.
			if( oMPTypeProperty != null )
			{
				OldDefaultMPType = (DefaultMPTypes)(UInt32)( oMPTypeProperty.GetPropertyValue("Value") );
				if( OldDefaultMPType == DefaultMPTypes.MPServer )
				{
					oldDefaultMPSystem = (string)m_oSiteSettings.GetEmbeddedProperty( oMPControlObject, "MPDefault" ).GetPropertyValue("Value2");
					FlagDefaultMP( oldDefaultMPSystem, false );
				}
			}
			
			// Set MPType:
			string sDefaultMP = "";
			// None writes an empty MPDefault, NLB writes the address, and MPServer writes the
			// machine name. The type itself is stored as the enum's integer value.
			switch(DefaultMPType)
			{
				case DefaultMPTypes.None:
					sDefaultMP = "";
					break;
				case DefaultMPTypes.NLB:
					sDefaultMP = DefaultMPNLBAddress;
					break;
				case DefaultMPTypes.MPServer:
					sDefaultMP = DefaultMPSystem.MachineName;
					break;
			}
			m_oSiteSettings.SetEmbeddedProperty( oMPControlObject, "MPType", (int)DefaultMPType, "", "" );
			m_oSiteSettings.SetEmbeddedProperty( oMPControlObject, "MPDefault", 0, "", sDefaultMP );

			// Correctly set the Management Point flags
			if( DefaultMPType == DefaultMPTypes.MPServer )
				FlagDefaultMP( sDefaultMP, true );

			// Now commit the MP Control Object
			oMPControlObject.Put( new PutOptions( m_oSiteSettings.Context ) );

			m_oSiteSettings.AutoCommit();
		}

		/// <summary>
		/// Looks up the management point by exact machine name and returns without any change if
		/// none matches. Otherwise it fetches the object at its WMIRelPath, sets MPDefault to 1 or
		/// 0, and puts it at once, before the control object itself is put.
		/// </summary>
		private void FlagDefaultMP( string sMPName, bool bDefaultMP )
		{
			SMSManagementPoint oMP = null;

            foreach (SMSManagementPoint newMP in m_oSiteSettings.ManagementPoints)
            {
                if (newMP.MachineName == sMPName)
                {
                    oMP = newMP;
                    break;
                }
            }

			if( oMP == null ) return;

			ManagementObject oFullObject = m_oSiteSettings.Connection.GetObject( oMP.WMIRelPath, m_oSiteSettings.Context );
			m_oSiteSettings.SetEmbeddedProperty( oFullObject, "MPDefault", bDefaultMP?1:0, "", "" );
			oFullObject.Put( new PutOptions( m_oSiteSettings.Context ) );
		}

	}
	#endregion

	#region DPS Component Control
	public class SMSDataProcessingAndStorageComponentConfiguration
	{
		/// <summary>
		/// Mirrors IsActive being 1. PercentageFullForStatusMessage is written back as given, with
		/// no range check in this class.
		/// </summary>
		public bool CreateStatusMessageWhenFull;
		public int PercentageFullForStatusMessage;

		SMSSiteSettings m_oSiteSettings = null;

		internal SMSDataProcessingAndStorageComponentConfiguration( SMSSiteSettings oSiteSettings )
		{
			m_oSiteSettings = oSiteSettings;
			RefreshSettings();
		}

		public void RefreshSettings()
		{
			ManagementObject SQLObject = m_oSiteSettings.SMS_SCI_Component( "SMS_SQL_MONITOR", "SMS SQL Server" );

			// IsActive must be stored as a UInt32 for the cast, and any value other than 1 reads
			// as false.
			CreateStatusMessageWhenFull = ( (UInt32)m_oSiteSettings.GetEmbeddedProperty( SQLObject, "IsActive" ).GetPropertyValue("Value") == 1 );
			PercentageFullForStatusMessage = Convert.ToInt32( m_oSiteSettings.GetEmbeddedProperty( SQLObject, "NotifyWhenDBFullPercent" ).GetPropertyValue("Value") );
		}

		public void SaveSettings()
		{
			ManagementObject SQLObject = m_oSiteSettings.SMS_SCI_Component( "SMS_SQL_MONITOR", "SMS SQL Server" );

			m_oSiteSettings.SetEmbeddedProperty( SQLObject, "IsActive", CreateStatusMessageWhenFull?1:0, "", "" );
			m_oSiteSettings.SetEmbeddedProperty( SQLObject, "NotifyWhenDBFullPercent", PercentageFullForStatusMessage, "", "" );

			SQLObject.Put( new PutOptions( m_oSiteSettings.Context ) );

			m_oSiteSettings.AutoCommit();

		}

	}
	#endregion
}

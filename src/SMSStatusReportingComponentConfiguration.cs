/*
 * Maps the site's default status-message and Windows event reporting levels for server and client
 * components to and from text values of the form level,flag, such as "EW,TRUE". RefreshSettings,
 * which the internal constructor also runs, fetches the server and client configuration objects
 * through the shared SMSSiteSettings. It cuts each text value at its first comma and fills the
 * eight public fields. Callers then edit those fields and call SaveSettings, which fetches both
 * objects again, rebuilds the four strings, writes them, puts both objects with the site's Context
 * and ends with AutoCommit. Nothing is written to the server until SaveSettings runs.
 */
using System;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation
{
	public class SMSStatusReportingComponentConfiguration
	{
		/// <summary>
		/// Each level pairs with a DetailsOnFailure flag below. The reporting fields come from the
		/// status message setting and the logging fields from the Windows NT event setting.
		/// </summary>
		public StatusReportingLevels ServerReportingLevel;
		public StatusReportingLevels ServerLoggingLevel;
		public StatusReportingLevels ClientReportingLevel;
		public StatusReportingLevels ClientLoggingLevel;
		/// <summary>
		/// True when the stored text ends with the exact, case-sensitive suffix TRUE. SaveSettings
		/// may overwrite these flags depending on the matching level.
		/// </summary>
		public bool ServerReportDetailsOnFailure;
		public bool ServerLogDetailsOnFailure;
		public bool ClientReportDetailsOnFailure;
		public bool ClientLogDetailsOnFailure;
		
		/// <summary>
		/// Shared site connection that supplies the configuration objects, the Context and
		/// AutoCommit. It is set once in the constructor and never replaced.
		/// </summary>
		SMSSiteSettings m_oSiteSettings = null;
		
		internal SMSStatusReportingComponentConfiguration( SMSSiteSettings oSiteSettings )
		{
			m_oSiteSettings = oSiteSettings;

			// Filling the fields here means a new instance already mirrors the stored settings.
			// Any exception from the read propagates out of the constructor.
			RefreshSettings();
		}

		public void RefreshSettings()
		{
			// Both objects are fetched again on every call, so the public fields are the only
			// state kept between RefreshSettings and SaveSettings.
			ManagementObject oServerSCIConfigObject = m_oSiteSettings.SMS_SCI_Configuration( "Server Component Status Reporting" );
			ManagementObject oClientSCIConfigObject = m_oSiteSettings.SMS_SCI_ClientConfig( "Client Component Status Reporting" );

			// Server text is read from Value1, while the client text further down comes from
			// Value2 of the same two property names.
			string sDefaultStatusMessageReportingLevelServerValue = (string)m_oSiteSettings.GetEmbeddedProperty( oServerSCIConfigObject, "Default Status Message Reporting Level" ).GetPropertyValue( "Value1" );
			string sDefaultWindowsEventReportingLevelServerValue = (string)m_oSiteSettings.GetEmbeddedProperty( oServerSCIConfigObject, "Default Windows NT Event Reporting Level" ).GetPropertyValue( "Value1" );

			string sTempString;
			string sTempStringLowered;
			
			// The level is the text before the first comma. Each value must contain a comma,
			// because IndexOf returns -1 otherwise and Substring then throws. Example: "EW,TRUE"
			// gives "EW", lowered to "ew", so ServerReportingLevel becomes
			// ErrorAndWarningMilestones.
			sTempString = sDefaultStatusMessageReportingLevelServerValue.Substring( 0, sDefaultStatusMessageReportingLevelServerValue.IndexOf("," ) );
			sTempStringLowered = sTempString.ToLower();
			// Lowering first makes the level match case-insensitive, so "Ewi" and "EWI" both give
			// AllMilestones.
			switch( sTempStringLowered )
			{
				case "e":
					ServerReportingLevel = StatusReportingLevels.ErrorMilestones;
					break;
				case "ew":
					ServerReportingLevel = StatusReportingLevels.ErrorAndWarningMilestones;
					break;
				case "ewi":
					ServerReportingLevel = StatusReportingLevels.AllMilestones;
					break;
				case "all":
					ServerReportingLevel = StatusReportingLevels.AllMilestonesAndAllDetails;
					break;
				// Any unrecognised prefix reads back as None, and so does the NONE text that
				// SaveSettings writes.
				default:
					ServerReportingLevel = StatusReportingLevels.None;
					break;
			}
			// Example: "EWI,FALSE" gives false. A lowercase "true" would also give false, because
			// EndsWith is case-sensitive here.
			ServerReportDetailsOnFailure = sDefaultStatusMessageReportingLevelServerValue.EndsWith( "TRUE" );


			// Same parsing as above, applied to the Windows event logging level.
			sTempString = sDefaultWindowsEventReportingLevelServerValue.Substring( 0, sDefaultWindowsEventReportingLevelServerValue.IndexOf("," ) );
			sTempStringLowered = sTempString.ToLower();
			switch( sTempStringLowered )
			{
				case "e":
					ServerLoggingLevel = StatusReportingLevels.ErrorMilestones;
					break;
				case "ew":
					ServerLoggingLevel = StatusReportingLevels.ErrorAndWarningMilestones;
					break;
				case "ewi":
					ServerLoggingLevel = StatusReportingLevels.AllMilestones;
					break;
				case "all":
					ServerLoggingLevel = StatusReportingLevels.AllMilestonesAndAllDetails;
					break;
				default:
					ServerLoggingLevel = StatusReportingLevels.None;
					break;
			}
			ServerLogDetailsOnFailure = sDefaultWindowsEventReportingLevelServerValue.EndsWith( "TRUE");


			// Client values are taken from Value2, unlike the server values, which come from
			// Value1.
			string sDefaultStatusMessageReportingLevelClientValue = (string)m_oSiteSettings.GetEmbeddedProperty( oClientSCIConfigObject, "Default Status Message Reporting Level" ).GetPropertyValue( "Value2" );
			string sDefaultWindowsEventReportingLevelClientValue = (string)m_oSiteSettings.GetEmbeddedProperty( oClientSCIConfigObject, "Default Windows NT Event Reporting Level" ).GetPropertyValue( "Value2" );


			// Same prefix parsing and comma precondition as for the server values.
			sTempString = sDefaultStatusMessageReportingLevelClientValue.Substring( 0, sDefaultStatusMessageReportingLevelClientValue.IndexOf("," ) );
			sTempStringLowered = sTempString.ToLower();
			switch( sTempStringLowered )
			{
				case "e":
					ClientReportingLevel = StatusReportingLevels.ErrorMilestones;
					break;
				case "ew":
					ClientReportingLevel = StatusReportingLevels.ErrorAndWarningMilestones;
					break;
				case "ewi":
					ClientReportingLevel = StatusReportingLevels.AllMilestones;
					break;
				case "all":
					ClientReportingLevel = StatusReportingLevels.AllMilestonesAndAllDetails;
					break;
				default:
					ClientReportingLevel = StatusReportingLevels.None;
					break;
			}
			ClientReportDetailsOnFailure = sDefaultStatusMessageReportingLevelClientValue.EndsWith( "TRUE" );


			sTempString = sDefaultWindowsEventReportingLevelClientValue.Substring( 0, sDefaultWindowsEventReportingLevelClientValue.IndexOf("," ) );
			sTempStringLowered = sTempString.ToLower();
			switch( sTempStringLowered )
			{
				case "e":
					ClientLoggingLevel = StatusReportingLevels.ErrorMilestones;
					break;
				case "ew":
					ClientLoggingLevel = StatusReportingLevels.ErrorAndWarningMilestones;
					break;
				case "ewi":
					ClientLoggingLevel = StatusReportingLevels.AllMilestones;
					break;
				case "all":
					ClientLoggingLevel = StatusReportingLevels.AllMilestonesAndAllDetails;
					break;
				default:
					ClientLoggingLevel = StatusReportingLevels.None;
					break;
			}
			ClientLogDetailsOnFailure = sDefaultWindowsEventReportingLevelClientValue.EndsWith( "TRUE" );
		}

		/// <summary>
		/// Writes the eight fields back. Both objects are only put near the end, so an exception
		/// earlier in the method leaves the server unchanged.
		/// </summary>
		public void SaveSettings()
		{
			ManagementObject oServerSCIConfigObject = m_oSiteSettings.SMS_SCI_Configuration( "Server Component Status Reporting" );
			ManagementObject oClientSCIConfigObject = m_oSiteSettings.SMS_SCI_ClientConfig( "Client Component Status Reporting" );

			// The flag is forced true for the full-detail level and false for None; for the other
			// levels it keeps the value the caller set. These lines change the public fields
			// themselves, so callers see the adjusted values afterwards. Example:
			// AllMilestonesAndAllDetails with the flag false becomes the flag true.
			if( ServerReportingLevel == StatusReportingLevels.AllMilestonesAndAllDetails )
				ServerReportDetailsOnFailure = true;
			else
				if( ServerReportingLevel == StatusReportingLevels.None )
					ServerReportDetailsOnFailure = false;

			if( ServerLoggingLevel == StatusReportingLevels.AllMilestonesAndAllDetails )
				ServerLogDetailsOnFailure = true;
			else
				if( ServerLoggingLevel == StatusReportingLevels.None )
					ServerLogDetailsOnFailure = false;

			if( ClientReportingLevel == StatusReportingLevels.AllMilestonesAndAllDetails )
				ClientReportDetailsOnFailure = true;
			else
				if( ClientReportingLevel == StatusReportingLevels.None )
					ClientReportDetailsOnFailure = false;

			if( ClientLoggingLevel == StatusReportingLevels.AllMilestonesAndAllDetails )
				ClientLogDetailsOnFailure = true;
			else
				if( ClientLoggingLevel == StatusReportingLevels.None )
					ClientLogDetailsOnFailure = false;

			// Builds the level,flag text that RefreshSettings parses. Example: ErrorMilestones
			// with the flag true gives "E,TRUE".
			string sServerStatusLevelValue = "";
			switch(ServerReportingLevel)
			{
				case StatusReportingLevels.ErrorMilestones:
					sServerStatusLevelValue = "E";
					break;
				case StatusReportingLevels.ErrorAndWarningMilestones:
					sServerStatusLevelValue = "EW";
					break;
				case StatusReportingLevels.AllMilestones:
					sServerStatusLevelValue = "EWI";
					break;
				case StatusReportingLevels.AllMilestonesAndAllDetails:
					sServerStatusLevelValue = "ALL";
					break;
				case StatusReportingLevels.None:
					sServerStatusLevelValue = "NONE";
					break;
			}
			sServerStatusLevelValue += ",";
			sServerStatusLevelValue += ServerReportDetailsOnFailure?"TRUE":"FALSE";

			string sServerStatusLogLevelValue = "";
			switch(ServerLoggingLevel)
			{
				case StatusReportingLevels.ErrorMilestones:
					sServerStatusLogLevelValue = "E";
					break;
				case StatusReportingLevels.ErrorAndWarningMilestones:
					sServerStatusLogLevelValue = "EW";
					break;
				case StatusReportingLevels.AllMilestones:
					sServerStatusLogLevelValue = "EWI";
					break;
				case StatusReportingLevels.AllMilestonesAndAllDetails:
					sServerStatusLogLevelValue = "ALL";
					break;
				case StatusReportingLevels.None:
					sServerStatusLogLevelValue = "NONE";
					break;
			}
			sServerStatusLogLevelValue += ",";
			sServerStatusLogLevelValue += ServerLogDetailsOnFailure?"TRUE":"FALSE";

			string sClientStatusLevelValue = "";
			switch(ClientReportingLevel)
			{
				case StatusReportingLevels.ErrorMilestones:
					sClientStatusLevelValue = "E";
					break;
				case StatusReportingLevels.ErrorAndWarningMilestones:
					sClientStatusLevelValue = "EW";
					break;
				case StatusReportingLevels.AllMilestones:
					sClientStatusLevelValue = "EWI";
					break;
				case StatusReportingLevels.AllMilestonesAndAllDetails:
					sClientStatusLevelValue = "ALL";
					break;
				case StatusReportingLevels.None:
					sClientStatusLevelValue = "NONE";
					break;
			}
			sClientStatusLevelValue += ",";
			sClientStatusLevelValue += ClientReportDetailsOnFailure?"TRUE":"FALSE";


			string sClientStatusLogLevelValue = "";
			switch(ClientLoggingLevel)
			{
				case StatusReportingLevels.ErrorMilestones:
					sClientStatusLogLevelValue = "E";
					break;
				case StatusReportingLevels.ErrorAndWarningMilestones:
					sClientStatusLogLevelValue = "EW";
					break;
				case StatusReportingLevels.AllMilestones:
					sClientStatusLogLevelValue = "EWI";
					break;
				case StatusReportingLevels.AllMilestonesAndAllDetails:
					sClientStatusLogLevelValue = "ALL";
					break;
				case StatusReportingLevels.None:
					sClientStatusLogLevelValue = "NONE";
					break;
			}
			sClientStatusLogLevelValue += ",";
			sClientStatusLogLevelValue += ClientLogDetailsOnFailure?"TRUE":"FALSE";
			
			// Server strings go in the first string argument with the second left empty. Client
			// strings go in the second string argument, with REG_SZ in the first. This matches the
			// Value1 and Value2 reads in RefreshSettings.
			m_oSiteSettings.SetEmbeddedProperty( oServerSCIConfigObject, "Default Status Message Reporting Level", 0, sServerStatusLevelValue, "" );
			m_oSiteSettings.SetEmbeddedProperty( oServerSCIConfigObject, "Default Windows NT Event Reporting Level", 0, sServerStatusLogLevelValue, "" );
			
			m_oSiteSettings.SetEmbeddedProperty( oClientSCIConfigObject, "Default Status Message Reporting Level", 0, "REG_SZ", sClientStatusLevelValue );
			m_oSiteSettings.SetEmbeddedProperty( oClientSCIConfigObject, "Default Windows NT Event Reporting Level", 0, "REG_SZ", sClientStatusLogLevelValue );

			// The server object is put before the client object. If the first Put throws, the
			// client changes and AutoCommit are never reached.
			oServerSCIConfigObject.Put( new PutOptions( m_oSiteSettings.Context ) );
			oClientSCIConfigObject.Put( new PutOptions( m_oSiteSettings.Context ) );

			m_oSiteSettings.AutoCommit();
		}
	}
}

/*
 * Gives read and write access to one site's settings over WMI, reading live values from its
 * SMS_Site instance and site control file items and writing edits to those items. The constructor
 * finds the site server, clones the provider's WMI context, opens a session handle and stores it
 * in that context, refreshes the site control file and caches the site type and the SQL server and
 * database. Every later GetObject, Put and method call passes this context, so edits land in the
 * session's copy of the control file until CommitSCF runs, either through Commit or through
 * AutoCommit after each setter. The embedded-property helpers edit the Props, PropLists and
 * RegMultiStringLists arrays of a fetched item in memory, and the caller must Put the item
 * afterwards. Helper objects for boundaries, site systems and agents are created on first use and
 * hold a reference to this instance.
 */
namespace Microsoft.SystemsManagementServer.Automation
{
	using System;
	using System.Management;
	using System.Collections;
	using System.Collections.Specialized;

	/// This class represents an SMS Site (which can be either Primary or Secondary).<br/>
	/// NOTE: A Central Site is simply a primary site without a parent site<br/>
	/// Changes are NOT immediate, you must call Commit() to make them effective.
	public class SMSSiteSettings
	{

		/////////////////////////////////////////////////////////////
		// Public Properties

		/// Get to the parent provider (which manages the connection to the SMS Provider).
		public SMSProvider Provider
		{
			get
			{
				return m_oProvider;
			}
		}

		/// Get to the Security subsystem for the given site.
		public SMSSiteInstancePermissions Security
		{
			get
			{
				// Created on first access and cached, so every later call returns the same
				// instance; unlike the other helpers it gets the provider and site code, not this
				// object and its session context.
				if (m_oSecurity == null)
					m_oSecurity = new SMSSiteInstancePermissions(m_oProvider, m_sSiteCode);
				return m_oSecurity;
			}
		}

		/// Gets to the underlying WMI Connection object to\r
		/// use for all WMI operations.\r
		public WMIConnection Connection
		{
			get
			{
				return m_oProvider.Connection;
			}
		}

		/// Returns a NameValueCollection which defines the context that should be\r
		/// used for all WMI operations.\r
		public ManagementNamedValueCollection Context
		{
			get
			{
				// Holds the session handle that the constructor adds, which ties Puts made with
				// this context to the session's copy of the site control file; returned by
				// reference, so changes a caller makes to it affect every later call here.
				return m_oWMIContext;
			}
		}

		/// Returns the SiteServer (computer) name for this site.\r
		public string SiteServer
		{
			get
			{
				return m_sSiteServer;
			}
		}

		/// Get the 3-Character SMS Site code, e.g. P01<br/>
		public string SiteCode
		{
			get
			{
				return m_sSiteCode;
			}
		}

		/// If enabled, changes will be immediate and automatically committed.<br/>
		public bool AutoCommitEnabled
		{
			get
			{
				// True by default, so each setter below commits right after its Put; set it to
				// false to batch several edits and then call Commit once.
				return m_bAutoCommitEnabled;
			}
			set
			{
				m_bAutoCommitEnabled = value;
			}
		}

		/// Returns an object used to configure the site boundaries<br/>
		public SMSSiteBoundaries SiteBoundaries
		{
			get
			{
				// Built once on first use and passed this object, so it shares the same session
				// context and auto-commit setting.
				if (m_oSiteBoundaries == null)
					m_oSiteBoundaries = new SMSSiteBoundaries(this);
				return m_oSiteBoundaries;
			}
		}

		/// Returns an object used to configure the roaming boundaries.<br/>
		public SMSRoamingBoundaries RoamingBoundaries
		{
			get
			{
				if (m_oRoamingBoundaries == null)
					m_oRoamingBoundaries = new SMSRoamingBoundaries(this);
				return m_oRoamingBoundaries;
			}
		}

		/// Returns an object used to configure the site systems for this site.<br/>
		public SMSSiteSystems SiteSystems
		{
			get
			{
				if (m_oSiteSystems == null)
					m_oSiteSystems = new SMSSiteSystems(this);
				return m_oSiteSystems;
			}
		}

		/// Returns an object to configure the SMS distribution points for this site.<br/>
		public SMSDistributionPoints DistributionPoints
		{
			get
			{
				if (m_oDistributionPoints == null)
					m_oDistributionPoints = new SMSDistributionPoints(this);
				return m_oDistributionPoints;
			}
		}

		/// Returns an object to configure the SMS 2.0 client access points for this site.<br/>
		public SMSClientAccessPoints ClientAccessPoints
		{
			get
			{
				if (m_oClientAccessPoints == null)
					m_oClientAccessPoints = new SMSClientAccessPoints(this);
				return m_oClientAccessPoints;
			}
		}

		/// Returns an object to configure the SMS 2.0 server locator points for this site.<br/>
		public SMSServerLocatorPoints ServerLocatorPoints
		{
			get
			{
				if (m_oServerLocatorPoints == null)
					m_oServerLocatorPoints = new SMSServerLocatorPoints(this);
				return m_oServerLocatorPoints;
			}
		}

		/// Returns an object to configure the SMS 2.0 reporting points for this site.<br/>
		public SMSReportingPoints ReportingPoints
		{
			get
			{
				if (m_oReportingPoints == null)
					m_oReportingPoints = new SMSReportingPoints(this);
				return m_oReportingPoints;
			}
		}

		/// Returns an object to configure the SMS 2.0 Management points for this site.<br/>
		public SMSManagementPoints ManagementPoints
		{
			get
			{
				if (m_oManagementPoints == null)
					m_oManagementPoints = new SMSManagementPoints(this);
				return m_oManagementPoints;
			}
		}

		/// Returns an object to enable and configure the SMS 2.0 client agents for the site.<br/>
		public SMSClientAgents ClientAgents
		{
			get
			{
				if (m_oClientAgents == null)
					m_oClientAgents = new SMSClientAgents(this);
				return m_oClientAgents;
			}
		}

		/// Returns an object to enable and configure the SMS 2.0 client installation methods for the site.<br/>
		public SMSClientInstallationMethods ClientInstallationMethods
		{
			get
			{
				if (m_oClientInstallationMethods == null)
					m_oClientInstallationMethods = new SMSClientInstallationMethods(this);
				return m_oClientInstallationMethods;
			}
		}

		/// Returns an object to configure the various SMS 2.0 component configurations for the site.<br/>
		public SMSComponentConfigurations ComponentConfigurations
		{
			get
			{
				if (m_oComponentConfigurations == null)
					m_oComponentConfigurations = new SMSComponentConfigurations(this);
				return m_oComponentConfigurations;
			}
		}

		/// Returns an object to configure the various SMS 2.0 discovery methods for the site.<br/>
		public SMSDiscoveryMethods DiscoveryMethods
		{
			get
			{
				if (m_oDiscoveryMethods == null)
					m_oDiscoveryMethods = new SMSDiscoveryMethods(this);
				return m_oDiscoveryMethods;
			}
		}

		/// Returns an object to configure the IIS ports for SMS 2.0 client access.<br/>
		public SMSIISPorts IISPorts
		{
			get
			{
				if (m_oIISPorts == null)
					m_oIISPorts = new SMSIISPorts(this);
				return m_oIISPorts;
			}
		}

		/////////////////////////////////////////////////////////////

		private SMSProvider m_oProvider = null;
		/// <summary>
		/// Cloned from the provider's context and extended with the session handle; null after
		/// finalization.
		/// </summary>
		private ManagementNamedValueCollection m_oWMIContext = null;
		/// <summary>
		/// Read once in the constructor from SMS_Site's ServerName; also the default server for
		/// SMS_SCI_Component lookups.
		/// </summary>
		private string m_sSiteServer;
		private string m_sSiteCode;
		/// <summary>
		/// Returned by GetSessionHandle and released by the finalizer.
		/// </summary>
		private string m_sSessionHandle;
		private bool m_bAutoCommitEnabled = true;
		private SMSSiteInstancePermissions m_oSecurity = null;
		private SMSSiteBoundaries m_oSiteBoundaries = null;
		private SMSRoamingBoundaries m_oRoamingBoundaries = null;
		private SMSSiteSystems m_oSiteSystems = null;
		private SMSDistributionPoints m_oDistributionPoints = null;
		private SMSClientAccessPoints m_oClientAccessPoints = null;
		private SMSServerLocatorPoints m_oServerLocatorPoints = null;
		private SMSReportingPoints m_oReportingPoints = null;
		private SMSManagementPoints m_oManagementPoints = null;
		private SMSClientAgents m_oClientAgents = null;
		private SMSClientInstallationMethods m_oClientInstallationMethods = null;
		private SMSComponentConfigurations m_oComponentConfigurations = null;
		private SMSDiscoveryMethods m_oDiscoveryMethods = null;
		private SMSIISPorts m_oIISPorts = null;
		/// <summary>
		/// Fixed at construction from SMS_Site's Type; not re-read later.
		/// </summary>
		private SiteTypes m_eSiteType;
		/// <summary>
		/// Both stay null when the SQL Server role query in the constructor returns no rows.
		/// </summary>
		private string m_sSQLServer;
		private string m_sSQLDatabase;

		/////////////////////////////////////////////////////////////

		/// Create the main SMSSiteSettings object for the site with the given\r
		/// site code, using the given SMS provider.\r
		internal SMSSiteSettings( SMSProvider oProvider, string sSiteCode )
		{
			// The assignments must come first, because Connection and SiteCode read these fields
			// during the rest of the constructor.
			m_oProvider = oProvider;
			m_sSiteCode = sSiteCode;

			// Find out what server this is
			ManagementObject oSite = Connection.GetObject("SMS_Site.SiteCode=\"" + EscapeWql(sSiteCode) + "\"");
			// After this lookup the constructor clones the provider's context and adds the new
			// session handle to the clone before calling Refresh, because Refresh and every later
			// call send Context; the provider's own context is left without the handle. The Type
			// test then reads SMS_Site after the refresh: 1 gives SecondarySite and any other
			// value gives PrimarySite.
			m_sSiteServer = (string)oSite.GetPropertyValue("ServerName");

			// Clone the WMI context so we can use it for other operations.
			// We will get a session handle and add it to the context to make it "apply" the offline
			// object to the existing SCM.
			m_oWMIContext = oProvider.Context.Clone();

			// Get a session handle using the context
			m_sSessionHandle = GetSessionHandle();

			// Add it to our WMI Context - it persists until the SMSSiteSettings object is destroyed
			m_oWMIContext.Add("SessionHandle", m_sSessionHandle);

			// Always get the latest
			Refresh();

			///
			/// See if this is a Primary or Secondary site
			///
			if ((uint)SMS_Site.GetPropertyValue("Type") == 1)
				m_eSiteType = SiteTypes.SecondarySite;
			else
				m_eSiteType = SiteTypes.PrimarySite;

			///
			/// Get the SQL server where the site data is stored.
			///
			string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + EscapeWql(SiteCode) +
				"\" AND RoleName=\"SMS SQL Server\"";

			// Only the first row is used, and the loop breaks after it.
			ManagementObjectCollection collection = Connection.ExecuteQuery(sQuery, Context);
			foreach (ManagementObject oItem in collection)
			{
				// The value is expected to start with two backslashes, which Substring(2) removes:
				// a path of two backslashes followed by SRV1 yields SRV1.
				m_sSQLServer = (string)oItem.GetPropertyValue("NetworkOSPath");
				// chop off leading \\\\
				m_sSQLServer = m_sSQLServer.Substring(2);

				// get the SQL Database
				string[] aProps = GetEmbeddedPropertyList( oItem, "Databases" );
				// Takes the first entry of the Databases list and keeps the text after its last
				// comma, trimmed: "SRV1, SMS_P01" gives "SMS_P01". With no comma, LastIndexOf
				// returns -1, so the start index is 0 and the whole entry is kept.
				string sProp = aProps[0];
				m_sSQLDatabase = sProp.Substring( sProp.LastIndexOf(",")+1 ).Trim();

				break;
			}
		}

		/// Destructor - release the session handle if we have one.<br/>
		~SMSSiteSettings()
		{
			// Runs on the finalizer thread and calls ReleaseSessionHandle with the stored handle,
			// then drops the context and provider references. An exception thrown here would end
			// the process, so a release that fails (a lost connection, or a constructor that
			// failed before it had a handle) is dropped.
			try
			{
				ReleaseSessionHandle();
			}
			catch (Exception)
			{
			}
			m_oWMIContext = null;
			m_oProvider = null;
		}

		/// Escape a value for use inside a quoted WQL string or object path key.<br/>
		private static string EscapeWql( string sValue )
		{
			// Null passes through unchanged, so a null site code ends up as an empty key inside
			// the concatenated path.
			if (sValue == null)
				return sValue;
			// Backslashes are doubled before quotes are escaped; in the other order the backslash
			// added before each quote would itself be doubled. Example: a"b\c becomes a\"b\\c.
			return sValue.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		/// Refresh the local cached copy of this site's SCF<br/>
		internal void Refresh( string sSiteCode )
		{
			// Calls the static RefreshSCF method on the SMS_SiteControlFile class with the session
			// context, which reloads the session's cached copy of the named site's control file;
			// the infinite timeout waits for as long as the call takes.
			ManagementClass cl = Connection.GetClass("SMS_SiteControlFile", Context);

			///
			/// Get parameters object
			///
			MethodData method = cl.Methods["RefreshSCF"];
			ManagementBaseObject oInParams = method.InParameters;

			///
			/// Fill in the In parameter values
			///
			oInParams.SetPropertyValue("SiteCode", sSiteCode);
			 
			///
			/// Execute the method
			///
			cl.InvokeMethod("RefreshSCF", oInParams, new InvokeMethodOptions(Context, ManagementOptions.InfiniteTimeout));
		}

		/// Refresh the local cached copy of this site's SCF<br/>
		public void Refresh()
		{
			// Uses this object's site code; the internal overload lets other code refresh another
			// site's file within this session.
			Refresh(m_sSiteCode);
		}

		/// Commit the local cached copy of this site's SCF up to the provider machine.<br/>
		internal void Commit( string sSiteCode )
		{
			// Invokes CommitSCF with the session context so the edits Put under this session
			// handle are written back for the given site; like Refresh, it waits without a
			// timeout.
			ManagementClass cl = Connection.GetClass("SMS_SiteControlFile", Context);

			///
			/// Get parameters object
			///
			MethodData method = cl.Methods["CommitSCF"];
			ManagementBaseObject oInParams = method.InParameters;

			///
			/// Fill in the In parameter
			///
			oInParams.SetPropertyValue("SiteCode", sSiteCode);
			 
			///
			/// Execute the method
			///
			cl.InvokeMethod("CommitSCF", oInParams, new InvokeMethodOptions(Context, ManagementOptions.InfiniteTimeout));
		}

		/// Commit the local cached copy of this site's SCF up to the provider machine.<br/>
		public void Commit()
		{
			Commit(m_sSiteCode);
		}

		/// Cause a SCF commit to occur if auto commit is enabled.<br/>
		internal void AutoCommit()
		{
			// With auto-commit off, edits stay in the session copy until Commit is called.
			if (!m_bAutoCommitEnabled)
				return;

			Commit();
		}

		/// Get a session handle from the provider
		private string GetSessionHandle()
		{
			// Runs before the handle is in Context, so the call is made with the context cloned
			// from the provider; the one-minute timeout limits how long it can block.
			ManagementClass cl = Connection.GetClass("SMS_SiteControlFile", Context);

			// GetSessionHandle has no in parameters

			///
			/// Execute the method
			///
			ManagementBaseObject oResult = cl.InvokeMethod("GetSessionHandle", null,
				new InvokeMethodOptions(Context, new TimeSpan(0, 1, 0))); // return quick if no lock
			// Read from the method's out parameters; the constructor adds it to Context as
			// SessionHandle.
			return (string)oResult.GetPropertyValue("SessionHandle");
		}

		/// Release the remote session handle (should be done to avoid possible SiteControlManager leaks).<br/>
		private void ReleaseSessionHandle()
		{
			// Sends the handle stored at construction; the one-minute timeout keeps the finalizer
			// from waiting indefinitely.
			ManagementClass cl = Connection.GetClass("SMS_SiteControlFile", Context);

			///
			/// Get parameters object
			///
			MethodData method = cl.Methods["ReleaseSessionHandle"];
			ManagementBaseObject oInParams = method.InParameters;

			///
			/// Fill in the In parameter
			///
			oInParams.SetPropertyValue("SessionHandle", m_sSessionHandle);
			 
			///
			/// Execute the method
			///
			cl.InvokeMethod("ReleaseSessionHandle", oInParams,
				new InvokeMethodOptions(Context, new TimeSpan(0, 1, 0))); // return quick if no lock
		}

		/// Set an embedded property<br/>
		public void SetEmbeddedProperty( ManagementBaseObject oSCFItem, string sPropName, int iValue, string sValue1, string sValue2 )
		{
			// Check to see if it is defined, and if so simply set the values
			object oVal = oSCFItem.GetPropertyValue("Props");
			// Props holds an array of embedded property objects; when it is missing or not an
			// array, the code falls through and creates a new entry.
			if (oVal != null && oVal.GetType().IsArray)
			{
				object[] aObjects = (object[])oVal;
				foreach (ManagementBaseObject oPropLive in aObjects)
				{
					// Names are compared after lowercasing both sides, so "Security Mode" matches
					// "security mode"; the first match is updated and the search stops.
					if (((string)oPropLive.GetPropertyValue("PropertyName")).ToLower() == sPropName.ToLower())
					{
						// found it
						oPropLive.SetPropertyValue( "Value", iValue );
						oPropLive.SetPropertyValue( "Value1", sValue1 );
						oPropLive.SetPropertyValue( "Value2", sValue2 );
						// Assigns the array back to Props so the edited element is set on the item
						// itself and not only on the element read from it; the item still needs a
						// Put by the caller.
						oSCFItem.SetPropertyValue( "Props", oVal );
						return;
					}
				}
			}

			// not found, create a new one and add it to the map
			ManagementClass cl = Connection.GetClass("SMS_EmbeddedProperty", Context);
			// A new SMS_EmbeddedProperty instance carries the name and all three values, so a
			// property written this way always has Value, Value1 and Value2 set.
			ManagementObject oMgmtBaseObj = cl.CreateInstance();
			oMgmtBaseObj.SetPropertyValue( "PropertyName", sPropName );
			oMgmtBaseObj.SetPropertyValue( "Value", iValue );
			oMgmtBaseObj.SetPropertyValue( "Value1", sValue1 );
			oMgmtBaseObj.SetPropertyValue( "Value2", sValue2 );

			// When Props is null, the new entry becomes a one-element array.
			if (oVal == null)
				oSCFItem.SetPropertyValue("Props", new object[] { oMgmtBaseObj } );
			else
			{
				object[] aPropsLive = (object[])oVal;
				// The array grows by one: with bounds 0 and 2 (three entries), the new length is 2
				// - 0 + 2 = 4, the loop copies indexes 0 to 2, and the new entry goes in index 3.
				int iNewPropDim = aPropsLive.GetUpperBound(0) - aPropsLive.GetLowerBound(0) + 2;
				object[] aPropsNew = new object[iNewPropDim];
				for (int idx = 0; idx < iNewPropDim - 1; idx++)
					aPropsNew[idx] = aPropsLive[aPropsLive.GetLowerBound(0) + idx];
				aPropsNew[iNewPropDim - 1] = oMgmtBaseObj;
				oSCFItem.SetPropertyValue("Props", aPropsNew);
			}
		}

		/// Set an embedded property list, e.g. SMS_DHCP_Options.<br/>
		/// Existing lists w/ the same name will be overwritten.<br/>
		public void SetEmbeddedPropertyList( ManagementBaseObject oSCFItem, string sPropListName, string[] aValues )
		{
			// Check to see if it is defined, and if so simply set the values
			object oVal = oSCFItem.GetPropertyValue("PropLists");
			// Same lookup-or-append logic as SetEmbeddedProperty, but it works on PropLists and
			// matches PropertyListName case-insensitively.
			if (oVal != null && oVal.GetType().IsArray)
			{
				object[] aObjects = (object[])oVal;
				foreach (ManagementBaseObject oPropLive in aObjects)
				{
					if (((string)oPropLive.GetPropertyValue("PropertyListName")).ToLower() == sPropListName.ToLower())
					{
						// found it
						oPropLive.SetPropertyValue( "Values", aValues );
						oSCFItem.SetPropertyValue( "PropLists", oVal );
						return;
					}
				}
			}

			// not found, create a new one and add it to the map
			ManagementClass cl = Connection.GetClass("SMS_EmbeddedPropertyList", Context);
			ManagementObject oMgmtBaseObj = cl.CreateInstance();
			oMgmtBaseObj.SetPropertyValue( "PropertyListName", sPropListName );
			oMgmtBaseObj.SetPropertyValue( "Values", aValues );

			if (oVal == null)
				oSCFItem.SetPropertyValue("PropLists", new object[] { oMgmtBaseObj } );
			else
			{
				object[] aPropsLive = (object[])oVal;
				// Grows the array by one slot, as in SetEmbeddedProperty; the new list goes last.
				int iNewPropDim = aPropsLive.GetUpperBound(0) - aPropsLive.GetLowerBound(0) + 2;
				object[] aPropsNew = new object[iNewPropDim];
				for (int idx = 0; idx < iNewPropDim - 1; idx++)
					aPropsNew[idx] = aPropsLive[aPropsLive.GetLowerBound(0) + idx];
				aPropsNew[iNewPropDim - 1] = oMgmtBaseObj;
				oSCFItem.SetPropertyValue("PropLists", aPropsNew);
			}
		}

		/// Set an embedded property list, e.g. SMS_DHCP_Options.<br/>
		/// Existing lists w/ the same name will be overwritten.<br/>
		public void SetEmbeddedPropertyList( ManagementBaseObject oSCFItem, string sPropListName, ArrayList alValues )
		{
			// Each element is cast to string, so any element of another type throws
			// InvalidCastException before the item is touched.
			string[] aValues = new string[alValues.Count];
			for (int idx=0;idx<alValues.Count;idx++)
				aValues[idx] = (string)alValues[idx];

			SetEmbeddedPropertyList( oSCFItem, sPropListName, aValues );
		}

		/// Set an embedded property list, e.g. SMS_DHCP_Options.<br/>
		/// Existing lists w/ the same name will be overwritten.<br/>
		public void SetEmbeddedPropertyList( ManagementBaseObject oSCFItem, string sPropListName, StringCollection cValues )
		{
			// Copies the collection into an array in order and then uses the array overload, so
			// the same matching and append rules apply.
			string[] aValues = new string[cValues.Count];
			for (int idx=0;idx<cValues.Count;idx++)
				aValues[idx] = cValues[idx];

			SetEmbeddedPropertyList( oSCFItem, sPropListName, aValues );
		}



		/// Set an SMS_Client_Reg_MultiString_List value.<br/>
		public void SetEmbeddedRegMultiStringList( ManagementBaseObject oSCFItem, string sValueName, string[] aValueStrings )
		{
			// Check to see if it is defined, and if so simply set the values
			object oVal = oSCFItem.GetPropertyValue("RegMultiStringLists");
			// Same lookup-or-append logic again, this time on RegMultiStringLists, matching
			// ValueName case-insensitively and replacing ValueStrings.
			if (oVal != null && oVal.GetType().IsArray)
			{
				object[] aObjects = (object[])oVal;
				foreach (ManagementBaseObject oPropLive in aObjects)
				{
					if (((string)oPropLive.GetPropertyValue("ValueName")).ToLower() == sValueName.ToLower())
					{
						// found it
						oPropLive.SetPropertyValue( "ValueStrings", aValueStrings );
						oSCFItem.SetPropertyValue( "RegMultiStringLists", oVal );
						return;
					}
				}
			}

			// not found, create a new one and add it to the map
			ManagementClass cl = Connection.GetClass("SMS_Client_Reg_MultiString_List", Context);
			ManagementObject oMgmtBaseObj = cl.CreateInstance();
			oMgmtBaseObj.SetPropertyValue( "ValueName", sValueName );
			oMgmtBaseObj.SetPropertyValue( "ValueStrings", aValueStrings );

			if (oVal == null)
				oSCFItem.SetPropertyValue("RegMultiStringLists", new object[] { oMgmtBaseObj } );
			else
			{
				object[] aPropsLive = (object[])oVal;
				// The new SMS_Client_Reg_MultiString_List entry is added at the end of a copy that
				// is one slot longer than the existing array.
				int iNewPropDim = aPropsLive.GetUpperBound(0) - aPropsLive.GetLowerBound(0) + 2;
				object[] aPropsNew = new object[iNewPropDim];
				for (int idx = 0; idx < iNewPropDim - 1; idx++)
					aPropsNew[idx] = aPropsLive[aPropsLive.GetLowerBound(0) + idx];
				aPropsNew[iNewPropDim - 1] = oMgmtBaseObj;
				oSCFItem.SetPropertyValue("RegMultiStringLists", aPropsNew);
			}
		}

		/// Set an SMS_Client_Reg_MultiString_List value.<br/>
		public void SetEmbeddedRegMultiStringList( ManagementBaseObject oSCFItem, string sValueName, ArrayList alValueStrings )
		{
			// Converts to string[] with a cast per element and then uses the array overload.
			string[] aValueStrings = new string[alValueStrings.Count];
			for (int idx=0;idx<alValueStrings.Count;idx++)
				aValueStrings[idx] = (string)alValueStrings[idx];

			SetEmbeddedRegMultiStringList( oSCFItem, sValueName, aValueStrings );
		}

		/// Set an SMS_Client_Reg_MultiString_List value.<br/>
		public void SetEmbeddedRegMultiStringList( ManagementBaseObject oSCFItem, string sValueName, StringCollection cValueStrings )
		{
			string[] aValueStrings = new string[cValueStrings.Count];
			for (int idx=0;idx<cValueStrings.Count;idx++)
				aValueStrings[idx] = cValueStrings[idx];

			SetEmbeddedRegMultiStringList( oSCFItem, sValueName, aValueStrings );
		}

		/// Get an embedded property<br/>
		public ManagementBaseObject GetEmbeddedProperty( ManagementBaseObject oSCFItem, string sPropName )
		{
			// Check to see if it is defined, and if so simply return it
			object oVal = oSCFItem.GetPropertyValue("Props");
			// Returns null both when Props is absent and when the name is not found, and callers
			// read null as "use the default".
			if (oVal == null || !oVal.GetType().IsArray)
				return null;

			object[] aObjects = (object[])oVal;
			foreach (ManagementBaseObject oPropLive in aObjects)
			{
				// Returns the live element, so a caller that changes it is editing the item's own
				// entry.
				if (((string)oPropLive.GetPropertyValue("PropertyName")).ToLower() == sPropName.ToLower())
				{
					// found it
					return oPropLive;
				}
			}

			// not found
			return null;
		}

		/// Get an embedded property list, e.g. SMS_DHCP_Options.<br/>
		public string[] GetEmbeddedPropertyList( ManagementBaseObject oSCFItem, string sPropListName )
		{
			// Check to see if it is defined, and if so simply return the values
			object oVal = oSCFItem.GetPropertyValue("PropLists");
			// Returns null when the list is missing; the constructor's SQL database lookup indexes
			// the result directly.
			if (oVal == null || !oVal.GetType().IsArray)
				return null;

			object[] aObjects = (object[])oVal;
			foreach (ManagementBaseObject oPropLive in aObjects)
			{
				if (((string)oPropLive.GetPropertyValue("PropertyListName")).ToLower() == sPropListName.ToLower())
				{
					// found it
					System.Array oValues = (System.Array)oPropLive.GetPropertyValue("Values");
					// Copies the Values array into a new string[] of the same length, so changing
					// the returned array does not touch the item.
					string[] oRetValues = new string[oValues.Length];
					oValues.CopyTo(oRetValues, 0);
					return oRetValues;
				}
			}

			// not found
			return null;
		}

		/// Get a string list property, e.g. SMS_Client_Reg_MultiString_List.<br/>
		public string[] GetEmbeddedRegMultiStringList( ManagementBaseObject oSCFItem, string sValueName )
		{
			// Check to see if it is defined, and if so simply return the values
			object oVal = oSCFItem.GetPropertyValue("RegMultiStringLists");
			// Works like GetEmbeddedPropertyList but on RegMultiStringLists, and returns a copy of
			// ValueStrings for the first name matched case-insensitively.
			if (oVal == null || !oVal.GetType().IsArray)
				return null;

			object[] aObjects = (object[])oVal;
			foreach (ManagementBaseObject oPropLive in aObjects)
			{
				if (((string)oPropLive.GetPropertyValue("ValueName")).ToLower() == sValueName.ToLower())
				{
					// found it
					System.Array oValues = (System.Array)oPropLive.GetPropertyValue("ValueStrings");
					string[] oRetValues = new string[oValues.Length];
					oValues.CopyTo(oRetValues, 0);
					return oRetValues;
				}
			}

			// not found
			return null;
		}




		/////////////////////////////////////////////////////////////
		/// Here we gather access to various API's used in the WMI plumbing\r

		public ManagementObject SMS_Site
		{
			get
			{
				// Fetched again on every access with the session context, so each read sees
				// current values; a setter must change and Put the same instance it fetched.
				return Connection.GetObject("SMS_Site.SiteCode=\"" + EscapeWql(m_sSiteCode) + "\"", Context);
			}
		}

		public ManagementObject SMS_SiteControlFile
		{
			get
			{
				// Keyed on the site code only.
				return Connection.GetObject("SMS_SiteControlFile.SiteCode=\"" + EscapeWql(m_sSiteCode) + "\"", Context);
			}
		}

		public ManagementObject SMS_SCI_SiteDefinition
		{
			get
			{
				// The key combines FileType, the fixed item name and type, and the site code; each
				// access returns a fresh object, so a property getter that reads it several times
				// fetches it several times.
				return Connection.GetObject ("SMS_SCI_SiteDefinition.FileType=2," + 
					"ItemName=\"Site Definition\"," + "ItemType=\"Site Definition\"," + 
					"SiteCode=\"" + EscapeWql(m_sSiteCode) + "\"" , Context);
			}
		}

		public ManagementObject SMS_SCI_SiteAssignment
		{
			get
			{
				return Connection.GetObject ("SMS_SCI_SiteAssignment.FileType=2," + 
					"ItemName=\"Site Assignment\"," + "ItemType=\"Site Assignment\"," + 
					"SiteCode=\"" + EscapeWql(m_sSiteCode) + "\"" , Context);
			}
		}

		public ManagementObject SMS_SCI_RoamingBoundary
		{
			get
			{
				// Same key pattern as the site definition, with the roaming boundary item name and
				// type.
				return Connection.GetObject("SMS_SCI_RoamingBoundary.FileType=2," + 
					"ItemName=\"Roaming Boundary\"," + 
					"ItemType=\"Roaming Boundary\"," + 
					"SiteCode=\"" + EscapeWql(m_sSiteCode) + "\"" , Context);
			}
		}

		public ManagementObject SMS_SCI_ClientComp(string sClientComponentName)
		{
			// The caller's component name becomes the escaped ItemName in the key.
			return Connection.GetObject ("SMS_SCI_ClientComp.FileType=2," + 
				"ItemName=\"" + EscapeWql(sClientComponentName) + "\"," + 
				"ItemType=\"Client Component\"," + 
				"SiteCode=\"" + EscapeWql(m_sSiteCode) + "\"" , Context);
		}

		public ManagementObject SMS_SCI_Component(string sComponentName) 
		{
			// Defaults the server part of the key to the site server read in the constructor.
			return SMS_SCI_Component( sComponentName, m_sSiteServer );
		}

		public ManagementObject SMS_SCI_Component(string sComponentName, string sServer) 
		{
			// ItemName joins component and server with a pipe, for example
			// SMS_POLICY_PROVIDER|SRV1; each part is escaped separately.
			return Connection.GetObject ("SMS_SCI_Component.FileType=2," + 
				"ItemName=\"" + EscapeWql(sComponentName) + "|" + EscapeWql(sServer) + "\"," + 
				"ItemType=\"Component\"," + 
				"SiteCode=\"" + EscapeWql(m_sSiteCode) + "\"" , Context);
		}


		public ManagementObject SMS_SCI_Configuration(string sConfigName)
		{
			// Key uses ItemType Configuration with the given name as ItemName.
			return Connection.GetObject ("SMS_SCI_Configuration.FileType=2," + 
				"ItemName=\"" + EscapeWql(sConfigName) + "\"," + 
				"ItemType=\"Configuration\"," + 
				"SiteCode=\"" + EscapeWql(m_sSiteCode) + "\"" , Context);
		}

		public ManagementObject SMS_SCI_ClientConfig(string sClientConfigName)
		{
			// Key uses ItemType Client Configuration with the given name as ItemName.
			return Connection.GetObject ("SMS_SCI_ClientConfig.FileType=2," + 
				"ItemName=\"" + EscapeWql(sClientConfigName) + "\"," + 
				"ItemType=\"Client Configuration\"," + 
				"SiteCode=\"" + EscapeWql(m_sSiteCode) + "\"" , Context);
		}

		/////////////////////////////////////////////////////////////

		/// Get the Site Type<br/>
		public SiteTypes SiteType
		{
			get
			{
				return m_eSiteType;
			}
		}

		/// Get the Site Build Number<br/>
		public int BuildNumber
		{
			get
			{
				// Convert.ToInt32 accepts whatever numeric type the boxed WMI value has, whereas a
				// direct cast would need the exact boxed type.
				return System.Convert.ToInt32(SMS_Site.GetPropertyValue("BuildNumber"));
			}
		}

		/// Get the Install directory for the given site<br/>
		public string SiteInstallPath
		{
			get
			{
				return (string)SMS_Site.GetPropertyValue("InstallDir");
			}
		}

		/// Get the current software version of the given site.<br/>
		public string Version
		{
			get
			{
				return ((string)SMS_Site.GetPropertyValue("Version"));
			}
		}

		/// Get the site's public key blob<br/>
		public string AddressPublicKey
		{
			get
			{
				return (string)SMS_SCI_SiteDefinition.GetPropertyValue( "AddressPublicKey" );
			}
		}

		/// Get the Status of the given site<br/>
		public SiteStatusValues Status
		{
			get
			{
				// The boxed value must be unboxed as uint before it can become the enum; casting the
				// object straight to the enum would throw InvalidCastException.
				return (SiteStatusValues)(uint)SMS_Site.GetPropertyValue("Status");
			}
		}

		/// Get the name of the SQL server where this site's data is stored<br/>
		public string SQLServer
		{
			get
			{
				return m_sSQLServer;
			}
		}

		/// Get the name of the SQL Database for this site<br/>
		public string SQLDatabase
		{
			get
			{
				return m_sSQLDatabase;
			}
		}

		/// Get the site-wide securiy mode for this site.<br/>
		public SecurityModes SecurityMode
		{
			get
			{
				// A site definition without a Security Mode property reads as Advanced.
				ManagementBaseObject oProp = GetEmbeddedProperty( SMS_SCI_SiteDefinition, "Security Mode" );
				if (oProp==null)
					return SecurityModes.Advanced; // default

				// Value1 is compared in upper case, so "standard" and "Standard" both give
				// Standard; any other text gives Advanced.
				string sMode = (string)oProp.GetPropertyValue("Value1");
				if (sMode.ToUpper() == "STANDARD")
					return SecurityModes.Standard;
				else
					return SecurityModes.Advanced;
			}
			set
			{
				// Only Advanced can be written; asking for Standard throws before anything is
				// fetched or changed.
				if (value == SecurityModes.Standard)
					throw new ArgumentException("Changing Site Server security mode to Standard is NOT SUPPORTED!");

				ManagementObject oObj = SMS_SCI_SiteDefinition;
				// Stores Value 0, Value1 "Advanced" and Value2 "", then Puts the item under the
				// session context and commits if auto-commit is on.
				SetEmbeddedProperty( oObj, "Security Mode", 0, "Advanced", "");
				oObj.Put( new PutOptions(Context) );
				AutoCommit();
			}
		}

		/// Get the Parent Site Code for this site.<br/>
		public string ParentSiteCode
		{
			get
			{
				// Read straight from the site definition item on each access.
				return (string)SMS_SCI_SiteDefinition.GetPropertyValue("ParentSiteCode");

			}
			set
			{
				string sParentCode = value;
				// Null is stored as an empty string, which clears the parent code.
				if (sParentCode == null)
					sParentCode = "";
				ManagementObject oObj = SMS_SCI_SiteDefinition;
				oObj.SetPropertyValue("ParentSiteCode", sParentCode);
				oObj.Put( new PutOptions(Context) );
				AutoCommit();
			}
		}

		/// Get the name for this site<br/>
		public string SiteName
		{
			get
			{
				return (string)SMS_Site.GetPropertyValue("SiteName");
			}
			set
			{
				// Writes the SMS_Site instance, not a site control file item, and no AutoCommit
				// call follows this Put.
				ManagementObject oObj = SMS_Site;
				oObj.SetPropertyValue( "SiteName", value );
				oObj.Put( new PutOptions(Context) );
			}
		}

		/// Get the comment for this site.<br/>
		public string Comment
		{
			get
			{
				// Returns an empty string, not null, when the site has no Comments property.
				ManagementBaseObject oProp = GetEmbeddedProperty( SMS_SCI_SiteDefinition, "Comments" );
				if (oProp == null)
					return "";

				return (string)oProp.GetPropertyValue("Value1");
			}
			set
			{
				ManagementObject oObj = SMS_SCI_SiteDefinition;
				// The comment goes in Value1 with Value 0 and an empty Value2.
				SetEmbeddedProperty(oObj, "Comments", 0, value, "");
				oObj.Put( new PutOptions(Context) );
				AutoCommit();
			}
		}

		/// Get the value indicating whether or not to publish these site\r
		/// systems to the Active Directory.\r
		public bool PublishIdentityToAD
		{
			get
			{
				ManagementBaseObject oProp = GetEmbeddedProperty( SMS_SCI_SiteDefinition, "Update Active Directory" );
				if (oProp == null)
					return false; // default
				// Only a stored Value of exactly 1 reads as true, so 2 reads as false; the setter
				// writes 1 or 0.
				return (uint)oProp.GetPropertyValue("Value")==1?true:false;
			}
			set
			{
				int iVal = value?1:0;
				ManagementObject oObj = SMS_SCI_SiteDefinition;
				SetEmbeddedProperty(oObj, "Update Active Directory", iVal, "", "");
				oObj.Put( new PutOptions(Context) );
				AutoCommit();
			}
		}

		/// Gets/sets a value that determines whether or not 2.0 child sites\r
		/// are refused (the inverse of the "Allow 2.0 child sites" setting).\r
		public bool DoNotAcceptUnsignedDataFromOldChildSites
		{
			get
			{
				ManagementBaseObject oProp = GetEmbeddedProperty( SMS_SCI_SiteDefinition, "Allow 2.0 child sites" );
				if (oProp == null)
					return false;
				// The stored Value is inverted: 0 gives true and any other value gives false,
				// while a missing property gives false. The setter writes 0 for true and 1 for
				// false, so a round trip keeps the value.
				return (uint)oProp.GetPropertyValue("Value")!=0?false:true;
			}
			set
			{
				int iVal = value?0:1;
				ManagementObject oObj = SMS_SCI_SiteDefinition;
				SetEmbeddedProperty(oObj, "Allow 2.0 child sites", iVal, "", "");
				oObj.Put( new PutOptions(Context) );
				AutoCommit();
			}
		}

		/// Gets/sets a value that determines whether or not unknown child sites\r
		/// are refused (the inverse of the "Allow unknown child sites" setting).\r
		public bool RequireSecureKeyExchange
		{
			get
			{
				ManagementBaseObject oProp = GetEmbeddedProperty( SMS_SCI_SiteDefinition, "Allow unknown child sites" );
				if (oProp == null)
					return false;
				// Same inversion on "Allow unknown child sites": 0 reads true, nonzero reads
				// false, and a missing property reads false.
				return (uint)oProp.GetPropertyValue("Value")!=0?false:true;
			}
			set
			{
				int iVal = value?0:1;
				ManagementObject oObj = SMS_SCI_SiteDefinition;
				SetEmbeddedProperty(oObj, "Allow unknown child sites", iVal, "", "");
				oObj.Put( new PutOptions(Context) );
				AutoCommit();
			}
		}

		/// Get the value indicating whether or not to sign client inventory data\r
		/// by default<br/>
		public bool SignInventoryData
		{
			get
			{
				// We must get property of server policy provider since compnent properties are 
				// stored legacy style in the component
				ManagementObject omComp = SMS_SCI_Component("SMS_POLICY_PROVIDER");
				// Read from the policy provider component on the site server, not from the site
				// definition; a missing property reads as false.
				ManagementBaseObject oProp = GetEmbeddedProperty( omComp, "Use Signing" );
				if (oProp == null)
					return false; // default
				return (uint)oProp.GetPropertyValue("Value")==1?true:false;
			}
			set
			{
				// Writes 1 or 0 to "Use Signing" on the component item, then Puts that item and
				// commits when auto-commit is on.
				int iVal = value?1:0;
				ManagementObject omComp = SMS_SCI_Component("SMS_POLICY_PROVIDER");
				SetEmbeddedProperty(omComp, "Use Signing", iVal, "", "");
				omComp.Put( new PutOptions(Context) );
				AutoCommit();
			}
		}

		/// Get the value indicating a policy that encryption is used for\r
		/// inventory data by default<br/>
		public bool EncryptInventoryData
		{
			get
			{
				// We must get property of server policy provider since compnent properties are 
				// stored legacy style in the component
				ManagementObject omComp = SMS_SCI_Component("SMS_POLICY_PROVIDER");
				// Same lookup as SignInventoryData, using the "Use Encryption" property; only a
				// stored 1 reads as true.
				ManagementBaseObject oProp = GetEmbeddedProperty( omComp, "Use Encryption" );
				if (oProp == null)
					return false; // default
				return (uint)oProp.GetPropertyValue("Value")==1?true:false;
			}
			set
			{
				int iVal = value?1:0;
				ManagementObject omComp = SMS_SCI_Component("SMS_POLICY_PROVIDER");
				SetEmbeddedProperty(omComp, "Use Encryption", iVal, "", "");
				omComp.Put( new PutOptions(Context) );
				AutoCommit();
			}
		}

		/// Gets a collection of child sites<br/>
		public SMSSiteSettings[] ChildSites
		{
			get
			{
				// Collects the site codes first and builds the objects afterwards. Each new
				// SMSSiteSettings runs the full constructor, opening its own session handle,
				// refreshing its site control file and querying its SQL role, so each child costs
				// several WMI calls.
				ArrayList oSiteList = new ArrayList();

				// Matches sites whose ReportingSiteCode equals this site's code, so only sites
				// reporting directly to this one are returned.
				string sQuery = "SELECT SiteCode FROM SMS_Site WHERE ReportingSiteCode=\"" + EscapeWql(SiteCode) + "\"";
				foreach (ManagementObject obj in Connection.ExecuteQuery(sQuery))
					oSiteList.Add((string)obj.GetPropertyValue("SiteCode"));

				SMSSiteSettings[] oSiteSettingsArray = new SMSSiteSettings[oSiteList.Count];
				int idx = 0;
				foreach (string sSiteCode in oSiteList)
				{
					oSiteSettingsArray[idx] = new SMSSiteSettings( m_oProvider, sSiteCode );
					idx++;
				}

				return oSiteSettingsArray;
			}
		}

		/// Gets a collection of all sites except this one.<br/>
		public SMSSiteSettings[] DescendingSites
		{
			get
			{
				ArrayList oSiteList = new ArrayList();

				// Matches every site whose code differs from this one, whatever its place in the
				// hierarchy.
				string sQuery = "SELECT SiteCode FROM SMS_Site WHERE SiteCode != \"" + EscapeWql(SiteCode) + "\"";
				foreach (ManagementObject obj in Connection.ExecuteQuery(sQuery))
					oSiteList.Add((string)obj.GetPropertyValue("SiteCode"));

				SMSSiteSettings[] oSiteSettingsArray = new SMSSiteSettings[oSiteList.Count];
				int idx = 0;
				foreach (string sSiteCode in oSiteList)
				{
					oSiteSettingsArray[idx] = new SMSSiteSettings( m_oProvider, sSiteCode );
					idx++;
				}

				return oSiteSettingsArray;
			}
		}

		/// Gets a collection of child primary sites<br/>
		public SMSSiteSettings[] ChildPrimarySites
		{
			get
			{
				ArrayList oSiteList = new ArrayList();

				// Adds Type=2 to the direct-child filter; the constructor treats every Type other
				// than 1 as a primary site.
				string sQuery = "SELECT SiteCode FROM SMS_Site WHERE ReportingSiteCode=\"" + EscapeWql(SiteCode) +
					"\" AND Type=2";
				foreach (ManagementObject obj in Connection.ExecuteQuery(sQuery))
					oSiteList.Add((string)obj.GetPropertyValue("SiteCode"));

				SMSSiteSettings[] oSiteSettingsArray = new SMSSiteSettings[oSiteList.Count];
				int idx = 0;
				foreach (string sSiteCode in oSiteList)
				{
					oSiteSettingsArray[idx] = new SMSSiteSettings( m_oProvider, sSiteCode );
					idx++;
				}

				return oSiteSettingsArray;
			}
		}

		/// Gets a collection of child secondary sites<br/>
		public SMSSiteSettings[] ChildSecondarySites
		{
			get
			{
				ArrayList oSiteList = new ArrayList();

				// Adds Type=1 to the direct-child filter, the same value the constructor maps to
				// SecondarySite.
				string sQuery = "SELECT SiteCode FROM SMS_Site WHERE ReportingSiteCode=\"" + EscapeWql(SiteCode) +
					"\" AND Type=1";
				foreach (ManagementObject obj in Connection.ExecuteQuery(sQuery))
					oSiteList.Add((string)obj.GetPropertyValue("SiteCode"));

				SMSSiteSettings[] oSiteSettingsArray = new SMSSiteSettings[oSiteList.Count];
				int idx = 0;
				foreach (string sSiteCode in oSiteList)
				{
					oSiteSettingsArray[idx] = new SMSSiteSettings( m_oProvider, sSiteCode );
					idx++;
				}

				return oSiteSettingsArray;
			}
		}


		/////////////////////////////////////////////////////////////


	}
}

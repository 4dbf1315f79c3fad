//*****************************************************************************
// Description:
//  This file contains the class definition to manipulate SMS site objects
//  specifically site component configurations
//*****************************************************************************
using System;
using System.Management;																									 
																							

namespace Microsoft.SystemsManagementServer.Automation 
{
	// ****************************************************************************
	// *** SMSComponentConfigurations Class
	// ****************************************************************************
	/// <summary>
	/// This class is a container for all component configuration objects.
	/// </summary>
	public class SMSComponentConfigurations
	{
		#region private data members

		/// <summary>
		/// The one site settings object handed to every configuration object; all their WMI reads
		/// and writes go through it.
		/// </summary>
		private SMSSiteSettings						m_oSiteSettings				= null;		// site settings object
		private SMSSoftwareDistributionComponentConfiguration	m_oSWDistCompConfig = null;		// Software Distribution site component config object
		private SMSStatusReportingComponentConfiguration		m_oStatusConfig = null;			// Status Reporting site component config object
		private SMSManagementPointComponentConfiguration		m_oMPConfig = null;				// Management Point site component config object
		private SMSDataProcessingAndStorageComponentConfiguration	m_oSQLConfig = null;		// Data Processing and Storage site component config object

		#endregion
		
		// ***********************************************************
		/// <summary>
		/// Returns the Software Distribution component configuration object for the targted site
		/// </summary>
		/// <remarks>
		/// This object allows for the manipulation of software distribution site settings.
		/// </remarks>
		/// <example>
		/// The following example retrieves software distribution settings :
		/// <code>
		///		oSiteSettings.ComponentConfigurations.SoftwareDistribution.RefreshSettings();
		///		string sRootPath = oSiteSettings.ComponentConfigurations.SoftwareDistribution.StoredPackageLocation;
		/// </code>
		/// The following example sets software distribution settings :
		/// <code>
		///		oSiteSettings.ComponentConfigurations.SoftwareDistribution.StoredPackageLocation = "C:\";
		///		oSiteSettings.ComponentConfigurations.SoftwareDistribution.SaveSettings();
		///		oSiteSettings.Save();
		/// </code>
		/// </example>
		public SMSSoftwareDistributionComponentConfiguration SoftwareDistribution
		{
			get 
			{
				// Built on the first read and cached; the constructor calls RefreshSettings, so
				// the first access reads from the site, and later reads return the cached values
				// until RefreshSettings is called again.
				if (m_oSWDistCompConfig == null)
					m_oSWDistCompConfig = new SMSSoftwareDistributionComponentConfiguration(m_oSiteSettings);

				return m_oSWDistCompConfig;
			}
		}

		// ***********************************************************
		/// <summary>
		/// Returns the Status Reporting component configuration object for the targted site
		/// </summary>
		/// <remarks>
		/// This object allows for the manipulation of status reporting site settings.
		/// </remarks>
		public SMSStatusReportingComponentConfiguration StatusReporting
		{
			get 
			{
				// Created from the shared site settings on the first read and then cached.
				if (m_oStatusConfig == null)
					m_oStatusConfig = new SMSStatusReportingComponentConfiguration(m_oSiteSettings);

				return m_oStatusConfig;
			}
		}

		// ***********************************************************
		/// <summary>
		/// Returns the Management Point component configuration object for the targted site
		/// </summary>
		/// <remarks>
		/// This object allows for the manipulation of management point site settings.
		/// </remarks>
		/// <example>
		/// The following example retrieves management point settings :
		/// <code>
		///		oSiteSettings.ComponentConfigurations.ManagementPoint.RefreshSettings();
		///		CLIENTTransferTypes eType = oSiteSettings.ComponentConfigurations.ManagementPoint.ClientTransferMethod;
		/// </code>
		/// The following example sets management point settings :
		/// <code>
		///		oSiteSettings.ComponentConfigurations.ManagementPoint.ClientTransferMethod = CLIENTTransferTypes.HTTPS;
		///		oSiteSettings.ComponentConfigurations.ManagementPoint.SaveSettings();
		///		oSiteSettings.Save();
		/// </code>
		/// </example>
		public SMSManagementPointComponentConfiguration ManagementPoint
		{
			get 
			{
				// Same pattern: created once from the shared site settings, then the cached object
				// is returned.
				if (m_oMPConfig == null)
					m_oMPConfig = new SMSManagementPointComponentConfiguration(m_oSiteSettings);

				return m_oMPConfig;
			}
		}

		// ***********************************************************
		/// <summary>
		/// Returns the data processing and storage component configuration object for the targted site
		/// </summary>
		/// <remarks>
		/// This object allows for the manipulation of sql site settings.
		/// </remarks>
		/// <example>
		/// The following example retrieves sql settings :
		/// <code>
		///		oSiteSettings.ComponentConfigurations.DataProcessingAndStorage.RefreshSettings();
		///		string sSqlServer = oSiteSettings.ComponentConfigurations.DataProcessingAndStorage.SqlServer;
		/// </code>
		/// The following example sets sql settings :
		/// <code>
		///		oSiteSettings.ComponentConfigurations.DataProcessingAndStorage.SqlServer = "TESTSQL";
		///		oSiteSettings.ComponentConfigurations.DataProcessingAndStorage.SaveSettings();
		///		oSiteSettings.Save();
		/// </code>
		/// </example>
		public SMSDataProcessingAndStorageComponentConfiguration DataProcessingAndStorage
		{
			get 
			{
				// Same pattern: created once from the shared site settings, then the cached object
				// is returned.
				if (m_oSQLConfig == null)
					m_oSQLConfig = new SMSDataProcessingAndStorageComponentConfiguration(m_oSiteSettings);

				return m_oSQLConfig;
			}
		}

		// ***********************************************************
		// *** constructor
		// ***********************************************************
		internal SMSComponentConfigurations(SMSSiteSettings oSiteSettings)
		{
			// Only stores the reference; nothing touches WMI until a property getter first runs.
			m_oSiteSettings = oSiteSettings;
		}
	}

	// ****************************************************************************
	// *** SMSSoftwareDistributionComponentConfiguration Class
	// ****************************************************************************
	/// <summary>
	/// This class manipulates settings related to software distribution for a given site.
	/// </summary>
	/// <example>
	/// The following example retrieves software distribution settings :
	/// <code>
	///		oSiteSettings.ComponentConfigurations.SoftwareDistribution.RefreshSettings();
	///		string sRootPath = oSiteSettings.ComponentConfigurations.SoftwareDistribution.StoredPackageLocation;
	/// </code>
	/// The following example sets software distribution settings :
	/// <code>
	///		oSiteSettings.ComponentConfigurations.SoftwareDistribution.StoredPackageLocation = "C:\";
	///		oSiteSettings.ComponentConfigurations.SoftwareDistribution.SaveSettings();
	///		oSiteSettings.Save();
	/// </code>
	/// </example>
	public class SMSSoftwareDistributionComponentConfiguration
	{
		#region data members

		/// <summary>
		/// Supplies SMS_SCI_Component, GetEmbeddedProperty, SetEmbeddedProperty, Context and
		/// AutoCommit for every read and write in this class.
		/// </summary>
		private SMSSiteSettings						m_oSiteSettings					= null;				// the site settings object

		/// <summary>
		/// These public fields are local copies; changing one affects nothing until SaveSettings
		/// runs.
		/// </summary>
		public string StoredPackageLocation;					// this is the root directory that the Sms distmgr copies packages to before sending them to DP's
		public int MaxConcurrentNumberOfPackages;				// sets the number of packages that dist mgr can work on concurrently
		public int MaxConcurrentThreadsPerPackage;				// sets the number of threads used to deliver a package to multiple DP's
		public int DPNumRetries;								// sets the number of retries for an unsuccessful package send to a DP
		public int DPRetryDelay;								// sets the number of seconds to wait before attempting to resend a DP package
		public int CAPNumRetries;								// sets the number of retries for an unsuccessful advertisement to a Client Access Point
		public int CAPRetryDelay;								// sets the number of seconds to wait before attempting to re-advertise to a Client Access Point
		public bool SendPackageFromNearestSite;					// if false each site's DistMgr will send packages to a DP locally
																//   otherwise, sca file rules will specify which DistMgr sends packages to DP's and which
																//   site's DistMgr's will spawn "fanout" threads
		#endregion

		// ***********************************************************
		/// <summary>
		/// Refreshes the settings of this object for the targeted site.
		/// </summary>
		public void RefreshSettings()
		{
			// Two component instances are read: the distribution manager supplies most settings,
			// the offer manager supplies only the CAP retry count and delay.
			ManagementObject oDistMgr = m_oSiteSettings.SMS_SCI_Component("SMS_DISTRIBUTION_MANAGER");
			ManagementObject oOffMgr = m_oSiteSettings.SMS_SCI_Component("SMS_OFFER_MANAGER");
			
			// The root directory is read from the string Value1 of its embedded property; the
			// numeric settings below are read from Value.
			StoredPackageLocation = (string)m_oSiteSettings.GetEmbeddedProperty(oDistMgr, "Package Root Directory").GetPropertyValue("Value1");
			MaxConcurrentNumberOfPackages = Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oDistMgr, "Thread Limit").GetPropertyValue("Value"));
			MaxConcurrentThreadsPerPackage = Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oDistMgr, "Package Thread Limit").GetPropertyValue("Value"));
			DPNumRetries = Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oDistMgr, "Number of Retries").GetPropertyValue("Value"));
			DPRetryDelay = Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oDistMgr, "Retry Delay").GetPropertyValue("Value"));
			CAPNumRetries = Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oOffMgr, "Number of Retries").GetPropertyValue("Value"));
			CAPRetryDelay = Convert.ToInt32(m_oSiteSettings.GetEmbeddedProperty(oOffMgr, "Retry Delay").GetPropertyValue("Value"));
			// The stored value is a uint; only exactly 1 gives true, anything else gives false.
			SendPackageFromNearestSite = ((uint)m_oSiteSettings.GetEmbeddedProperty(oDistMgr, "Supports Fan Out").GetPropertyValue("Value") == 1);
		}

		// ***********************************************************
		/// <summary>
		/// Saves the settings of this object for the targeted site.
		/// </summary>
		public void SaveSettings()
		{
			// Fetched fresh on each save, so the Put calls below write the current instances with
			// the values set here.
			ManagementObject oDistMgr = m_oSiteSettings.SMS_SCI_Component("SMS_DISTRIBUTION_MANAGER");
			ManagementObject oOffMgr = m_oSiteSettings.SMS_SCI_Component("SMS_OFFER_MANAGER");

			// The path goes in the first string argument with 0 as the number, while the numeric
			// settings below pass their value as the number and empty strings.
			m_oSiteSettings.SetEmbeddedProperty(oDistMgr, "Package Root Directory", 0, StoredPackageLocation, "");
			m_oSiteSettings.SetEmbeddedProperty(oDistMgr, "Thread Limit", MaxConcurrentNumberOfPackages, "", "");
			m_oSiteSettings.SetEmbeddedProperty(oDistMgr, "Package Thread Limit", MaxConcurrentThreadsPerPackage, "", "");
			m_oSiteSettings.SetEmbeddedProperty(oDistMgr, "Number of Retries", DPNumRetries, "", "");
			m_oSiteSettings.SetEmbeddedProperty(oDistMgr, "Retry Delay", DPRetryDelay, "", "");
			// true is written as 1 and false as 0, the values RefreshSettings decodes.
			m_oSiteSettings.SetEmbeddedProperty(oDistMgr, "Supports Fan Out", SendPackageFromNearestSite ? 1 : 0, "", "");
			m_oSiteSettings.SetEmbeddedProperty(oOffMgr, "Number of Retries", CAPNumRetries, "", "");
			m_oSiteSettings.SetEmbeddedProperty(oOffMgr, "Retry Delay", CAPRetryDelay, "", "");

			// Both components are written with the site settings' context before AutoCommit runs.
			oDistMgr.Put(new PutOptions(m_oSiteSettings.Context));
			oOffMgr.Put(new PutOptions(m_oSiteSettings.Context));
			m_oSiteSettings.AutoCommit();
		}

		#region constructor and init
		//-----------------------------------------------------------------------
		//	constructor
		//-----------------------------------------------------------------------
		internal SMSSoftwareDistributionComponentConfiguration(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings = oSiteSettings;
			// Reading at construction means creating the object makes WMI calls and throws if any
			// of them fail.
			RefreshSettings();
		}
		#endregion constructor and init
	}
}

/*
 * Exposes the client push installation settings of a site, creating the SMSClientPushInstallation
 * object on first access and handing it the same site settings object.
 */
namespace Microsoft.SystemsManagementServer.Automation {
	/// <summary>
	/// Represents Client Installation Methods of the ConfigMgr Site.
	/// </summary>
	public class SMSClientInstallationMethods {
		#region Member Variables
		SMSSiteSettings m_oSiteSettings = null;
		SMSClientPushInstallation m_oClientPushInstallation = null;
		#endregion
		#region Properties
		/// <summary>
		/// Gets the Client Push Installation Settings of this Configuration Manager Site.
		/// </summary> 
		public SMSClientPushInstallation ClientPushInstallation { 
			// Created and loaded from the server on the first get; later gets return the same
			// cached object, which reloads only when RefreshSettings is called.
			get { 
				if (m_oClientPushInstallation == null)
					m_oClientPushInstallation = new SMSClientPushInstallation(m_oSiteSettings);
				return m_oClientPushInstallation;
			} 
		}
		#endregion
		#region Constructor
		/// <summary>
		/// Uses SMSSiteSettings.ClientInstallationMethods to get this class.
		/// </summary>
		internal SMSClientInstallationMethods(SMSSiteSettings oSiteSettings) {
			m_oSiteSettings = oSiteSettings;
		}
		#endregion
	}
}

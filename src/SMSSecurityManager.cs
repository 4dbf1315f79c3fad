/*
 * Groups the class-level permission objects for every secured object type behind one manager. The
 * constructor builds all nine from the same provider. Each of those constructors reads its type's
 * available permissions from SMS_SecuredObject, so creating a manager makes nine lookups, and an
 * exception from any one of them reaches the caller. The properties then hand out those same
 * instances for the manager's lifetime, and each instance keeps the mask it read at that moment.
 */
using System.Management;
using System.Runtime.InteropServices;

namespace Microsoft.SystemsManagementServer.Automation {
	/// <summary>
	/// Manages the security structures of an SMS Site, does not manage file system level security, only access
	/// to the provider itself - and as such only logon data may be set, users that aren't in a collection cannot 
	/// be set.
	/// </summary>
	/// <include file='Include/SMSSecurityManager.xml' path='doc/SecurityManager/*' />
	public class SMSSecurityManager
	{
		/// <summary>
		/// Security defaults for Packages
		/// </summary>
		public SMSPackageClassPermissions Packages
		{
			get {
				// Returns the instance built in the constructor; reading the property makes no new
				// lookup.
				return m_oPackages;
			}
		}
		/// <summary>
		/// Security defaults for Collections
		/// </summary>
		public SMSCollectionClassPermissions Collections
		{
			get {
				return m_oCollections;
			}
		}
		/// <summary>
		/// Security defaults for Advertisements
		/// </summary>
		public SMSAdvertisementClassPermissions Advertisements
		{
			get {
				return m_oAdvertisements;
			}
		}
		/// <summary>
		/// Security defaults for Sites
		/// </summary>
		public SMSSiteClassPermissions Sites
		{
			get {
				return m_oSites;
			}
		}
		/// <summary>
		/// Security defaults for Queries
		/// </summary>
		public SMSQueryClassPermissions Queries
		{
			get {
				return m_oQueries;
			}
		}
		/// <summary>
		/// Security defaults for Status Messages
		/// </summary>
		public SMSStatusMessageClassPermissions StatusMessages
		{
			get {
				return m_oStatusMessages;
			}
		}
		/// <summary>
		/// Security defaults for Reports
		/// </summary>
		public SMSReportClassPermissions Reports
		{
			get {
				return m_oReports;
			}
		}
		/// <summary>
		/// Security defaults for Metering Rules
		/// </summary>
		public SMSMeteringRuleClassPermissions MeteringRules
		{
			get {
				return m_oMeteringRules;
			}
		}
		/// <summary>
		/// Security defaults for Software Updates
		/// </summary>
		public SMSSoftwareUpdateClassPermissions SoftwareUpdates
		{
			get {
				return m_oSoftwareUpdates;
			}
		} 
		
		/// <summary>
		/// The constructor overwrites these null initializers before any property can be read, and
		/// nothing reassigns them afterwards.
		/// </summary>
		private SMSPackageClassPermissions m_oPackages = null;
		private SMSCollectionClassPermissions m_oCollections = null;
		private SMSAdvertisementClassPermissions m_oAdvertisements = null;
		private SMSSiteClassPermissions m_oSites = null;
		private SMSQueryClassPermissions m_oQueries = null;
		private SMSStatusMessageClassPermissions m_oStatusMessages = null;
		private SMSReportClassPermissions m_oReports = null;
		private SMSMeteringRuleClassPermissions m_oMeteringRules = null;
		private SMSSoftwareUpdateClassPermissions m_oSoftwareUpdates = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <exception cref="System.Runtime.InteropServices.COMException">
		/// <see cref="SMSProvider.Connection"/>
		/// </exception>
		internal SMSSecurityManager (SMSProvider oProvider) {
			// Each object stores the same provider and reads only its own key's mask. An exception
			// from any of these constructors propagates out of this one, so no manager is
			// returned.
			m_oPackages = new SMSPackageClassPermissions(oProvider);
			m_oCollections = new SMSCollectionClassPermissions(oProvider);
			m_oAdvertisements = new SMSAdvertisementClassPermissions(oProvider);
			m_oSites = new SMSSiteClassPermissions(oProvider);
			m_oQueries = new SMSQueryClassPermissions(oProvider);
			m_oStatusMessages = new SMSStatusMessageClassPermissions(oProvider);
			m_oReports = new SMSReportClassPermissions(oProvider);
			m_oMeteringRules = new SMSMeteringRuleClassPermissions(oProvider);
			m_oSoftwareUpdates = new SMSSoftwareUpdateClassPermissions(oProvider);
		}
	}
}

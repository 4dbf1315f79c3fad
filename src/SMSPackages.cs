/*
 * Manages software packages, stored as SMS_Package objects, through an SMSProvider. SMSPackages
 * creates packages, fetches one by PackageID, deletes them and enumerates them; each SMSPackage
 * copies the package properties into fields through Load and writes the editable ones back with
 * Save. The refresh schedule is loaded lazily: packages that were just created or fetched by ID
 * read it at once, while enumerated packages fetch the object again the first time RefreshSchedule
 * is read. Programs, distribution points, access accounts and permissions are helper objects built
 * on first access and cached. UpdateDistributionPoints calls the package's RefreshPkgSource method
 * on the server.
 */
using System;
using System.Management;
using System.Collections;

namespace Microsoft.SystemsManagementServer.Automation
{
	// This class enumerates the packages in a site.
	
	public class SMSPackages : IEnumerable
	{
		private SMSProvider m_oProvider = null;

		// namespace scope: used by SMSProvider.Packages property.

		internal SMSPackages(SMSProvider oProvider)
		{
			m_oProvider = oProvider;
		}

		// public interface

		/// <summary>
		/// Creates a new package.
		/// </summary>

		public SMSPackage Create(string sPackageName)
		{
			return new SMSPackage(m_oProvider, sPackageName);
		}
		
		/// <summary>
		/// Retrieves the specified package.
		/// </summary>

		public SMSPackage Get(string sPackageID)
		{
			// The ID is escaped and quoted; passing true loads the refresh schedule from this same
			// object, so no second fetch is needed.
			string sPath = "SMS_Package.PackageID=\"" + SDKHelper.EscapeWMIString(sPackageID) + "\"";
			ManagementObject oPackage = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);
			return new SMSPackage(m_oProvider, oPackage, true);
		}

		/// <summary>
		/// Deletes the specified package.
		/// </summary>

		public void Delete(SMSPackage oPackage)
		{
			oPackage.Delete();
		}

		// IEnumerable methods
		
		public IEnumerator GetEnumerator()
		{
			ManagementObjectCollection coll;
			// Packages built here use the two-argument constructor, so each one that later reads
			// RefreshSchedule costs one extra GetObject call.
			coll = m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_Package");

			ArrayList arrPackages = new ArrayList();
			foreach (ManagementObject oPackage in coll)
				arrPackages.Add(new SMSPackage(m_oProvider, oPackage));

			return arrPackages.GetEnumerator();
		}
	}

	// This class represents a single package.
	
	public class SMSPackage
	{
		/// <summary>
		/// The single PkgFlags bit read and toggled by UseCustomMIFSettings.
		/// </summary>
		private const int USE_SPECIAL_MIF = 0x20000000;

		// lazy loaded values

		private string m_sPackageID;
		/// <summary>
		/// These read-only values are set only by Load and never written back by Save.
		/// </summary>
		private string m_sStoredPkgPath;
		private int m_iStoredPkgVersion;
		private DateTime m_dLastRefreshTime;
		private DateTime m_dSourceDate;
		private string m_sSourceSite;
		private int m_iSourceVersion;

		// public values

		public string Name;
		public string Version;
		public string Manufacturer;
		public string Language;
		public string Description;

		/// <summary>
		/// Set to true to have a compressed copy of the files made as the source.
		/// </summary>

		public bool UseCompressedSource;
		/// <summary>
		/// An empty path means the package has no source; Save derives PkgSourceFlag from this
		/// field and UseCompressedSource.
		/// </summary>
		public string PkgSourcePath;
		public PackageShareTypes ShareType;
		public string ShareName;
		public bool ForcedDisconnectEnabled;
		public int ForcedDisconnectDelay;
		public int ForcedDisconnectNumRetries;
		public AddressTypes PreferredAddressType;
		public bool IgnoreAddressSchedule;
		public string MIFFileName;
		public string MIFName;
		public string MIFPublisher;
		public string MIFVersion;
		/// <summary>
		/// Holds all package flag bits; only the MIF bit has a named accessor, and Save writes the
		/// whole value back.
		/// </summary>
		public int PkgFlags;
		public PackagePriorityLevels Priority;
		
		// lazy read-only fields
		
		/// <summary>
		/// The provider that this package belongs to.
		/// </summary>

		public SMSProvider Provider
		{
			get
			{
				return m_oProvider;
			}
		}

		/// <summary>
		/// The unique ID of this package.
		/// </summary>

		public string PackageID
		{
			get
			{
				return m_sPackageID;
			}
		}

		/// <summary>
		/// The real path of the local distribution point copy.
		/// </summary>

		public string StoredPkgPath
		{
			get
			{
				return m_sStoredPkgPath;
			}
		}

		/// <summary>
		/// Version number of the last files delivered to distribution points.
		/// </summary>

		public int StoredPkgVersion
		{
			get
			{
				return m_iStoredPkgVersion;
			}
		}

		/// <summary>
		/// Time of last refresh from source.
		/// </summary>

		public DateTime LastRefreshTime
		{
			get
			{
				return m_dLastRefreshTime;
			}
		}

		/// <summary>
		/// Time of the last change to the source files.
		/// </summary>

		public DateTime SourceDate
		{
			get
			{
				return m_dSourceDate;
			}
		}
		
		/// <summary>
		/// The three-character site code of the site this package belongs to.
		/// </summary>

		public string SourceSite
		{
			get
			{
				return m_sSourceSite;
			}
		}

		/// <summary>
		/// The version number of the files after they were refreshed from the source.
		/// </summary>

		public int SourceVersion
		{
			get
			{
				return m_iSourceVersion;
			}
		}
		
		// related objects

		/// <summary>
		/// Retrieves the refresh schedule for this package.
		/// </summary>

		public SMSScheduleToken RefreshSchedule
		{
			get
			{
				// The first read on an enumerated package triggers the extra fetch of the server's
				// schedule.
				EnsureLazyPropertiesLoaded();
				return m_oRefreshSchedule;
			}
			set
			{
				// Marking the schedule as loaded stops a later read from replacing the assigned
				// value with the server's value.
				m_oRefreshSchedule = value;
				m_bLazyPropertiesLoaded = true;
			}
		}

		/// <summary>
		/// Retrieves the collection of programs referencing this package. 
		/// </summary>

		public SMSPrograms Programs
		{
			get
			{
				// Built once with this package as owner, then reused.
				if (m_oPrograms == null)
					m_oPrograms = new SMSPrograms(m_oProvider, this);
			
				return m_oPrograms;
			}
		}

		/// <summary>
		/// Retrieves the collection of objects representing distribution points and distribution point groups for this package.
		/// </summary>

		public SMSPackageDistributionPoints DistributionPoints
		{
			get
			{
				if (m_oDistributionPoints == null)
					m_oDistributionPoints = new SMSPackageDistributionPoints(m_oProvider, this);

				return m_oDistributionPoints;
			}
		}

		/// <summary>
		/// Gets the collection of access accounts.
		/// </summary>

		public SMSPackageAccessAccounts AccessAccounts
		{
			get
			{
				if (m_oAccessAccounts == null)
					m_oAccessAccounts = new SMSPackageAccessAccounts(this);

				return m_oAccessAccounts;
			}
		}

		/// <summary>
		/// Gets the object for managing permissions.
		/// </summary>

		public SMSPackageInstancePermissions Security
		{
			get
			{
				if (m_oSecurity == null)
					m_oSecurity = new SMSPackageInstancePermissions(m_oProvider, m_sPackageID);

				return m_oSecurity;
			}
		}

		/// <summary>
		/// Determines if this package uses custom MIF settings.
		/// </summary>

		public bool UseCustomMIFSettings
		{
			get
			{
				// Tests only the MIF bit, e.g. PkgFlags 0x20000001 gives true; the setter's OR and
				// AND-NOT change that bit and leave every other bit as it is.
				return ((PkgFlags & USE_SPECIAL_MIF) > 0);
			}
			set
			{
				if (value)
					PkgFlags |= USE_SPECIAL_MIF;
				else
					PkgFlags &= ~USE_SPECIAL_MIF;
			}
		}

		// private fields
		
		private SMSProvider m_oProvider = null;
		/// <summary>
		/// Set by LoadLazyProperties or by the RefreshSchedule setter, whichever runs first.
		/// </summary>
		private bool m_bLazyPropertiesLoaded = false;
		private SMSScheduleToken m_oRefreshSchedule = null;
		private SMSPrograms m_oPrograms = null;
		private SMSPackageDistributionPoints m_oDistributionPoints = null;
		private SMSPackageAccessAccounts m_oAccessAccounts = null;
		private SMSPackageInstancePermissions m_oSecurity = null;
	
		// namespace scope methods and constructors

		internal SMSPackage(SMSProvider oProvider, string sPackageName)
		{
			m_oProvider = oProvider;

			// A new package is given only a name and the common share type before being written.
			ManagementObject oPackage = m_oProvider.Connection.CreateInstance("SMS_Package");

			oPackage.SetPropertyValue("Name", sPackageName);
			oPackage.SetPropertyValue("ShareType", (uint) PackageShareTypes.CommonShare);

			string sNewPath = oPackage.Put(new PutOptions(m_oProvider.Context)).RelativePath;
			// The package is read back by the path Put returned because the server assigns
			// PackageID and the other values that Load needs.
			oPackage = m_oProvider.Connection.GetObject(sNewPath, m_oProvider.Context);

			Load(oPackage, true);
		}

		internal SMSPackage(SMSProvider oProvider, ManagementObject oPackage, bool bHasLazyProperties)
		{
			m_oProvider = oProvider;
			Load(oPackage, bHasLazyProperties);
		}

		/// <summary>
		/// Used by enumeration; the schedule is left to be loaded on demand.
		/// </summary>
		internal SMSPackage(SMSProvider oProvider, ManagementObject oPackage) : 
			this(oProvider, oPackage, false)
		{
		}

		private void LoadLazyProperties(ManagementObject oPackage)
		{
			// The schedule is stored as an array of embedded objects; null or any non-array value
			// means no schedule.
			object oProp = oPackage.GetPropertyValue("RefreshSchedule");
			
			if (oProp != null && oProp.GetType().IsArray)
			{
				ManagementBaseObject[] tokens = (ManagementBaseObject[]) oProp;

				// Bug in SMS engine: it will report information here even if it can't be read (because
				// the AddPackage methods don't accept a schedule parameter). As a result, the class
				// should assume there is only one token here, even if it thinks there are more.

				m_oRefreshSchedule = SMSScheduleToken.ReadFromWMIToken(tokens[0]);	// always assume the first one is correct
			}
			else
			{
				m_oRefreshSchedule = null;
			}

			m_bLazyPropertiesLoaded = true;
		}

		private void EnsureLazyPropertiesLoaded()
		{
			if (!m_bLazyPropertiesLoaded)
			{
				// Fetches the whole package again only to read the schedule; the other fields keep
				// their loaded or edited values.
				string sPath = "SMS_Package.PackageID=\"" + m_sPackageID + "\"";
				ManagementObject oPackage = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);
				LoadLazyProperties(oPackage);
			}
		}
				
		private void Load(ManagementObject oPackage, bool bHasLazyProperties)
		{
			m_sPackageID = (string) oPackage.GetPropertyValue("PackageID");
			Name = (string) oPackage.GetPropertyValue("Name");
			Version = (string) oPackage.GetPropertyValue("Version");
			Manufacturer = (string) oPackage.GetPropertyValue("Manufacturer");
			Language = (string) oPackage.GetPropertyValue("Language");
			Description = (string) oPackage.GetPropertyValue("Description");

			// Only flag value 3 sets compressed source; any other value leaves UseCompressedSource
			// at its default of false.
			uint uiPkgSourceFlag = (uint) oPackage.GetPropertyValue("PkgSourceFlag");
			PkgSourcePath = (string) oPackage.GetPropertyValue("PkgSourcePath");

			if (uiPkgSourceFlag == 3)
				UseCompressedSource = true;

			ShareName = (string) oPackage.GetPropertyValue("ShareName");

			// Only value 1 maps to a common share; any other value is treated as a custom share.
			if ((uint) oPackage.GetPropertyValue("ShareType") == 1)
				ShareType = PackageShareTypes.CommonShare;
			else
				ShareType = PackageShareTypes.CustomShare;

			ForcedDisconnectEnabled = (bool) oPackage.GetPropertyValue("ForcedDisconnectEnabled");
			ForcedDisconnectDelay = Convert.ToInt32(oPackage.GetPropertyValue("ForcedDisconnectDelay"));
			ForcedDisconnectNumRetries = Convert.ToInt32(oPackage.GetPropertyValue("ForcedDisconnectNumRetries"));
			// An unmatched sender string maps to Standard.
			PreferredAddressType = StringToAddressType((string) oPackage.GetPropertyValue("PreferredAddressType"));
			IgnoreAddressSchedule = (bool) oPackage.GetPropertyValue("IgnoreAddressSchedule");
			// The unsigned WMI value is unboxed as uint before it becomes the enum.
			Priority = (PackagePriorityLevels) (uint) oPackage.GetPropertyValue("Priority");

			MIFFileName = (string) oPackage.GetPropertyValue("MIFFileName");
			MIFName = (string) oPackage.GetPropertyValue("MIFName");
			MIFPublisher = (string) oPackage.GetPropertyValue("MIFPublisher");
			MIFVersion = (string) oPackage.GetPropertyValue("MIFVersion");
			PkgFlags = Convert.ToInt32(oPackage.GetPropertyValue("PkgFlags"));

			m_dLastRefreshTime = SDKHelper.ConvertSMSTimeToDateTime((string) oPackage.GetPropertyValue("LastRefreshTime"));
			m_sStoredPkgPath = (string) oPackage.GetPropertyValue("StoredPkgPath");
			m_iStoredPkgVersion = Convert.ToInt32(oPackage.GetPropertyValue("StoredPkgVersion"));
			m_dSourceDate = SDKHelper.ConvertSMSTimeToDateTime((string) oPackage.GetPropertyValue("SourceDate"));
			m_sSourceSite = (string) oPackage.GetPropertyValue("SourceSite");
			m_iSourceVersion = Convert.ToInt32(oPackage.GetPropertyValue("SourceVersion"));

			// Only objects fetched directly carry the schedule at load time; the others stay
			// unloaded until RefreshSchedule is read.
			if (bHasLazyProperties)
				LoadLazyProperties(oPackage);
		}

		private string AddressTypeToString(AddressTypes eAddressType)
		{
			// Standard and any unlisted value become the LAN sender, so for example Courier
			// round-trips to "SMS_COURIER_SENDER" and back.
			string sRet = "SMS_LAN_SENDER";

			switch (eAddressType)
			{
				case AddressTypes.AsynchronousRAS:
					sRet = "SMS_ASYNC_RAS_SENDER";
					break;
				case AddressTypes.ISDNRAS:
					sRet = "SMS_ISDN_RAS_SENDER";
					break;
				case AddressTypes.X25RAS:
					sRet = "SMS_X25_RAS_SENDER";
					break;
				case AddressTypes.SNARAS:
					sRet = "SMS_SNA_RAS_SENDER";
					break;
				case AddressTypes.Courier:
					sRet = "SMS_COURIER_SENDER";
					break;
			}

			return sRet;
		}

		private AddressTypes StringToAddressType(string sAddressType)
		{
			AddressTypes eRet = AddressTypes.Standard;
			// The labels are upper case, so the comparison ignores the case of the stored string.
			switch (sAddressType.ToUpper())
			{
				case "SMS_ASYNC_RAS_SENDER": 
					eRet = AddressTypes.AsynchronousRAS;
					break;
				case "SMS_ISDN_RAS_SENDER":
					eRet = AddressTypes.ISDNRAS;
					break;
				case "SMS_X25_RAS_SENDER":
					eRet = AddressTypes.X25RAS;
					break;
				case "SMS_SNA_RAS_SENDER":
					eRet = AddressTypes.SNARAS;
					break;
				case "SMS_COURIER_SENDER":
					eRet = AddressTypes.Courier;
					break;
			}

			return eRet;
		}

		// public interface

		/// <summary>
		/// Saves changes.
		/// </summary>

		public void Save()
		{
			// Fetches the current server object and overwrites the editable properties; the
			// read-only fields are never written.
			ManagementObject oPackage = m_oProvider.Connection.GetObject("SMS_Package.PackageID=\"" + m_sPackageID + "\"", m_oProvider.Context);
			oPackage.SetPropertyValue("Description", Description);
			oPackage.SetPropertyValue("ForcedDisconnectDelay", ForcedDisconnectDelay);
			oPackage.SetPropertyValue("ForcedDisconnectEnabled", ForcedDisconnectEnabled);
			oPackage.SetPropertyValue("ForcedDisconnectNumRetries", ForcedDisconnectNumRetries);
			oPackage.SetPropertyValue("IgnoreAddressSchedule", IgnoreAddressSchedule);
			oPackage.SetPropertyValue("Language", Language);
			oPackage.SetPropertyValue("Manufacturer", Manufacturer);
			oPackage.SetPropertyValue("MIFFileName", MIFFileName);
			oPackage.SetPropertyValue("MIFName", MIFName);
			oPackage.SetPropertyValue("MIFPublisher", MIFPublisher);
			oPackage.SetPropertyValue("MIFVersion", MIFVersion);
			oPackage.SetPropertyValue("Name", Name);
			oPackage.SetPropertyValue("PkgFlags", PkgFlags);
			oPackage.SetPropertyValue("PkgSourcePath", PkgSourcePath);
			oPackage.SetPropertyValue("PreferredAddressType", AddressTypeToString(PreferredAddressType));
			oPackage.SetPropertyValue("Priority", (uint) Priority);
			oPackage.SetPropertyValue("ShareName", ShareName);
			oPackage.SetPropertyValue("ShareType", (uint) ShareType);
			oPackage.SetPropertyValue("Version", Version);

			// Derived rather than stored: an empty or null PkgSourcePath gives 1 whatever
			// UseCompressedSource is, a non-empty path gives 2, or 3 when UseCompressedSource is
			// true.
			uint uiPkgSourceFlag = 0;
			if (PkgSourcePath == null || PkgSourcePath.Length == 0)
				uiPkgSourceFlag = 1;
			else if (!UseCompressedSource)
				uiPkgSourceFlag = 2;
			else
				uiPkgSourceFlag = 3;

			oPackage.SetPropertyValue("PkgSourceFlag", uiPkgSourceFlag);

			// Reading RefreshSchedule here triggers the lazy load first, so saving an enumerated
			// package without touching its schedule keeps the server's schedule instead of
			// clearing it; a null schedule is written as null and clears it.
			if (RefreshSchedule == null)
			{
				oPackage.SetPropertyValue("RefreshSchedule", null);
			}
			else
			{
				ManagementObject[] aRefreshSchedules = new ManagementObject[1];
				aRefreshSchedules[0] = RefreshSchedule.GetWMIToken(m_oProvider.Connection);
				oPackage.SetPropertyValue("RefreshSchedule", aRefreshSchedules);
			}

			// Nothing is reloaded after the write, so values such as SourceVersion stay as they
			// were first read.
			oPackage.Put(new PutOptions(m_oProvider.Context));
		}
		
		/// <summary>
		/// Deletes the package.  Also deletes all distribution points.
		/// </summary>

		public void Delete()
		{
			// Deletes by PackageID alone; this object still exists afterwards.
			string sPath = "SMS_Package.PackageID=\"" + m_sPackageID + "\"";
			m_oProvider.Connection.DeleteObject(sPath, m_oProvider.Context);
		}

		/// <summary>
		/// Moves new source files to all the distribution points now rather than wait for the refresh schedule.
		/// </summary>

		public void UpdateDistributionPoints()
		{
			string sPath = "SMS_Package.PackageID=\"" + m_sPackageID + "\"";
			ManagementObject oPackage = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);

			ManagementBaseObject oParams = oPackage.GetMethodParameters("RefreshPkgSource");
			// The method is invoked with no input parameters and no timeout, so the call blocks
			// until the server's RefreshPkgSource returns.
			oPackage.InvokeMethod("RefreshPkgSource", null, new InvokeMethodOptions(m_oProvider.Context, ManagementOptions.InfiniteTimeout));
		}
	}
}

/*
 * Wraps per-object permission bit masks and site settings held by the server's WMI provider in
 * typed .NET objects. Each typed instance-permission class passes a fixed object-type key to a
 * shared base. It then turns the untyped permission result into a permission class whose boolean
 * properties read and write single bits of one integer. Server locator points are found by
 * querying role records for the owning site, and each create or delete through that site's
 * connection is followed by the site's AutoCommit. Site and roaming boundaries load parallel
 * arrays from a site assignment or roaming boundary object into in-memory collections. Edits to
 * those collections reach the server only when SaveSettings writes them back.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Management;
using System.Security.Cryptography;

namespace Microsoft.SystemsManagementServer.Automation {
	#region "Security Classes"
	#region "Instance Permission Classes"
	/// <summary>
	/// The SMSPackageInstancePermissions class.
	/// </summary>
	public class SMSPackageInstancePermissions : SMSSecurityInstancePermissions
	{
		/// <summary>
		/// Every instance-permission class follows this pattern: the constructor fixes the
		/// object-type key, so one object speaks for a single instance of one kind, and the public
		/// methods narrow the base's untyped permission API to the matching permission class.
		/// </summary>
		internal SMSPackageInstancePermissions(SMSProvider oProvider, string sInstanceKey) : base(oProvider, SecurityObjectKeys.Packages, sInstanceKey) {}
		/// <summary>
		/// Accepting only SMSPackagePermissions keeps callers from handing, say, a collection's
		/// permission set to a package instance.
		/// </summary>
		public void SetUserPermissions(string sUser, SMSPackagePermissions oPermissions) { base.SetUserPermissions(sUser, oPermissions); }
		/// <summary>
		/// The base result is copied into a new SMSPackagePermissions through its internal copying
		/// constructor, so the returned object holds the same integer mask, and later edits to it
		/// change only its own copy of that integer.
		/// </summary>
		public SMSPackagePermissions GetUserPermissions(string sUser) { return new SMSPackagePermissions(base.GetUserPermissions(sUser)); }
		public void DeleteUserPermissions(string sUser) { base.DeleteUserPermissions(sUser); }
		public StringCollection GetAllUsers() { return base.GetAllUsers(); }
	}

	/// <summary>
	/// The SMSAdvertisementInstancePermissions class.
	/// </summary>
	public class SMSAdvertisementInstancePermissions : SMSSecurityInstancePermissions
	{
		/// <summary>
		/// Same shape as the package wrapper, keyed to advertisements, so GetUserPermissions
		/// exposes ManageFolders through SMSAdvertisementPermissions.
		/// </summary>
		internal SMSAdvertisementInstancePermissions(SMSProvider oProvider, string sInstanceKey) : base(oProvider, SecurityObjectKeys.Advertisements, sInstanceKey) { }
		public void SetUserPermissions(string sUser, SMSAdvertisementPermissions oPermissions) { base.SetUserPermissions(sUser, oPermissions); }
		public SMSAdvertisementPermissions GetUserPermissions(string sUser) { return new SMSAdvertisementPermissions(base.GetUserPermissions(sUser)); }
		public void DeleteUserPermissions(string sUser) { base.DeleteUserPermissions(sUser); }
		public StringCollection GetAllUsers() { return base.GetAllUsers(); }
	}

	/// <summary>
	/// The SMSCollectionInstancePermissions class.
	/// </summary>
	public class SMSCollectionInstancePermissions : SMSSecurityInstancePermissions
	{
		/// <summary>
		/// Keyed to collections; the returned SMSCollectionPermissions adds the resource, advertise
		/// and remote-control bits.
		/// </summary>
		internal SMSCollectionInstancePermissions(SMSProvider oProvider, string sInstanceKey) : base(oProvider, SecurityObjectKeys.Collections, sInstanceKey) { }
		public void SetUserPermissions(string sUser, SMSCollectionPermissions oPermissions) { base.SetUserPermissions(sUser, oPermissions); }
		public SMSCollectionPermissions GetUserPermissions(string sUser) { return new SMSCollectionPermissions(base.GetUserPermissions(sUser)); }
		public void DeleteUserPermissions(string sUser) { base.DeleteUserPermissions(sUser); }
		public StringCollection GetAllUsers() { return base.GetAllUsers(); }
	}

	/// <summary>
	/// The SMSSiteInstancePermissions class.
	/// </summary>
	public class SMSSiteInstancePermissions : SMSSecurityInstancePermissions
	{
		/// <summary>
		/// Keyed to sites; the returned SMSSitePermissions adds Meter, ManageSQLCommands and
		/// ManageStatusFilters.
		/// </summary>
		internal SMSSiteInstancePermissions(SMSProvider oProvider, string sInstanceKey) : base(oProvider, SecurityObjectKeys.Sites, sInstanceKey) { }
		public void SetUserPermissions(string sUser, SMSSitePermissions oPermissions) { base.SetUserPermissions(sUser, oPermissions); }
		public SMSSitePermissions GetUserPermissions(string sUser) { return new SMSSitePermissions(base.GetUserPermissions(sUser)); }
		public void DeleteUserPermissions(string sUser) { base.DeleteUserPermissions(sUser); }
		public StringCollection GetAllUsers() { return base.GetAllUsers(); }
	}

	/// <summary>
	/// The SMSQueryInstancePermissions class.
	/// </summary>
	public class SMSQueryInstancePermissions : SMSSecurityInstancePermissions
	{
		/// <summary>
		/// Keyed to queries; results are wrapped in SMSQueryPermissions.
		/// </summary>
		internal SMSQueryInstancePermissions(SMSProvider oProvider, string sInstanceKey) : base(oProvider, SecurityObjectKeys.Queries, sInstanceKey) { }
		public void SetUserPermissions(string sUser, SMSQueryPermissions oPermissions) { base.SetUserPermissions(sUser, oPermissions); }
		public SMSQueryPermissions GetUserPermissions(string sUser) { return new SMSQueryPermissions(base.GetUserPermissions(sUser)); }
		public void DeleteUserPermissions(string sUser) { base.DeleteUserPermissions(sUser); }
		public StringCollection GetAllUsers() { return base.GetAllUsers(); }
	}

	/// <summary>
	/// The SMSReportInstancePermissions class.
	/// </summary>
	public class SMSReportInstancePermissions : SMSSecurityInstancePermissions
	{
		/// <summary>
		/// Keyed to reports; results are wrapped in SMSReportPermissions.
		/// </summary>
		internal SMSReportInstancePermissions(SMSProvider oProvider, string sInstanceKey) : base(oProvider, SecurityObjectKeys.Reports, sInstanceKey) { }
		public void SetUserPermissions(string sUser, SMSReportPermissions oPermissions) { base.SetUserPermissions(sUser, oPermissions); }
		public SMSReportPermissions GetUserPermissions(string sUser) { return new SMSReportPermissions(base.GetUserPermissions(sUser)); }
		public void DeleteUserPermissions(string sUser) { base.DeleteUserPermissions(sUser); }
		public StringCollection GetAllUsers() { return base.GetAllUsers(); }
	}

	/// <summary>
	/// The SMSMeteringRuleInstancePermissions class.
	/// </summary>
	public class SMSMeteringRuleInstancePermissions : SMSSecurityInstancePermissions
	{
		/// <summary>
		/// Keyed to metering rules; results are wrapped in SMSMeteringRulePermissions.
		/// </summary>
		internal SMSMeteringRuleInstancePermissions(SMSProvider oProvider, string sInstanceKey) : base(oProvider, SecurityObjectKeys.MeteringRules, sInstanceKey) { }
		public void SetUserPermissions(string sUser, SMSMeteringRulePermissions oPermissions) { base.SetUserPermissions(sUser, oPermissions); }
		public SMSMeteringRulePermissions GetUserPermissions(string sUser) { return new SMSMeteringRulePermissions(base.GetUserPermissions(sUser)); }
		public void DeleteUserPermissions(string sUser) { base.DeleteUserPermissions(sUser); }
		public StringCollection GetAllUsers() { return base.GetAllUsers(); }
	}
	#endregion
	#region "Security Object Permission Classes"
	/// <summary>
	/// The SMSSecurityPermissions is the base class for security permissions
	/// </summary>
	public class SMSSecurityPermissions
	{
		/// <summary>
		/// Holds every permission as one bit of a single integer; properties here and in derived
		/// classes only name bit positions, so classes reusing a position (ManageFolders is bit 17
		/// in five classes) read the same value from the same mask.
		/// </summary>
		internal int m_iPermissions = 0;
		/// <summary>
		/// Zero means no bit is set, which ToString renders as (No Permissions).
		/// </summary>
		internal SMSSecurityPermissions() { m_iPermissions = 0; }
		/// <summary>
		/// Takes a raw mask as is; bits that no property maps are kept and still make the mask
		/// non-zero.
		/// </summary>
		internal SMSSecurityPermissions(int iPermissions) { m_iPermissions = iPermissions; }

		internal bool GetBit(int iBitNumber)
		{
			// Shifting 1 left by the position gives the mask for that single bit, e.g. bit 17
			// gives 131072 and bit 13 gives 8192.
			int iBitMask = (int) 1 << iBitNumber;
			// The AND keeps only the tested bit, so the result is either zero or the mask itself.
			return ((m_iPermissions & iBitMask) > 0);
		}

		internal void SetBit(int iBitNumber, bool bSet)
		{
			int iBitMask = (int) 1 << iBitNumber;
			// Setting ORs the single-bit mask in; clearing ANDs with its complement, which keeps
			// every other bit, e.g. clearing bit 1 on 7 leaves 5.
			if (bSet) m_iPermissions |= iBitMask;
			else m_iPermissions &= (~iBitMask);
		}

		/// <summary>
		/// Read Provides the Read Permission, that is the ability to see the object.
		/// </summary>
		public bool Read { get { return GetBit(0); } set { SetBit(0, value); } }
		/// <summary>
		/// Modify Provides the Modify Permission.
		/// </summary>
		public bool Modify { get { return GetBit(1); } set { SetBit(1, value); } }
		/// <summary>
		/// Delete Provides the Delete Permission.
		/// </summary>
		public bool Delete { get { return GetBit(2); } set { SetBit(2, value); } }
		/// <summary>
		/// Administer Provides the ability to modify permissions.
		/// </summary>
		public bool Administer { get { return GetBit(8); } set { SetBit(8, value); } }
		/// <summary>
		/// Create Provides the Create Permission.
		/// </summary>
		public bool Create { get { return GetBit(10); } set { SetBit(10, value); } }
		/// <summary>
		/// Delegate Provides the Delegate Permission.
		/// </summary>
		public bool Delegate  { get { return GetBit(13); } set { SetBit(13, value); } }
  
		/// <summary>
		/// Lists the common permissions in a fixed order, separated by commas; derived classes call
		/// this first and append their own names, so the common names always come first.
		/// </summary>
		public override string ToString()
		{
			// Only an entirely zero mask yields the placeholder; a mask whose set bits are all
			// class-specific, such as 8 (Distribute only), returns an empty string here, and the
			// package override then produces just Distribute.
			if (m_iPermissions == 0) return "(No Permissions)";
			else
			{
				string sResult = "";

				if (Read) sResult = AddPermission(sResult, "Read");
				if (Modify) sResult = AddPermission(sResult, "Modify");
				if (Delete) sResult = AddPermission(sResult, "Delete");
				if (Administer) sResult = AddPermission(sResult, "Administer");
				if (Create) sResult = AddPermission(sResult, "Create");
				if (Delegate) sResult = AddPermission(sResult, "Delegate");

				return sResult;
			}
		}

		internal string AddPermission(string sOriginal, string sPermissionName)
		{
			// An empty original means this is the first name, so no separator is added; e.g.
			// adding Modify to Read gives Read, Modify.
			if (sOriginal == "") return sPermissionName;
			else return sOriginal + ", " + sPermissionName;
		}
	}

	/// <summary>
	/// The SMSPackagePermissions provides the security permissions available for Packages.
	/// </summary>
	public class SMSPackagePermissions : SMSSecurityPermissions
	{
		/// <summary>
		/// Copies the integer out of a base-typed result; this is how the instance-permission
		/// classes turn the untyped mask into this class.
		/// </summary>
		internal SMSPackagePermissions(SMSSecurityPermissions oPerms) : base(oPerms.m_iPermissions) {}

		/// <summary>
		/// Wraps a raw mask without checking which bits are meaningful for packages.
		/// </summary>
		internal SMSPackagePermissions(int iPermissions) : base(iPermissions) {}

		/// <summary>
		/// Creates a new instance of the SMSPackagePermissions class, with all permissions set to zero.
		/// </summary>
		public SMSPackagePermissions() {}

		/// <summary>
		/// Creates a new instance of the SMSPackagePermissions class, with all permissions set to the parameter value specified.
		/// </summary>
		/// <param name="bSetAllPermissions">The bSetAllPermissions parameter specifies whether to set the value of all permissions to true or false.</param>
		public SMSPackagePermissions(bool bSetAllPermissions)
		{
			// Assigns each of the eight package bits (0, 1, 2, 3, 8, 10, 13, 17); with true the
			// mask becomes 140559, and with false it stays 0 because the base constructor already
			// cleared it.
			Administer = bSetAllPermissions;
			Create = bSetAllPermissions;
			Delegate = bSetAllPermissions;
			Delete = bSetAllPermissions;
			Distribute = bSetAllPermissions;
			ManageFolders = bSetAllPermissions;
			Modify = bSetAllPermissions;
			Read = bSetAllPermissions;
		}

		/// <summary>
		/// Distribute Provides the Distribute Permission.
		/// </summary>
		public bool Distribute { get { return GetBit(3); } set { SetBit(3, value); } }
		/// <summary>
		/// Manage Folders Provides the Manage Folders Permission.
		/// </summary>
		public bool ManageFolders { get { return GetBit(17); } set { SetBit(17, value); } }

		public override string ToString()
		{
			// Base text comes first; the base returns the placeholder only when the whole mask is
			// zero, so these appends never follow (No Permissions); e.g. mask 9 prints Read,
			// Distribute.
			string sResult = base.ToString();

			if (Distribute) sResult = AddPermission(sResult, "Distribute");
			if (ManageFolders) sResult = AddPermission(sResult, "Manage Folders");
			return sResult;
		}
	}

	/// <summary>
	/// The SMSAdvertisementPermissions provides the security permissions available for Advertisements.
	/// </summary>
	public class SMSAdvertisementPermissions : SMSSecurityPermissions
	{
		/// <summary>
		/// Copies the integer from a base-typed result.
		/// </summary>
		internal SMSAdvertisementPermissions(SMSSecurityPermissions oPerms) : base(oPerms.m_iPermissions) {}

		internal SMSAdvertisementPermissions(int iPermissions) : base(iPermissions) {}

		/// <summary>
		/// Creates a new instance of the SMSAdvertisementPermissions class, with all permissions set to zero.
		/// </summary>
		public SMSAdvertisementPermissions() {}

		/// <summary>
		/// Creates a new instance of the SMSAdvertisementPermissions class, with all permissions set to the parameter value specified.
		/// </summary>
		/// <param name="bSetAllPermissions">The bSetAllPermissions parameter specifies whether to set the value of all permissions to true or false.</param>
		public SMSAdvertisementPermissions(bool bSetAllPermissions)
		{
			// Seven bits (0, 1, 2, 8, 10, 13, 17), without Distribute, so true gives 140551.
			Administer = bSetAllPermissions;
			Create = bSetAllPermissions;
			Delegate = bSetAllPermissions;
			Delete = bSetAllPermissions;
			ManageFolders = bSetAllPermissions;
			Modify = bSetAllPermissions;
			Read = bSetAllPermissions;
		}

		/// <summary>
		/// Manage Folders Provides the Manage Folders Permission.
		/// </summary>
		public bool ManageFolders { get { return GetBit(17); } set { SetBit(17, value); } }

		/// <summary>
		/// Appends Manage Folders after the common names; e.g. a mask of 131073 (Read plus bit 17)
		/// prints Read, Manage Folders.
		/// </summary>
		public override string ToString()
		{
			string sResult = base.ToString();
			if (ManageFolders) sResult = AddPermission(sResult, "Manage Folders");
			return sResult;
		}
	}

	/// <summary>
	/// The SMSCollectionPermissions provides the security permissions available for Collections.
	/// </summary>
	public class SMSCollectionPermissions : SMSSecurityPermissions
	{
		/// <summary>
		/// Copies the integer from a base-typed result.
		/// </summary>
		internal SMSCollectionPermissions(SMSSecurityPermissions oPerms) : base(oPerms.m_iPermissions) {}

		internal SMSCollectionPermissions(int iPermissions) : base(iPermissions) {}

		/// <summary>
		/// Creates a new instance of the SMSCollectionPermissions class, with all permissions set to zero.
		/// </summary>
		public SMSCollectionPermissions() {}

		/// <summary>
		/// Creates a new instance of the SMSCollectionPermissions class, with all permissions set to the parameter value specified.
		/// </summary>
		/// <param name="bSetAllPermissions">The bSetAllPermissions parameter specifies whether to set the value of all permissions to true or false.</param>
		public SMSCollectionPermissions(bool bSetAllPermissions)
		{
			// Twelve bits: 0, 1, 2, 5, 6, 7, 8, 9, 10, 11, 12 and 13, so true gives 16359; bit 17
			// is not among them.
			Administer = bSetAllPermissions;
			Create = bSetAllPermissions;
			Delegate = bSetAllPermissions;
			Delete = bSetAllPermissions;
			Modify = bSetAllPermissions;
			Read = bSetAllPermissions;
			Advertise = bSetAllPermissions;
			DeleteResources = bSetAllPermissions;
			ModifyResources = bSetAllPermissions;
			ReadResources = bSetAllPermissions;
			ViewCollectedFiles = bSetAllPermissions;
			RemoteControl = bSetAllPermissions;
		}

		/// <summary>
		/// Advertise Provides the Advertise Permission.
		/// </summary>
		public bool Advertise { get { return GetBit(6); } set { SetBit(6, value); } }
		/// <summary>
		/// DeleteResources Provides the DeleteResources Permission.
		/// </summary>
		public bool DeleteResources { get { return GetBit(9); } set { SetBit(9, value); } }
		/// <summary>
		/// ModifyResources Provides the ModifyResources Permission.
		/// </summary>
		public bool ModifyResources { get { return GetBit(7); } set { SetBit(7, value); } }
		/// <summary>
		/// ReadResources Provides the ReadResources Permission.
		/// </summary>
		public bool ReadResources { get { return GetBit(12); } set { SetBit(12, value); } }
		/// <summary>
		/// ViewCollectedFiles Provides the ViewCollectedFiles Permission.
		/// </summary>
		public bool ViewCollectedFiles { get { return GetBit(11); } set { SetBit(11, value); } }
		/// <summary>
		/// RemoteControl Provides the RemoteControl Permission.
		/// </summary>
		public bool RemoteControl { get { return GetBit(5); } set { SetBit(5, value); } }

		/// <summary>
		/// The output order differs from the bit order: Read Resources (bit 12) is listed before
		/// Delete Resources (bit 9), and RemoteControl prints as Use Remote Tools.
		/// </summary>
		public override string ToString()
		{
			string sResult = base.ToString();

			if (Advertise) sResult = AddPermission(sResult, "Advertise");
			if (ReadResources) sResult = AddPermission(sResult, "Read Resources");
			if (DeleteResources) sResult = AddPermission(sResult, "Delete Resources");
			if (ModifyResources) sResult = AddPermission(sResult, "Modify Resources");
			if (ViewCollectedFiles) sResult = AddPermission(sResult, "View Collected Files");
			if (RemoteControl) sResult = AddPermission(sResult, "Use Remote Tools");

			return sResult;
		}
	}

	/// <summary>
	/// The SMSStatusMessagePermissions provides the security permissions available for Status Message objects.
	/// </summary>
	public class SMSStatusMessagePermissions : SMSSecurityPermissions
	{
		/// <summary>
		/// Status message permissions add no bits of their own, so the base ToString is used
		/// unchanged.
		/// </summary>
		internal SMSStatusMessagePermissions(SMSSecurityPermissions oPerms) : base(oPerms.m_iPermissions) {}

		internal SMSStatusMessagePermissions(int iPermissions) : base(iPermissions) {}

		/// <summary>
		/// Creates a new instance of the SMSStatusMessagePermissions class, with all permissions set to zero.
		/// </summary>
		public SMSStatusMessagePermissions() {}

		/// <summary>
		/// Creates a new instance of the SMSStatusMessagePermissions class, with all permissions set to the parameter value specified.
		/// </summary>
		/// <param name="bSetAllPermissions">The bSetAllPermissions parameter specifies whether to set the value of all permissions to true or false.</param>
		public SMSStatusMessagePermissions(bool bSetAllPermissions)
		{
			// Only the six common bits (0, 1, 2, 8, 10, 13), so true gives 9479.
			Administer = bSetAllPermissions;
			Create = bSetAllPermissions;
			Delegate = bSetAllPermissions;
			Delete = bSetAllPermissions;
			Modify = bSetAllPermissions;
			Read = bSetAllPermissions;
		}
	}

	/// <summary>
	/// The SMSSitePermissions provides the security permissions available for Sites.
	/// </summary>
	public class SMSSitePermissions : SMSSecurityPermissions
	{
		/// <summary>
		/// Copies the integer from a base-typed result.
		/// </summary>
		internal SMSSitePermissions(SMSSecurityPermissions oPerms) : base(oPerms.m_iPermissions) {}

		internal SMSSitePermissions(int iPermissions) : base(iPermissions) {}

		/// <summary>
		/// Creates a new instance of the SMSSitePermissions class, with all permissions set to zero.
		/// </summary>
		public SMSSitePermissions() {}

		/// <summary>
		/// Creates a new instance of the SMSSitePermissions class, with all permissions set to the parameter value specified.
		/// </summary>
		/// <param name="bSetAllPermissions">The bSetAllPermissions parameter specifies whether to set the value of all permissions to true or false.</param>
		public SMSSitePermissions(bool bSetAllPermissions)
		{
			// Common bits plus 14, 15 and 16, so true gives 124167.
			Administer = bSetAllPermissions;
			Create = bSetAllPermissions;
			Delegate = bSetAllPermissions;
			Delete = bSetAllPermissions;
			Modify = bSetAllPermissions;
			Read = bSetAllPermissions;
			Meter = bSetAllPermissions;
			ManageSQLCommands = bSetAllPermissions;
			ManageStatusFilters = bSetAllPermissions;
		}

		/// <summary>
		/// Meter Provides the Meter Permission.
		/// </summary>
		public bool Meter { get { return GetBit(14); } set { SetBit(14, value); } }
		/// <summary>
		/// ManageSQLCommands Provides the ManageSQLCommands Permission.
		/// </summary>
		public bool ManageSQLCommands { get { return GetBit(15); } set { SetBit(15, value); } }
		/// <summary>
		/// ManageStatusFilters Provides the ManageStatusFilters Permission.
		/// </summary>
		public bool ManageStatusFilters { get { return GetBit(16); } set { SetBit(16, value); } }

		/// <summary>
		/// Appends the site-only names in bit order 14, 15, 16 after the common names.
		/// </summary>
		public override string ToString()
		{
			string sResult = base.ToString();

			if (Meter) sResult = AddPermission(sResult, "Meter");
			if (ManageSQLCommands) sResult = AddPermission(sResult, "Manage SQL Commands");
			if (ManageStatusFilters) sResult = AddPermission(sResult, "Manage Status Filters");
			return sResult;
		}
	}

	/// <summary>
	/// The SMSQueryPermissions provides the security permissions available for Queries.
	/// </summary>
	public class SMSQueryPermissions : SMSSecurityPermissions
	{
		/// <summary>
		/// Copies the integer from a base-typed result.
		/// </summary>
		internal SMSQueryPermissions(SMSSecurityPermissions oPerms) : base(oPerms.m_iPermissions) {}

		internal SMSQueryPermissions(int iPermissions) : base(iPermissions) {}

		/// <summary>
		/// Creates a new instance of the SMSQueryPermissions class, with all permissions set to zero.
		/// </summary>
		public SMSQueryPermissions() {}

		/// <summary>
		/// Creates a new instance of the SMSQueryPermissions class, with all permissions set to the parameter value specified.
		/// </summary>
		/// <param name="bSetAllPermissions">The bSetAllPermissions parameter specifies whether to set the value of all permissions to true or false.</param>
		public SMSQueryPermissions(bool bSetAllPermissions)
		{
			// Same seven bits as advertisements, so true gives 140551.
			Administer = bSetAllPermissions;
			Create = bSetAllPermissions;
			Delegate = bSetAllPermissions;
			Delete = bSetAllPermissions;
			Modify = bSetAllPermissions;
			Read = bSetAllPermissions;
			ManageFolders = bSetAllPermissions;
		}

		/// <summary>
		/// ManageFolders Provides the ManageFolders Permission.
		/// </summary>
		public bool ManageFolders { get { return GetBit(17); } set { SetBit(17, value); } }

		public override string ToString()
		{
			string sResult = base.ToString();
			if (ManageFolders) sResult = AddPermission(sResult, "Manage Folders");
			return sResult;
		}
	}

	/// <summary>
	/// The SMSReportPermissions provides the security permissions available for Reports.
	/// </summary>
	public class SMSReportPermissions : SMSSecurityPermissions
	{
		/// <summary>
		/// Copies the integer from a base-typed result.
		/// </summary>
		internal SMSReportPermissions(SMSSecurityPermissions oPerms) : base(oPerms.m_iPermissions){}

		internal SMSReportPermissions(int iPermissions) : base(iPermissions) {}

		/// <summary>
		/// Creates a new instance of the SMSReportPermissions class, with all permissions set to zero.
		/// </summary>
		public SMSReportPermissions() {}

		/// <summary>
		/// Creates a new instance of the SMSReportPermissions class, with all permissions set to the parameter value specified.
		/// </summary>
		/// <param name="bSetAllPermissions">The bSetAllPermissions parameter specifies whether to set the value of all permissions to true or false.</param>
		public SMSReportPermissions(bool bSetAllPermissions)
		{
			// Same seven bits as queries, so true gives 140551.
			Administer = bSetAllPermissions;
			Create = bSetAllPermissions;
			Delegate = bSetAllPermissions;
			Delete = bSetAllPermissions;
			Modify = bSetAllPermissions;
			Read = bSetAllPermissions;
			ManageFolders = bSetAllPermissions;
		}


		/// <summary>
		/// ManageFolders Provides the ManageFolders Permission.
		/// </summary>
		public bool ManageFolders { get { return GetBit(17); } set { SetBit(17, value); } }

		public override string ToString()
		{
			string sResult = base.ToString();
			if (ManageFolders) sResult = AddPermission(sResult, "Manage Folders");
			return sResult;
		}
	}

	/// <summary>
	/// The SMSMeteringRulePermissions provides the security permissions available for MeteringRules.
	/// </summary>
	public class SMSMeteringRulePermissions : SMSSecurityPermissions
	{
		/// <summary>
		/// Copies the integer from a base-typed result.
		/// </summary>
		internal SMSMeteringRulePermissions(SMSSecurityPermissions oPerms) : base(oPerms.m_iPermissions) {}

		internal SMSMeteringRulePermissions(int iPermissions) : base(iPermissions) {}

		/// <summary>
		/// Creates a new instance of the SMSMeteringRulePermissions class, with all permissions set to zero.
		/// </summary>
		public SMSMeteringRulePermissions() {}

		/// <summary>
		/// Creates a new instance of the SMSMeteringRulePermissions class, with all permissions set to the parameter value specified.
		/// </summary>
		/// <param name="bSetAllPermissions">The bSetAllPermissions parameter specifies whether to set the value of all permissions to true or false.</param>
		public SMSMeteringRulePermissions(bool bSetAllPermissions)
		{
			// Same seven bits as queries and reports, so true gives 140551.
			Administer = bSetAllPermissions;
			Create = bSetAllPermissions;
			Delegate = bSetAllPermissions;
			Delete = bSetAllPermissions;
			Modify = bSetAllPermissions;
			Read = bSetAllPermissions;
			ManageFolders = bSetAllPermissions;
		}

		/// <summary>
		/// ManageFolders Provides the ManageFolders Permission.
		/// </summary>
		public bool ManageFolders { get { return GetBit(17); } set { SetBit(17, value); } }

		public override string ToString()
		{
			string sResult = base.ToString();
			if (ManageFolders) sResult = AddPermission(sResult, "Manage Folders");
			return sResult;
		}
	}

	/// <summary>
	/// The SMSSoftwareUpdatePermissions provides the security permissions available for SoftwareUpdates.
	/// </summary>
	public class SMSSoftwareUpdatePermissions : SMSSecurityPermissions
	{
		/// <summary>
		/// Copies the integer from a base-typed result.
		/// </summary>
		internal SMSSoftwareUpdatePermissions(SMSSecurityPermissions oPerms) : base(oPerms.m_iPermissions) {}

		internal SMSSoftwareUpdatePermissions(int iPermissions) : base(iPermissions) {}

		/// <summary>
		/// Creates a new instance of the SMSSoftwareUpdatePermissions class, with all permissions set to zero.
		/// </summary>
		public SMSSoftwareUpdatePermissions() {}

		/// <summary>
		/// Creates a new instance of the SMSSoftwareUpdatePermissions class, with all permissions set to the parameter value specified.
		/// </summary>
		/// <param name="bSetAllPermissions">The bSetAllPermissions parameter specifies whether to set the value of all permissions to true or false.</param>
		public SMSSoftwareUpdatePermissions(bool bSetAllPermissions)
		{
			// Only the six common bits, as for status messages, so true gives 9479; with no
			// override, ToString lists only common names.
			Administer = bSetAllPermissions;
			Create = bSetAllPermissions;
			Delegate = bSetAllPermissions;
			Delete = bSetAllPermissions;
			Modify = bSetAllPermissions;
			Read = bSetAllPermissions;
		}

	}
	#endregion
	#endregion

	#region "Site System Roles"

	/// <summary>
	/// The SMSServerLocatorPoints collection provides access to the server locator points for a site.
	/// </summary>
	public class SMSServerLocatorPoints : IEnumerable
	{
		/// <summary>
		/// The owning site supplies the connection, site code and context used for every query and
		/// write.
		/// </summary>
		private SMSSiteSettings m_oSiteSettings = null;

		internal SMSServerLocatorPoints(SMSSiteSettings oSiteSettings) { m_oSiteSettings = oSiteSettings; }

		/// <summary>
		/// Creates a new server locator point.
		/// </summary>
		/// <param name="sName">The name of the new server to be marked as a server locator point.</param>
		/// <returns>The newly created SMSServerLocatorPoint object.</returns>
		public SMSServerLocatorPoint Create(string sName)
		{
			// Creating the object is the write: the constructor taking a name calls
			// SiteSystems.Create and CreateSysResUse, Puts the role object and calls AutoCommit,
			// so no separate save step follows.
			return new SMSServerLocatorPoint(m_oSiteSettings, sName);
		}

		/// <summary>
		/// Deletes a given server locator point.
		/// </summary>
		/// <param name="oServerLocatorPoint">The server locator point within the collection to delete.</param>
		public void Delete(SMSServerLocatorPoint oServerLocatorPoint)
		{
			// Delegates to the point itself; this collection caches no list, so nothing here needs
			// updating.
			oServerLocatorPoint.Delete();
		}

		/// <summary>
		/// Runs a fresh WMI query on every enumeration and fills an ArrayList before returning, so
		/// each foreach sees the server state at that moment and the enumerator does not hold the
		/// query result open.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// Load the collection of server locator points...
			ArrayList alResult = new ArrayList();
			// The site code goes through SDKHelper.EscapeWMIString before being placed in the
			// double-quoted WQL literal; the role name is a fixed literal.
			ManagementObjectCollection moSLPs = m_oSiteSettings.Connection.ExecuteQuery("SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SDKHelper.EscapeWMIString(m_oSiteSettings.SiteCode) + "\" AND RoleName=\"SMS Server Locator Point\"", m_oSiteSettings.Context);
			// Uses the constructor that only reads properties, so enumerating never writes or
			// commits.
			foreach (ManagementObject oSLP in moSLPs) alResult.Add(new SMSServerLocatorPoint(m_oSiteSettings, oSLP));
			return alResult.GetEnumerator();
		}
	}

	/// <summary>
	/// The SMSServerLocatorPoint class represents a server locator point for a site.
	/// </summary>
	public class SMSServerLocatorPoint
	{
		private SMSSiteSettings m_oSiteSettings = null;
		/// <summary>
		/// These three paths are captured once at construction and never refreshed; after Delete
		/// they still describe the removed record.
		/// </summary>
		private string m_sNetworkOSPath;
		private string m_sWMIRelPath;
		private string m_sNALPath;

		/// <summary>
		/// This is the site that the Site Systems are within.
		/// </summary>
		public SMSSiteSettings OwnerSite { get { return m_oSiteSettings; } }
		/// <summary>
		/// The SiteCode for this object.
		/// </summary>
		public string SiteCode { get { return m_oSiteSettings.SiteCode; } }
		/// <summary>
		/// The WMI relative Path for this object.
		/// </summary>
		public string WMIRelPath { get { return m_sWMIRelPath; } }
		/// <summary>
		/// The SMS NAL Path for this object.
		/// </summary>
		public string NALPath { get { return m_sNALPath; } }
		/// <summary>
		/// The DisplayName is the user-friendly name of this object, such as used in the Configuration Manager Console.
		/// </summary>
		public string DisplayName { get { return this.MachineName; } }
		/// <summary>
		/// The server &quot;Machine&quot; Name.
		/// </summary>
		public string MachineName { get { return m_sNetworkOSPath.Substring(2); } }

		/// <summary>
		/// This returns the business tier server object that this server locator point is within.
		/// </summary>
		public SMSSiteSystem SiteSystem
		{
			// Finds the site system record that shares this point's site code and NAL path; the
			// query runs on every read.
			get
			{
				// Both values go through SDKHelper.EscapeWMIString for the quoted WQL literals.
				string sQuery = "SELECT * FROM SMS_SCI_SysResUse WHERE SiteCode=\"" + SDKHelper.EscapeWMIString(this.SiteCode) + "\" AND NALPath=\"" + SDKHelper.EscapeWMIString(m_sNALPath) + "\" AND RoleName=\"SMS Site System\"";
				ManagementObjectCollection moSiteSystems = m_oSiteSettings.Connection.ExecuteQuery(sQuery, m_oSiteSettings.Context);
				// Returns from inside the loop, so only the first match is wrapped and null comes
				// back when there is none.
				foreach (ManagementObject oSiteSystem in moSiteSystems) return new SMSSiteSystem(m_oSiteSettings, oSiteSystem);
				return null;
			}
		}

		/// <summary>
		/// Builds a new role on the server, unlike the other constructor, which only wraps an
		/// existing record.
		/// </summary>
		internal SMSServerLocatorPoint(SMSSiteSettings oSiteSettings, string sName)
		{
			m_oSiteSettings = oSiteSettings;
			// Create the server first, then connect the system resource use object...
			SMSSiteSystem oSiteSystem = m_oSiteSettings.SiteSystems.Create(SiteSystemTypes.WindowsNTServer, sName);

			// Create the system resource use object...
			ManagementObject oSLP = SDKHelper.CreateSysResUse(oSiteSettings, SiteSystemTypes.WindowsNTServer, sName, "SMS Server Locator Point");
			// Paths are read before Put, so they come from what CreateSysResUse filled in.
			m_sNetworkOSPath = (string) oSLP.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string) oSLP.GetPropertyValue("NALPath");
			// Put writes the object and returns its path; the relative path is only known after
			// this, and Delete later relies on it.
			m_sWMIRelPath = oSLP.Put(new PutOptions(m_oSiteSettings.Context)).RelativePath;

			// Called after both writes, so the site's commit step follows the site system creation
			// and the role Put.
			m_oSiteSettings.AutoCommit();
		}

		/// <summary>
		/// Wraps a record returned by a query without writing anything; the relative path comes
		/// from the record's own path.
		/// </summary>
		internal SMSServerLocatorPoint(SMSSiteSettings oSiteSettings, ManagementObject oSLP)
		{
			m_oSiteSettings = oSiteSettings;
			m_sNetworkOSPath = (string) oSLP.GetPropertyValue("NetworkOSPath");
			m_sNALPath = (string) oSLP.GetPropertyValue("NALPath");
			m_sWMIRelPath = oSLP.Path.RelativePath;
		}

		/// <summary>
		/// Removes the record by its stored relative path and then calls AutoCommit; fields are not
		/// cleared, so reading them afterwards returns the old values.
		/// </summary>
		public void Delete()
		{
			m_oSiteSettings.Connection.DeleteObject(m_sWMIRelPath, m_oSiteSettings.Context);
			m_oSiteSettings.AutoCommit();
		}
	}
	#endregion

	#region "Site Boundaries"
	/// <summary>
	/// The SMSSiteBoundaries class provides access to Site Boundaries.
	/// </summary>
	public class SMSSiteBoundaries
	{
		/// <summary>
		/// The collections are created once and reused: RefreshSettings clears them rather than
		/// replacing them, so references a caller holds stay valid across refreshes.
		/// </summary>
		private SMSSiteSettings m_oSiteSettings = null;
		private SMSSiteBoundaryIPSubnetCollection m_cIPSubnets = new SMSSiteBoundaryIPSubnetCollection();
		private SMSSiteBoundaryADSiteCollection m_cADSites = new SMSSiteBoundaryADSiteCollection();

		internal SMSSiteBoundaries(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings = oSiteSettings;
			// Loads at once, so a new instance already mirrors the stored boundaries.
			RefreshSettings();
		}

		/// <summary>
		/// The setters swap in another collection; RefreshSettings and SaveSettings then work on
		/// whichever collection is assigned, and a null one makes them throw
		/// NullReferenceException.
		/// </summary>
		public SMSSiteBoundaryIPSubnetCollection IPSubnets { get { return m_cIPSubnets; } set { m_cIPSubnets = value; } }
		public SMSSiteBoundaryADSiteCollection ADSites { get { return m_cADSites; } set { m_cADSites = value; } }

		/// <summary>
		/// Discards any unsaved edits in both collections and reloads them from the site assignment
		/// object.
		/// </summary>
		public void RefreshSettings()
		{
			IPSubnets.Clear();
			ADSites.Clear();

			// Lets get the spec...
			ManagementObject oSPEC = m_oSiteSettings.SMS_SCI_SiteAssignment;
			// AssignDetails and AssignTypes are parallel arrays: element i of one describes
			// element i of the other.
			Array arrDetails = (Array) oSPEC.GetPropertyValue("AssignDetails");
			Array arrTypes = (Array) oSPEC.GetPropertyValue("AssignTypes");


			// If either property is null, the collections stay empty after the Clear calls above.
			if (arrDetails != null && arrTypes != null)
			{
				// Bounds come from the details array; the types array is read with the same index.
				for (int i = arrDetails.GetLowerBound(0); i <= arrDetails.GetUpperBound(0); i++)
				{
					// Lowercasing makes the type match case-insensitive, so the IP Subnets text
					// that SaveSettings writes comes back as ip subnets.
					string sType = ((string)arrTypes.GetValue(i)).ToLower();
					string sDetail = (string)arrDetails.GetValue(i);

					// Add drops entries matching an existing one ignoring case, and other types
					// are skipped, so the collections can hold fewer items than the arrays.
					if (sType == "ip subnets") IPSubnets.Add(new SMSSiteBoundaryIPSubnet(sDetail));				
					else if (sType == "ad site name") ADSites.Add(new SMSSiteBoundaryADSite(sDetail));
				}
			}
		}

		/// <summary>
		/// Rebuilds both arrays from the collections and writes them, replacing the stored lists as
		/// a whole; anything removed from a collection disappears from the server.
		/// </summary>
		public void SaveSettings()
		{
			// Lets get the spec...
			ManagementObject oSPEC = m_oSiteSettings.SMS_SCI_SiteAssignment;

			// One slot per boundary, e.g. 2 subnets and 1 AD site give arrays of length 3, with
			// the subnets at indexes 0 and 1 and the AD site at 2.
			int iCount = IPSubnets.Count + ADSites.Count;

			int iIndex = 0;
			string[] arrDetails = new string[iCount];
			string[] arrTypes = new string[iCount];

			foreach (SMSSiteBoundaryIPSubnet oItem in IPSubnets)
			{
				arrDetails[iIndex] = oItem.Subnet;
				// This casing is what gets stored; RefreshSettings compares in lowercase, so a
				// round trip matches.
				arrTypes[iIndex] = "IP Subnets";
				iIndex++;
			}
			foreach (SMSSiteBoundaryADSite oItem in ADSites)
			{
				arrDetails[iIndex] = oItem.ADSiteName;
				arrTypes[iIndex] = "AD Site Name";
				iIndex++;
			}

			// Both arrays are set before a single Put, so the stored pair stays aligned.
			oSPEC.SetPropertyValue("AssignDetails", arrDetails);
			oSPEC.SetPropertyValue("AssignTypes", arrTypes);
			oSPEC.Put(new PutOptions(m_oSiteSettings.Context));
			m_oSiteSettings.AutoCommit();
		}
	}

	/// <summary>
	/// The SMSSiteBoundaryIPSubnet class.
	/// </summary>
	public class SMSSiteBoundaryIPSubnet
	{
		/// <summary>
		/// Public field, stored as given with no format check.
		/// </summary>
		public string Subnet;
		public SMSSiteBoundaryIPSubnet(string sSubnet) { Subnet = sSubnet; }
	}

	/// <summary>
	/// The SMSSiteBoundaryIPSubnetCollection class.
	/// </summary>
	public class SMSSiteBoundaryIPSubnetCollection : IEnumerable
	{
		/// <summary>
		/// Items keep insertion order, which SaveSettings preserves when it writes the array.
		/// </summary>
		private ArrayList m_alItems = new ArrayList();
		internal SMSSiteBoundaryIPSubnetCollection() {}

		public int Count { get { return m_alItems.Count; } }
		public void Clear() { m_alItems.Clear(); }

		/// <summary>
		/// Compares case-insensitively by lowercasing both sides; an empty list returns false
		/// without touching the argument, while a null argument throws NullReferenceException once
		/// there is an item.
		/// </summary>
		public bool Contains(string sSubnet)
		{
			foreach (SMSSiteBoundaryIPSubnet oItem in m_alItems)
				if (oItem.Subnet.ToLower() == sSubnet.ToLower()) return true;
			return false;
		}

		public void Add(SMSSiteBoundaryIPSubnet oItem)
		{
			if (!this.Contains(oItem.Subnet)) m_alItems.Add(oItem);
		}

		/// <summary>
		/// ArrayList.Remove uses Equals, which this item class does not override, so only the same
		/// instance is removed; a new object with an equal subnet is left in place.
		/// </summary>
		public void Remove(SMSSiteBoundaryIPSubnet oItem) { m_alItems.Remove(oItem); }
		public void Remove(string sSubNet)
		{
			// Unlike Contains, this match is case-sensitive, so an entry that Contains reports can
			// be missed here.
			foreach (SMSSiteBoundaryIPSubnet oItem in m_alItems)
				if (oItem.Subnet == sSubNet)
				{
					m_alItems.Remove(oItem);
					// Leaving the loop right after the removal is required: continuing a foreach
					// over an ArrayList after changing it throws InvalidOperationException.
					break;
				}
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException for an index outside 0 to Count minus 1.
		/// </summary>
		public void RemoveAt(int iIndex) { m_alItems.RemoveAt(iIndex); }

		public SMSSiteBoundaryIPSubnet this[int iIndex] 
		{
			get { return (SMSSiteBoundaryIPSubnet) m_alItems[iIndex]; }
		}

		/// <summary>
		/// Enumerates the live list, so changing the collection during a foreach throws.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_alItems.GetEnumerator(); }
	}

	/// <summary>
	/// The SMSSiteBoundaryADSite class.
	/// </summary>
	public class SMSSiteBoundaryADSite
	{
		public string ADSiteName;
		public SMSSiteBoundaryADSite(string sADSiteName) { ADSiteName = sADSiteName; }
	}

	/// <summary>
	/// The SMSSiteBoundaryADSiteCollection class.
	/// </summary>
	public class SMSSiteBoundaryADSiteCollection : IEnumerable
	{
		private ArrayList m_alItems = new ArrayList();
		internal SMSSiteBoundaryADSiteCollection() {}

		public int Count { get { return m_alItems.Count; } }
		public void Clear() { m_alItems.Clear(); }

		/// <summary>
		/// Same case-insensitive rule as the subnet collection, applied to ADSiteName.
		/// </summary>
		public bool Contains(string sADSiteName)
		{
			foreach (SMSSiteBoundaryADSite oItem in m_alItems)
				if (oItem.ADSiteName.ToLower() == sADSiteName.ToLower()) return true;
			return false;
		}

		public void Add(SMSSiteBoundaryADSite oItem)
		{
			// Duplicates by name, ignoring case, are ignored without notice.
			if (!this.Contains(oItem.ADSiteName)) m_alItems.Add(oItem);
		}

		/// <summary>
		/// Removes only the same instance, since SMSSiteBoundaryADSite does not override Equals.
		/// </summary>
		public void Remove(SMSSiteBoundaryADSite oItem) { m_alItems.Remove(oItem); }
		public void Remove(string sADSiteName) 
		{
			// Case-sensitive exact match, unlike Contains.
			foreach (SMSSiteBoundaryADSite oItem in m_alItems)
				if (oItem.ADSiteName == sADSiteName)
				{
					m_alItems.Remove(oItem);
					// Stops after the first removal, because continuing the foreach over a changed
					// ArrayList would throw.
					break;
				}
		}

		public void RemoveAt(int iIndex) { m_alItems.RemoveAt(iIndex); }

		public SMSSiteBoundaryADSite this[int iIndex] 
		{
			get { return (SMSSiteBoundaryADSite) m_alItems[iIndex]; }
		}

		public IEnumerator GetEnumerator() { return m_alItems.GetEnumerator(); }
	}

	/// <summary>
	/// The SMSRoamingBoundaries class provides access to Roaming Boundaries.
	/// </summary>
	public class SMSRoamingBoundaries
	{
		private SMSSiteSettings m_oSiteSettings = null;
		/// <summary>
		/// The three collections live as long as this object and are cleared, not replaced, on
		/// refresh.
		/// </summary>
		private SMSRoamingBoundaryIPSubnetCollection m_cIPSubnets = new SMSRoamingBoundaryIPSubnetCollection();
		private SMSRoamingBoundaryADSiteCollection m_cADSites = new SMSRoamingBoundaryADSiteCollection();
		private SMSRoamingBoundaryIPRangeCollection m_cIPRanges = new SMSRoamingBoundaryIPRangeCollection();

		internal SMSRoamingBoundaries(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings = oSiteSettings;
			// Loads at once, so a new instance already mirrors the stored roaming boundaries.
			RefreshSettings();
		}

		public SMSRoamingBoundaryIPSubnetCollection IPSubnets { get { return m_cIPSubnets; } set { m_cIPSubnets = value; } }
		public SMSRoamingBoundaryADSiteCollection ADSites { get { return m_cADSites; } set { m_cADSites = value; } }
		public SMSRoamingBoundaryIPRangeCollection IPRanges { get { return m_cIPRanges; } set { m_cIPRanges = value; } }
		
		/// <summary>
		/// Reloads from the roaming boundary object, discarding unsaved edits in all three
		/// collections.
		/// </summary>
		public void RefreshSettings()
		{
			m_cIPSubnets.Clear();
			m_cADSites.Clear();
			m_cIPRanges.Clear();

			// Lets get the spec...
			ManagementObject oSPEC = m_oSiteSettings.SMS_SCI_RoamingBoundary;
			// Details, Types and Flags are parallel arrays indexed together; all three must be
			// present, or nothing is loaded.
			Array arrDetails = (Array) oSPEC.GetPropertyValue("Details");
			Array arrTypes = (Array) oSPEC.GetPropertyValue("Types");
			Array arrFlags = (Array) oSPEC.GetPropertyValue("Flags");


			if (arrDetails != null && arrTypes != null && arrFlags != null)
			{
				for (int i = arrDetails.GetLowerBound(0); i <= arrDetails.GetUpperBound(0); i++)
				{
					string sType = ((string)arrTypes.GetValue(i)).ToLower();
					string sDetail = (string)arrDetails.GetValue(i);
					// The unboxing cast needs each element to be a boxed uint; another numeric
					// type throws InvalidCastException.
					uint iFlag = (uint)arrFlags.GetValue(i);
					// Only a flag of 0 counts as local; any other value, e.g. 2, reads as
					// non-local, and SaveSettings writes it back as 1.
					bool bLocalRoamingBoundary = (iFlag == 0 ? true : false);

					if (sType == "ip subnets") m_cIPSubnets.Add(new SMSRoamingBoundaryIPSubnet(sDetail, bLocalRoamingBoundary));
					else if (sType == "ad site name") m_cADSites.Add(new SMSRoamingBoundaryADSite(sDetail, bLocalRoamingBoundary));
					else if (sType == "ip ranges")
					{
						// A range is stored as start-end in one string; only the first two parts
						// of the split are used, and a detail with no dash makes arrIPs[1] throw
						// IndexOutOfRangeException.
						string[] arrIPs = sDetail.Split('-');
						m_cIPRanges.Add(new SMSRoamingBoundaryIPRange(arrIPs[0], arrIPs[1], bLocalRoamingBoundary));
					}
				}
			}
		}
		
		/// <summary>
		/// Writes all three arrays back in one Put, replacing the stored lists: subnets first, then
		/// AD sites, then IP ranges.
		/// </summary>
		public void SaveSettings()
		{
			// Lets get the spec...
			ManagementObject oSPEC = m_oSiteSettings.SMS_SCI_RoamingBoundary;

			// E.g. 1 subnet, no AD sites and 2 ranges give arrays of length 3, with the ranges at
			// indexes 1 and 2.
			int iCount = IPSubnets.Count + ADSites.Count + IPRanges.Count;

			int iIndex = 0;
			string[] arrDetails = new string[iCount];
			string[] arrTypes = new string[iCount];
			uint[]   arrFlags = new uint[iCount];

			foreach (SMSRoamingBoundaryIPSubnet oItem in IPSubnets)
			{
				arrDetails[iIndex] = oItem.Subnet;
				arrTypes[iIndex] = "IP Subnets";
				// Local maps to 0 and non-local to 1, the inverse of the test in RefreshSettings.
				arrFlags[iIndex] = (uint)(oItem.LocalRoamingBoundary ? 0 : 1);
				iIndex++;
			}
			foreach (SMSRoamingBoundaryADSite oItem in ADSites)
			{
				arrDetails[iIndex] = oItem.ADSiteName;
				arrTypes[iIndex] = "AD Site Name";
				arrFlags[iIndex] = (uint)(oItem.LocalRoamingBoundary ? 0 : 1);
				iIndex++;
			}
			foreach (SMSRoamingBoundaryIPRange oItem in IPRanges) 
			{
				// Joins the two ends with a dash, the form RefreshSettings splits on.
				arrDetails[iIndex] = oItem.StartingIP + "-" + oItem.EndingIP;
				arrTypes[iIndex] = "IP Ranges";
				arrFlags[iIndex] = (uint)(oItem.LocalRoamingBoundary ? 0 : 1);
				iIndex++;
			}

			// All three arrays are set before the single Put, so the stored triple stays aligned.
			oSPEC.SetPropertyValue("Details", arrDetails);
			oSPEC.SetPropertyValue("Types", arrTypes);
			oSPEC.SetPropertyValue("Flags", arrFlags);
			oSPEC.Put(new PutOptions(m_oSiteSettings.Context));
			m_oSiteSettings.AutoCommit();
		}
	}

	/// <summary>
	/// The SMSRoamingBoundaryIPSubnet class.
	/// </summary>
	public class SMSRoamingBoundaryIPSubnet
	{
		public string Subnet;
		/// <summary>
		/// True when the stored flag was 0; SaveSettings turns it back into 0 or 1.
		/// </summary>
		public bool LocalRoamingBoundary;

		public SMSRoamingBoundaryIPSubnet(string sSubnet, bool bLocalRoamingBoundary)
		{
			Subnet = sSubnet;
			LocalRoamingBoundary = bLocalRoamingBoundary;
		}
	}

	/// <summary>
	/// The SMSRoamingBoundaryIPSubnetCollection class.
	/// </summary>
	public class SMSRoamingBoundaryIPSubnetCollection : IEnumerable
	{
		private ArrayList m_alItems = new ArrayList();
		internal SMSRoamingBoundaryIPSubnetCollection() {}

		public int Count { get { return m_alItems.Count; } }
		public void Clear() { m_alItems.Clear(); }

		/// <summary>
		/// Duplicates are judged by subnet text only, so two entries with the same subnet but
		/// different LocalRoamingBoundary values cannot both be held; the first one added is kept.
		/// </summary>
		public bool Contains(string sSubnet)
		{
			foreach (SMSRoamingBoundaryIPSubnet oItem in m_alItems)
				if (oItem.Subnet.ToLower() == sSubnet.ToLower()) return true;
			return false;
		}

		public void Add(SMSRoamingBoundaryIPSubnet oItem)
		{
			if (!this.Contains(oItem.Subnet)) m_alItems.Add(oItem);
		}

		/// <summary>
		/// Removes only the same instance, since this item class does not override Equals.
		/// </summary>
		public void Remove(SMSRoamingBoundaryIPSubnet oItem) { m_alItems.Remove(oItem); }
		public void Remove(string sSubnet)
		{
			// Case-sensitive exact match, unlike Contains.
			foreach (SMSRoamingBoundaryIPSubnet oItem in m_alItems)
				if (oItem.Subnet == sSubnet)
				{
					m_alItems.Remove(oItem);
					// Leaving the loop here avoids the InvalidOperationException that continuing a
					// foreach over a changed ArrayList throws.
					break;
				}
		}
		/// <summary>
		/// Throws ArgumentOutOfRangeException for an index outside 0 to Count minus 1.
		/// </summary>
		public void RemoveAt(int iIndex) { m_alItems.RemoveAt(iIndex); }

		public SMSRoamingBoundaryIPSubnet this[int iIndex] 
		{
			get { return (SMSRoamingBoundaryIPSubnet) m_alItems[iIndex]; }
		}

		/// <summary>
		/// Enumerates the live list, so the collection must not change during a foreach.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_alItems.GetEnumerator(); }
	}
	#endregion
}

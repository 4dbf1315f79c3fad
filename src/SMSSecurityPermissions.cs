/*
 * Wraps per-object permission bit masks held by the server's WMI provider in typed .NET objects.
 * Each typed instance-permission class passes a fixed object-type key to a shared base. It then
 * turns the untyped permission result into a permission class whose boolean properties read and
 * write single bits of one integer.
 */
using System.Collections.Specialized;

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
			int iBitMask = 1 << iBitNumber;
			// The AND keeps only the tested bit, so the result is either zero or the mask itself.
			return ((m_iPermissions & iBitMask) > 0);
		}

		internal void SetBit(int iBitNumber, bool bSet)
		{
			int iBitMask = 1 << iBitNumber;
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
}

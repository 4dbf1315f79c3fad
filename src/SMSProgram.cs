/*
 * Reads and edits the programs of a package, each one an SMS_Program instance keyed by PackageID
 * and ProgramName. SMSPrograms creates a program on the server, fetches one by name, deletes one
 * or lists them all by query. SMSProgram copies an instance's properties into public fields
 * through Load and exposes the bits of ProgramFlags as typed properties. Save writes every field
 * back, so edits stay local until Save is called. A dependent program is held as another
 * SMSProgram: it is loaded when this one is loaded and written back as a PackageID;;ProgramName
 * string.
 */
namespace Microsoft.SystemsManagementServer.Automation
{
	using System;
	using System.Collections;
	using System.Management;

	/// <summary>
	/// A collection of programs
	/// </summary>
	public class SMSPrograms : IEnumerable
	{
		SMSProvider m_oProvider = null;
		SMSPackage m_oPackage = null;

		internal SMSPrograms(SMSProvider oProvider, SMSPackage oPackage)
		{
			m_oProvider = oProvider;
			m_oPackage = oPackage;
		}

		/// <summary>
		/// The program exists on the server as soon as this returns.
		/// </summary>
		public SMSProgram Create(string sProgramName, string sCommandLine)
		{
			return new SMSProgram(m_oProvider,m_oPackage,sProgramName,sCommandLine);
		}

		public SMSProgram Get(string sProgramName)
		{
			// Builds the key path directly from the package ID and the escaped program name, so no
			// query is run.
			string sPath = "SMS_Program.PackageID=\"" + m_oPackage.PackageID + "\",ProgramName=\"" + SDKHelper.EscapeWMIString(sProgramName) + "\"";
			ManagementObject oProgram = m_oProvider.Connection.GetObject(sPath,m_oProvider.Context);
			return new SMSProgram(m_oProvider,m_oPackage,oProgram);
		}

		public void Delete(SMSProgram oProgram)
		{
			oProgram.Delete();
		}


		#region IEnumerable Members

		/// <summary>
		/// Each enumeration queries again and builds fresh SMSProgram objects, and each of those
		/// may also load its dependent program.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			ArrayList alPrograms = new ArrayList();
			string sProgramPath;
			ManagementObjectCollection	oResults = m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_Program WHERE PackageID=\"" + m_oPackage.PackageID+ "\"");	
			foreach(ManagementObject oProgram in oResults)
			{
				// have to do this GetObject hack until LSPP20 IS released
				sProgramPath = oProgram.Path.RelativePath;
				// Every listed program is fetched again by its relative path, and Load reads that
				// fetched object, not the query row.
				ManagementObject oFullDetailProgram = m_oProvider.Connection.GetObject(sProgramPath,m_oProvider.Context);
				// have to do this GetObject hack until LSPP20 IS released
				alPrograms.Add(new SMSProgram(m_oProvider,m_oPackage,oFullDetailProgram));
			}
			return alPrograms.GetEnumerator();
		}

		#endregion
	}

	public class SMSProgram
	{
		SMSProvider m_oProvider = null;
		SMSPackage m_oPackage = null;
		/// <summary>
		/// Filled by Load and written by Save; callers change the list in place through
		/// SupportedOperatingSystems.
		/// </summary>
		SMSSupportedPlatformCollection m_cSupportedPlatforms = new SMSSupportedPlatformCollection();
		string m_sProgramName;
		string m_sRemovalKey;

		/// <summary>
		/// Raw flag bits behind all the boolean and enum properties below; setting this field
		/// directly bypasses their masking.
		/// </summary>
		public int ProgramFlags;
		public string CommandLine;
		public string Comment;
		public string WorkingDirectory;
		public string Description;
		public string DiskSpaceReq;
		public int Duration;
		public string Requirements;
		public string DriveLetter;
		public string MSIFilePath;
		public string MSIProductID;
		public string ApplicationHierarchy;
		public int DeviceFlags;
		public byte[] ISVData;
		public int ISVDataSize;
		/// <summary>
		/// Another program that runs with this one; Load resolves it through its package, and Save
		/// writes its package ID and name.
		/// </summary>
		public SMSProgram DependentProgram;
		

		#region Program Flag Constants
		
		const int AP_AC_RUN_DEPENDENT_ALWAYS	= 0x00000080;	// Upgraded advertisements are dependent and will run always 
		const int AP_OLD_RUN_DEPENDENT_ALWAYS	= 0x00000200;	// Always run the dependent program with the parent 
		/// <summary>
		/// Both dependent bits together, 0x80 | 0x200 = 0x280, so AlwaysRunDependentProgram sets or
		/// clears both bits and reads true if either one is present.
		/// </summary>
		const int AP_RUN_DEPENDENT_ALWAYS		= 0x00000280;	// Combination mask used internally

		const int AP_SUPPRESS_COUNTDOWN			= 0x00000400;// Suppress the ACTS notification window if this advertisement is mandatory 
		const int AP_REQUIRES_APM_RESTART		= 0x00000800;// Set by Manager if a previous advertisement required an APM restart 
		const int AP_DISABLED					= 0x00001000;// The advertisement is disabled in the Ste Database 
		const int AP_UNATTENDED					= 0x00002000;// The Advertisement can run in an unattended mode 
		const int AP_USER_CONTEXT				= 0x00004000;// This Advertisement is to run in the user context 
		const int AP_ADV_RIGHTS					= 0x00008000;	// Set if advertisement needs admin privilege to run
		const int AP_EVERY_USER					= 0x00010000;	// Set if advertisement need to run for every user on this computer (not valid with inheriting)
		const int AP_NO_USER					= 0x00020000;// This Advertisement is to run only when no user is present 
		const int AP_OK_TO_QUIT					= 0x00040000;// Set if App OK to Quit
		const int AP_OK_REBOOT					= 0x00080000;// Set if App OK to Reboot
		const int AP_OK_LOGOFF					= 0x02000000;// Only valid if AP_NO_USER is set, the Advertisement runs without user logon 
		const int AP_RUN_ACCOUNT				= 0x04000000;// Advertisement needs to run using the run account
		const int AP_ANY_PLATFORM				= 0x08000000;// Run the Program on Any Platform ( Win95/NT )
		const int AP_STILL_RUNNING				= 0x10000000;// A flag that we can set to True if waiting on exit code didn't succeed and we are still waiting on it.
		const int AP_SUPPORT_UNINSTALL			= 0x20000000;// Used by SMSAPPCTL tool or distribution to mark advertisement as installable by the Add/Remove Control Panel applet

		const int AP_BAD_PLATFORM				= 0x40000000;// This Advertisement can not run on this platform; used by advertisement nanny thread.
		const int AP_UNC_PATH					= 0x00100000;// The Advertisement will run with UNCPath. 
		const int AP_PERSISTENT					= 0x00200000;// Whether the share application should reconnect after logon.
		const int AP_MINIMIZED					= 0x00400000;// Minimized window Mask
		const int AP_MAXIMIZED					= 0x00800000;// Maximized window Mask
		const int AP_HIDE_WINDOW				= 0x01000000;// Hidden window Mask

		/// <summary>
		/// These masks are inverted: ANDing ProgramFlags with one of them clears a whole group of
		/// mutually exclusive bits before an enum setter ORs in its one choice.
		/// </summary>
		const int c_RunWindowMask				= ~(AP_HIDE_WINDOW | AP_MINIMIZED | AP_MAXIMIZED);
		const int c_AfterRunningMask			= ~(AP_OK_LOGOFF | AP_OK_REBOOT | AP_OK_TO_QUIT);
		const int c_ProgramCanRunMask			= ~(AP_NO_USER | AP_USER_CONTEXT );

		#endregion

		#region Public Properties

		public SMSProvider Provider 
		{
			get{return m_oProvider;}
		}
		
		public SMSPackage OwnerPackage
		{
			get{return m_oPackage;}
		}

		public string ProgramName
		{
			get{return m_sProgramName;}
		}

		public SMSSupportedPlatformCollection SupportedOperatingSystems
		{
			get{return m_cSupportedPlatforms;}
		}

		public bool RunOnAnyPlatform
		{
			// Each boolean property tests and toggles a single bit; all the bits used lie below
			// the sign bit, so the > 0 test is sound.
			get{return ((ProgramFlags & AP_ANY_PLATFORM) > 0);}
			set
			{
				if(value)
					ProgramFlags |= AP_ANY_PLATFORM;
				else
					ProgramFlags &= ~(AP_ANY_PLATFORM);				
			}
		}

		public bool RunWithAdminRights
		{
			get{return ((ProgramFlags & AP_ADV_RIGHTS) > 0);}
			set
			{
				if(value)
					ProgramFlags |= AP_ADV_RIGHTS;
				else
					ProgramFlags &= ~(AP_ADV_RIGHTS);				
			}
		}

		public bool UseSoftwareInstallationAccount
		{
			get{return ((ProgramFlags & AP_RUN_ACCOUNT) > 0); }
			set
			{
				if(value)
					ProgramFlags |= AP_RUN_ACCOUNT;
				else
					ProgramFlags &= ~(AP_RUN_ACCOUNT);				
			}
		}

		public bool AllowUserToInteractWithProgram
		{
			// The sense is inverted: interaction is allowed when AP_UNATTENDED is clear, so
			// setting false sets the bit.
			get{return ((ProgramFlags & AP_UNATTENDED) == 0);}
			set
			{
				if(!value)
					ProgramFlags |= AP_UNATTENDED;
				else
					ProgramFlags &= ~(AP_UNATTENDED);
			}
		}

		public bool ReconnectToDPAtLogon
		{
			get{return((ProgramFlags & AP_PERSISTENT) > 0);}
			set
			{
				if(value)
					ProgramFlags |= AP_PERSISTENT;
				else
					ProgramFlags &= ~(AP_PERSISTENT);
			}
		}

		public bool AlwaysRunDependentProgram
		{
			get{return ((ProgramFlags & AP_RUN_DEPENDENT_ALWAYS) > 0);}
			set
			{
				if(value)
					ProgramFlags |= AP_RUN_DEPENDENT_ALWAYS;
				else
					ProgramFlags &= ~(AP_RUN_DEPENDENT_ALWAYS);				
			}
		}

		public bool SuppressProgramNotification
		{
			get{return ((ProgramFlags & AP_SUPPRESS_COUNTDOWN) > 0);}
			set
			{
				if(value)
					ProgramFlags |= AP_SUPPRESS_COUNTDOWN;
				else
					ProgramFlags &= ~(AP_SUPPRESS_COUNTDOWN);				
			}
		}

		public bool ProgramEnabled
		{
			// The sense is inverted here too: the program is enabled when AP_DISABLED is clear.
			get{return ((ProgramFlags & AP_DISABLED) == 0);}
			set
			{
				if(!value)
					ProgramFlags |= AP_DISABLED;
				else
					ProgramFlags &= ~(AP_DISABLED);				
			}
		}

		public DriveModes DriveMode
		{
			get
			{
				// Only the UNC bit is stored; a clear bit reads as MappedDrive, and setting any
				// other mode clears it.
				if((ProgramFlags & AP_UNC_PATH) > 0)
					return DriveModes.UNC;
				else
					return DriveModes.MappedDrive;
			}
			set
			{
				if(value == DriveModes.UNC)
					ProgramFlags |= AP_UNC_PATH;
				else
					ProgramFlags &= ~(AP_UNC_PATH);
			}
		}

		public ProgramRunModes RunMode
		{
			get
			{
				// If several window bits are set, the first one found in the order minimized,
				// maximized, hidden wins.
				if((ProgramFlags & AP_MINIMIZED) > 0)
					return ProgramRunModes.Minimized;
				else if((ProgramFlags & AP_MAXIMIZED) > 0)
					return ProgramRunModes.Maximized;
				else if((ProgramFlags & AP_HIDE_WINDOW) > 0)
					return ProgramRunModes.Hidden;
				else
					return ProgramRunModes.Normal;
			}
			set 
			{
				// Clears all three window bits first so at most one remains; Normal leaves them
				// all clear. For example, flags of 0x00400000 set to Hidden become 0x01000000.
				ProgramFlags &= c_RunWindowMask;
				switch(value)
				{
					case ProgramRunModes.Normal:
					{
						break;
					}
					case ProgramRunModes.Minimized:
					{
						ProgramFlags |= AP_MINIMIZED;
						break;
					}
					case ProgramRunModes.Maximized:
					{
						ProgramFlags |= AP_MAXIMIZED;
						break;
					}
					case ProgramRunModes.Hidden:
					{
						ProgramFlags |= AP_HIDE_WINDOW;
						break;
					}
				}
			}
		}

		public UserRequirementsFlags UserRequirements
		{
			get
			{
				// User context is checked first, so flags that carry both bits read as
				// OnlyRunWhenUserLoggedOn.
				if((ProgramFlags & AP_USER_CONTEXT) > 0)
					return UserRequirementsFlags.OnlyRunWhenUserLoggedOn;
				else if((ProgramFlags & AP_NO_USER) > 0)
					return UserRequirementsFlags.OnlyRunWhenUserLoggedOff;
				else
					return UserRequirementsFlags.RunWhetherLoggedOnOrOff;
			}
			set
			{
				// Clears both bits and then sets at most one; RunWhetherLoggedOnOrOff is stored as
				// neither bit.
				ProgramFlags &= c_ProgramCanRunMask;
				switch(value)
				{
					case UserRequirementsFlags.RunWhetherLoggedOnOrOff:
					{
						break;
					}
					case UserRequirementsFlags.OnlyRunWhenUserLoggedOn:
					{
						ProgramFlags |= AP_USER_CONTEXT;
						break;
					}
					case UserRequirementsFlags.OnlyRunWhenUserLoggedOff:
					{
						ProgramFlags |= AP_NO_USER;
						break;
					}
				}
			}
		}

		public ProgramAfterRunningFlags AfterRunningFlag
		{
			get
			{
				// When several bits are set, reboot wins, then quit, then logoff; none set means
				// NoAction.
				if((ProgramFlags & AP_OK_REBOOT) > 0)
					return ProgramAfterRunningFlags.SMSReboots;
				else if((ProgramFlags & AP_OK_TO_QUIT) > 0)
					return ProgramAfterRunningFlags.ProgramReboots;
				else if((ProgramFlags & AP_OK_LOGOFF) > 0)
					return ProgramAfterRunningFlags.SMSLogsOff;
				else
					return ProgramAfterRunningFlags.NoAction;
			}
			set
			{
				// ProgramReboots is stored as AP_OK_TO_QUIT and SMSReboots as AP_OK_REBOOT; the
				// mask clears all three bits before one is set.
				ProgramFlags &= c_AfterRunningMask;
				switch(value)
				{
					case ProgramAfterRunningFlags.NoAction:
					{
						break;
					}
					case ProgramAfterRunningFlags.ProgramReboots:
					{
						ProgramFlags |= AP_OK_TO_QUIT;
						break;
					}
					case ProgramAfterRunningFlags.SMSLogsOff:
					{
						ProgramFlags |= AP_OK_LOGOFF;
						break;
					}
					case ProgramAfterRunningFlags.SMSReboots:
					{
						ProgramFlags |= AP_OK_REBOOT;
						break;
					}
				}
			}
		}

		public ProgramRunAssignments WhenAssignedToComputer
		{
			get
			{
				if((ProgramFlags & AP_EVERY_USER) > 0)
					return ProgramRunAssignments.RunForEveryUser;
				else
					return ProgramRunAssignments.RunOnce;
			}
			set
			{
				// if for every user need to make sure that program will run
				// in user context.
				if(value == ProgramRunAssignments.RunForEveryUser)
				{
					ProgramFlags |= AP_EVERY_USER;
					// Going through the UserRequirements setter clears AP_NO_USER as well as
					// setting AP_USER_CONTEXT; choosing RunOnce leaves the user requirement as it
					// was.
					if(this.UserRequirements != UserRequirementsFlags.OnlyRunWhenUserLoggedOn)
						this.UserRequirements = UserRequirementsFlags.OnlyRunWhenUserLoggedOn;
				}
				else
					ProgramFlags &= ~(AP_EVERY_USER);
			}
		}

		public string RemovalKey
		{
			get{return m_sRemovalKey;}
			set
			{
				m_sRemovalKey = value;
				// A non-empty key marks the program as uninstallable, and an empty string or null
				// clears that flag.
				if(m_sRemovalKey != null && m_sRemovalKey.Length > 0)
					ProgramFlags |= AP_SUPPORT_UNINSTALL;
				else
					ProgramFlags &= ~(AP_SUPPORT_UNINSTALL);
			}
		}
		#endregion

		#region Constructors

		internal SMSProgram(SMSProvider oProvider, SMSPackage oPackage, string sProgramName, string sCommandLine)
		{
			m_oProvider = oProvider;
			m_oPackage = oPackage;
			// Only the keys and the command line are set here; every other property is left as the
			// server creates it.
			ManagementObject oProgram = m_oProvider.Connection.CreateInstance("SMS_Program");
			oProgram.SetPropertyValue("PackageID",oPackage.PackageID);
			oProgram.SetPropertyValue("ProgramName",sProgramName);
			oProgram.SetPropertyValue("CommandLine",sCommandLine);
			// After writing, the program is read back by its returned path, so Load reads the
			// stored instance, including every property not set here.
			string sPath = oProgram.Put(new PutOptions(m_oProvider.Context)).RelativePath;
			// have to do this GetObject hack until LSPP20 IS released
			oProgram = m_oProvider.Connection.GetObject(sPath,m_oProvider.Context);
			// have to do this GetObject hack until LSPP20 IS released
			Load(oProgram);
		}

		internal SMSProgram(SMSProvider oProvider, SMSPackage oPackage, ManagementObject oProgram)
		{
			m_oProvider = oProvider;
			m_oPackage = oPackage;
			Load(oProgram);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Copies every property into fields and is the only place the flag bits, removal key,
		/// dependent program and platform list are filled; both constructors rely on it.
		/// </summary>
		private void Load(ManagementObject oProgram)
		{
			m_sProgramName = (string)oProgram.GetPropertyValue("ProgramName");
			m_sRemovalKey = (string)oProgram.GetPropertyValue("RemovalKey");
			// Convert.ToInt32 turns a null property into 0 instead of failing.
			ProgramFlags = System.Convert.ToInt32(oProgram.GetPropertyValue("ProgramFlags"));
			CommandLine = (string)oProgram.GetPropertyValue("CommandLine");
			Comment = (string)oProgram.GetPropertyValue("Comment");
			WorkingDirectory = (string)oProgram.GetPropertyValue("WorkingDirectory");
			Description = (string)oProgram.GetPropertyValue("Description");
			DiskSpaceReq = (string)oProgram.GetPropertyValue("DiskSpaceReq");
			Duration = System.Convert.ToInt32(oProgram.GetPropertyValue("Duration"));
			Requirements = (string)oProgram.GetPropertyValue("Requirements");
			DriveLetter = (string)oProgram.GetPropertyValue("DriveLetter");
			MSIFilePath = (string)oProgram.GetPropertyValue("MSIFilePath");
			MSIProductID = (string)oProgram.GetPropertyValue("MSIProductID");
			ApplicationHierarchy = (string)oProgram.GetPropertyValue("ApplicationHierarchy");
			DeviceFlags = System.Convert.ToInt32(oProgram.GetPropertyValue("DeviceFlags"));
			ISVData = (byte[])oProgram.GetPropertyValue("ISVData");
			ISVDataSize = System.Convert.ToInt32(oProgram.GetPropertyValue("ISVDataSize"));
			string sDependentProgram = (string)oProgram.GetPropertyValue("DependentProgram");
			if(sDependentProgram == null || sDependentProgram.Length == 0)
				DependentProgram = null;
			else {
				// Expects PackageID;;ProgramName as Save writes it. For ABC00001;;Setup the
				// separator is at index 8, the package is ABC00001, and the name starts at index
				// 10, past both semicolons.
				int iSeparatorIndex = sDependentProgram.IndexOf(";");
				string sDepProgPackageID = sDependentProgram.Substring(0,iSeparatorIndex);
				string sDepProgProgramName = sDependentProgram.Substring(iSeparatorIndex+2);
				// Resolving the dependent program loads it in full, including its own dependent,
				// so a whole chain is loaded at once.
				SMSPackage oDependentPackage = m_oProvider.Packages.Get(sDepProgPackageID);
				if(oDependentPackage == null)
					DependentProgram = null;
				else
					DependentProgram = oDependentPackage.Programs.Get(sDepProgProgramName);
			}
			// Cleared before refilling, so the list matches exactly the instance being read.
			m_cSupportedPlatforms.Clear();
			object oSupportedPlatforms = oProgram.GetPropertyValue("SupportedOperatingSystems");
			if(oSupportedPlatforms != null)
			{
				// The property holds an array of embedded objects, and each one is copied into an
				// SMSSupportedPlatform.
				foreach(ManagementBaseObject oPlatform in (System.Array)oSupportedPlatforms)
				{
					string sMaxVersion = (string)oPlatform.GetPropertyValue("MaxVersion");
					string sMinVersion = (string)oPlatform.GetPropertyValue("MinVersion");
					string sName = (string)oPlatform.GetPropertyValue("Name");
					string sPlatform = (string)oPlatform.GetPropertyValue("Platform");
					m_cSupportedPlatforms.Add(new SMSSupportedPlatform(sMaxVersion,sMinVersion,sName,sPlatform));
				}
			}
		}

		public void Save()
		{
			// Re-reads the instance by key and overwrites every field this class holds, so values
			// changed on the server since Load are replaced; the program name is part of the key
			// and is not written.
			string sPath = "SMS_Program.PackageID=\"" + m_oPackage.PackageID + "\",ProgramName=\"" + SDKHelper.EscapeWMIString(m_sProgramName) + "\"";
			ManagementObject oProgram = m_oProvider.Connection.GetObject(sPath,m_oProvider.Context);
			oProgram.SetPropertyValue("RemovalKey",m_sRemovalKey);
			oProgram.SetPropertyValue("ApplicationHierarchy",ApplicationHierarchy);
			oProgram.SetPropertyValue("CommandLine",CommandLine);
			oProgram.SetPropertyValue("Comment",Comment);
			oProgram.SetPropertyValue("Description",Description);
			oProgram.SetPropertyValue("DeviceFlags",DeviceFlags);
			oProgram.SetPropertyValue("ISVData",ISVData);
			oProgram.SetPropertyValue("ISVDataSize",ISVDataSize);
			oProgram.SetPropertyValue("DiskSpaceReq",DiskSpaceReq);
			oProgram.SetPropertyValue("DriveLetter",DriveLetter);
			oProgram.SetPropertyValue("Duration",Duration);
			oProgram.SetPropertyValue("MSIFilePath", MSIFilePath);
			oProgram.SetPropertyValue("MSIProductID", MSIProductID);
			oProgram.SetPropertyValue("ProgramFlags", ProgramFlags);
			oProgram.SetPropertyValue("Requirements",Requirements);
			oProgram.SetPropertyValue("WorkingDirectory",WorkingDirectory);
			// A missing dependent program is written as an empty string, which Load reads back as
			// null.
			if(DependentProgram == null)
				oProgram.SetPropertyValue("DependentProgram","");
			else
			{
				// Puts two semicolons between the package ID and the name, matching what Load
				// parses.
				string sDependentProgram = DependentProgram.OwnerPackage.PackageID + ";;" + DependentProgram.ProgramName;
				oProgram.SetPropertyValue("DependentProgram",sDependentProgram);
			}
			if(m_cSupportedPlatforms.Count > 0)
			{
				ManagementBaseObject [] oaPlatforms = new ManagementBaseObject[m_cSupportedPlatforms.Count];
				for(int i=0;i<m_cSupportedPlatforms.Count;i++)
				{
					SMSSupportedPlatform oSupportedPlatform = m_cSupportedPlatforms[i];
					// Each platform becomes a new embedded SMS_OS_Details object, and the
					// collection's order is kept.
					ManagementBaseObject oPlatform = m_oProvider.Connection.CreateInstance("SMS_OS_Details");
					oPlatform.SetPropertyValue("MaxVersion",oSupportedPlatform.MaxVersion);
					oPlatform.SetPropertyValue("MinVersion",oSupportedPlatform.MinVersion);
					oPlatform.SetPropertyValue("Name",oSupportedPlatform.Name);
					oPlatform.SetPropertyValue("Platform",oSupportedPlatform.Platform);
					oaPlatforms[i] = oPlatform;
				}
				oProgram.SetPropertyValue("SupportedOperatingSystems",oaPlatforms);
			}
			else
				oProgram.SetPropertyValue("SupportedOperatingSystems",null);
			oProgram.Put(new PutOptions(m_oProvider.Context));
		}

		public void Delete()
		{
			// Deletes by the same key path that Save uses, built from the owning package and the
			// program name.
			string sPath = "SMS_Program.PackageID=\"" + m_oPackage.PackageID + "\",ProgramName=\"" + SDKHelper.EscapeWMIString(m_sProgramName) + "\"";
			m_oProvider.Connection.DeleteObject(sPath,m_oProvider.Context);
		}
		#endregion
	}
}

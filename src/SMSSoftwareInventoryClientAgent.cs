/*
 * Loads and stores the software inventory agent's settings: its enabled flag, its schedule, its
 * report options and two lists of file rules. Each rule list is kept in the configuration as
 * several parallel multi-string values, one per rule attribute, and the entries at index i across
 * them form one rule. RefreshSettings zips these values into typed objects, and SaveSettings
 * unzips them back in the same order. The two collection objects are created once and only cleared
 * and refilled, so references that callers hold stay current after a refresh. The conversion rules
 * object is built from the site's provider after the first refresh.
 */
namespace Microsoft.SystemsManagementServer.Automation
{
	using System.Management;
	using System.Collections;

	public class SMSSoftwareInventoryClientAgent
	{
		private const string				c_sSCIAgentName					= "Software Inventory Agent";

		/// <summary>
		/// Masks tested against "Report Options". The file mask has two bits, so a stored value
		/// with either bit set reads ReportFileDetails as true.
		/// </summary>
		private const int					REPORTDETAILS_FILE				= 6;	// 0x6
		private const int					REPORTDETAILS_PRODUCT			= 1;	// 0x1

		public bool							Enabled;
		public bool							ReportFileDetails;
		public bool							ReportProductDetails;
		public SMSScheduleToken				InventorySchedule;

		/// <summary>
		/// Returns the same collection instance for the agent's lifetime; SaveSettings writes
		/// whatever it holds.
		/// </summary>
		public SMSInventoriedFileTypeCollection	InventoriedFileTypes
		{
			get	{	return m_cInventoriedFileTypes;	}
		}

		public SMSCollectedFileTypeCollection	CollectedFileTypes
		{
			get	{	return m_cCollectedFileTypes;	}
		}

		public SMSSoftwareConversionRules InventoryNames
		{
			get { return m_oConversionRules; }
		}		
		
		private SMSSiteSettings				m_oSiteSettings					= null;
		private SMSInventoriedFileTypeCollection	m_cInventoriedFileTypes			= new SMSInventoriedFileTypeCollection();
		private SMSCollectedFileTypeCollection	m_cCollectedFileTypes			= new SMSCollectedFileTypeCollection();
		/// <summary>
		/// Stays null until the constructor's last line, so it is still null while the first
		/// RefreshSettings runs.
		/// </summary>
		private SMSSoftwareConversionRules	m_oConversionRules				= null;

		internal SMSSoftwareInventoryClientAgent(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings		= oSiteSettings;
			RefreshSettings();
			m_oConversionRules	= new SMSSoftwareConversionRules(m_oSiteSettings.Provider);
		}

		public void RefreshSettings()
		{
			ManagementObject oSCIObject	= m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);

			//	Load base settings
			Enabled					= (uint)oSCIObject.GetPropertyValue("Flags") == 1;

			//	Load schedule token

			string	sValue			= (string)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Inventory Schedule").GetPropertyValue("Value2");

			// An empty string maps to a null schedule, matching SaveSettings, which writes null as
			// "".
			if (sValue == "")
				InventorySchedule = null;
			else
				InventorySchedule = SMSScheduleToken.ReadFromTokenString(sValue);

			uint		uiValue				= (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIObject,"Report Options").GetPropertyValue("Value");
			
			// Example: a stored 7 sets both flags, and saving then writes 6|1 = 7. A stored 2 also
			// reads file details as true, and the next save writes 6.
			ReportFileDetails	= (REPORTDETAILS_FILE & uiValue) != 0;
			ReportProductDetails= (REPORTDETAILS_PRODUCT & uiValue) != 0;

			// The five lists are parallel. The loop below walks saTypes and indexes the others
			// with the same i, so each must have at least as many entries as saTypes or
			// IndexOutOfRangeException is thrown.
			string	[]saTypes	= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Inventoriable Types");
			string	[]saPaths	= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Path");
			string	[]saSubDirs	= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Subdirectories");
			string	[]saExcl	= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Exclude");
			string	[]saExclWindir	= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Exclude Windir and Subfolders");

			// Cleared before refilling, so a refresh replaces the rules in the same collection
			// instance rather than appending to them.
			m_cInventoriedFileTypes.Clear();
			// Flags are compared after ToUpper, so "true" and "TRUE" both read as true and
			// anything else reads as false.
			for(int i = 0; i <= saTypes.GetUpperBound(0); i++)
				m_cInventoriedFileTypes.Add(new SMSInventoriedFileType(saTypes[i],saPaths[i],saSubDirs[i].ToUpper() == "TRUE" ? true : false,saExcl[i].ToUpper() == "TRUE" ? true : false,saExclWindir[i].ToUpper() == "TRUE" ? true : false));

			string	[]saFiles		= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Collectable Files");
			string	[]saFilePaths	= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Collectable File Path");
			string	[]saFileSubDirs	= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Collectable File Subdirectories");
			string	[]saFileExcl	= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Collectable File Exclude");
			string	[]saFileMaxSizes	= m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIObject,"Collectable File Max Size");

			m_cCollectedFileTypes.Clear();
			// Each max size string must parse through Convert.ToInt32. Otherwise a FormatException
			// stops the refresh with this collection only partly refilled.
			for(int i = 0; i <= saFiles.GetUpperBound(0); i++)
				m_cCollectedFileTypes.Add(new SMSCollectedFileType(saFiles[i],saFilePaths[i],saFileSubDirs[i].ToUpper() == "TRUE" ? true : false,saFileExcl[i].ToUpper() == "TRUE" ? true : false,System.Convert.ToInt32(saFileMaxSizes[i])));
		}

		public void SaveSettings()
		{
			ManagementObject oSCIObject	= m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);

			//	Save base settings properties
			oSCIObject.SetPropertyValue("Flags",(uint)(Enabled ? 1 : 0));

			//	Save schedule token.

			string sValue = "";
			if (InventorySchedule != null)
				sValue = InventorySchedule.GetTokenString();
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Inventory Schedule",1,"REG_SZ",sValue);


			// Writes the full masks, so ReportFileDetails alone is stored as 6.
			int		iValue		= (ReportFileDetails ? REPORTDETAILS_FILE : 0) | (ReportProductDetails ? REPORTDETAILS_PRODUCT : 0);
			m_oSiteSettings.SetEmbeddedProperty(oSCIObject,"Report Options",iValue,"REG_DWORD","");

			// One list per stored attribute, each filled in the collection's order so that index i
			// across all five describes one rule.
			ArrayList	alNames		= new ArrayList();
			ArrayList	alPaths		= new ArrayList();
			ArrayList	alSubDirs	= new ArrayList();
			ArrayList	alExclude	= new ArrayList();
			ArrayList	alOption	= new ArrayList();

			foreach(SMSInventoriedFileType oType in m_cInventoriedFileTypes)
			{
				alNames.Add(oType.Name);
				alPaths.Add(oType.Path);
				// Writes "TRUE" or "FALSE", which RefreshSettings reads back without regard to
				// case.
				alSubDirs.Add(oType.IncludeSubDirectories ? "TRUE" : "FALSE");
				alExclude.Add(oType.ExcludeEncryptedAndCompressedFiles ? "TRUE" : "FALSE");
				alOption.Add(oType.ExcludeFilesInWindowsDirectory ? "TRUE" : "FALSE");
			}
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Inventoriable Types",alNames);
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Path",alPaths);
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Subdirectories",alSubDirs);
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Exclude",alExclude);
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Exclude Windir and Subfolders",alOption);

			// Fresh lists, so the collected file values are not appended after the inventoried
			// ones.
			alNames		= new ArrayList();
			alPaths		= new ArrayList();
			alSubDirs	= new ArrayList();
			alExclude	= new ArrayList();
			alOption	= new ArrayList();
			
			foreach(SMSCollectedFileType oType in m_cCollectedFileTypes)
			{
				alNames.Add(oType.Name);
				alPaths.Add(oType.Path);
				alSubDirs.Add(oType.IncludeSubDirectories ? "TRUE" : "FALSE");
				alExclude.Add(oType.ExcludeEncryptedAndCompressedFiles ? "TRUE" : "FALSE");
				// MaxSize is stored as decimal text, which RefreshSettings parses back with
				// Convert.ToInt32.
				alOption.Add(oType.MaxSize.ToString());
			}
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Collectable Files",alNames);
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Collectable File Path",alPaths);
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Collectable File Subdirectories",alSubDirs);
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Collectable File Exclude",alExclude);
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIObject,"Collectable File Max Size",alOption);
			
			//	And write the settings back to SCI
			oSCIObject.Put(new PutOptions(m_oSiteSettings.Context));
			// Put sends the edited object through the site settings' context; AutoCommit is called
			// only after that.
			m_oSiteSettings.AutoCommit();
		}
	}

	/// <summary>
	/// One inventoried file rule, holding only public fields; it does not check their values.
	/// </summary>
	public class SMSInventoriedFileType
	{
		public string	Name;
		public string	Path;
		public bool		IncludeSubDirectories;
		public bool		ExcludeEncryptedAndCompressedFiles;
		public bool		ExcludeFilesInWindowsDirectory;

		/// <summary>
		/// The getter reports true only when Path is exactly "*"; setting true makes Path "*",
		/// and setting false leaves Path as it is.
		/// </summary>
		public bool		InventoryAllClientHardDisks
		{
			get	{	return Path == "*";	}
			set {	if (value) Path = "*"; }
		}

		public SMSInventoriedFileType(string sName,string sPath,bool bIncludeSubDirectories,bool bExcludeEncryptedAndCompressedFiles,bool bExcludeFilesInWindowsDirectory)
		{
			Name							= sName;
			Path							= sPath;
			IncludeSubDirectories			= bIncludeSubDirectories;
			ExcludeEncryptedAndCompressedFiles = bExcludeEncryptedAndCompressedFiles;
			ExcludeFilesInWindowsDirectory	= bExcludeFilesInWindowsDirectory;
		}
	}

	/// <summary>
	/// Wraps an ArrayList. The constructor is internal, so callers use the instance owned by the
	/// agent.
	/// </summary>
	public class SMSInventoriedFileTypeCollection : IEnumerable
	{
		private ArrayList		m_alItems			= new ArrayList();

		internal SMSInventoriedFileTypeCollection()
		{
		}

		public int Count
		{
			get	{	return m_alItems.Count;	}
		}

		public void Clear()									{	m_alItems.Clear();			}
		public void Add(SMSInventoriedFileType oItem)			{	m_alItems.Add(oItem);		}
		/// <summary>
		/// Takes the item before the index, the reverse of ArrayList.Insert's argument order.
		/// </summary>
		public void Insert(SMSInventoriedFileType oItem,int iIndex)	{	m_alItems.Insert(iIndex,oItem);	}
		public void Remove(SMSInventoriedFileType oItem)		{	m_alItems.Remove(oItem);		}
		public void RemoveAt(int iIndex)				{	m_alItems.RemoveAt(iIndex);	}
		
		/// <summary>
		/// Get-only, but the items are objects with public fields, so changing a returned item
		/// changes what SaveSettings writes.
		/// </summary>
		public SMSInventoriedFileType this[int iIndex]
		{
			get	{	return (SMSInventoriedFileType)m_alItems[iIndex];	}
		}
		
		public IEnumerator GetEnumerator()			{	return m_alItems.GetEnumerator();	}
	}

	/// <summary>
	/// Like SMSInventoriedFileType, except that its last attribute is a maximum size instead of the
	/// Windows-directory switch.
	/// </summary>
	public class SMSCollectedFileType
	{
		public string	Name;
		public string	Path;
		public bool		IncludeSubDirectories;
		public bool		ExcludeEncryptedAndCompressedFiles;
		public int		MaxSize;

		public bool		InventoryAllClientHardDisks
		{
			get	{	return Path == "*";	}
			set {	if (value) Path = "*"; }
		}

		public SMSCollectedFileType(string sName,string sPath,bool bIncludeSubDirectories,bool bExcludeEncryptedAndCompressedFiles,int iMaxSize)
		{
			Name							= sName;
			Path							= sPath;
			IncludeSubDirectories			= bIncludeSubDirectories;
			ExcludeEncryptedAndCompressedFiles = bExcludeEncryptedAndCompressedFiles;
			MaxSize							= iMaxSize;
		}
	}

	/// <summary>
	/// Same wrapper shape as SMSInventoriedFileTypeCollection, typed for collected file rules.
	/// </summary>
	public class SMSCollectedFileTypeCollection : IEnumerable
	{
		private ArrayList		m_alItems			= new ArrayList();

		internal SMSCollectedFileTypeCollection()
		{
		}

		public int Count
		{
			get	{	return m_alItems.Count;	}
		}

		public void Clear()									{	m_alItems.Clear();			}
		public void Add(SMSCollectedFileType oItem)				{	m_alItems.Add(oItem);		}
		public void Insert(SMSCollectedFileType oItem,int iIndex)	{	m_alItems.Insert(iIndex,oItem);		}
		public void Remove(SMSCollectedFileType oItem)			{	m_alItems.Remove(oItem);		}
		public void RemoveAt(int iIndex)					{	m_alItems.RemoveAt(iIndex);	}
		
		public SMSCollectedFileType this[int iIndex]
		{
			get	{	return (SMSCollectedFileType)m_alItems[iIndex];	}
		}
		
		public IEnumerator GetEnumerator()			{	return m_alItems.GetEnumerator();	}
	}
}

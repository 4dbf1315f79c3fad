/*
 * Wraps the site's SMS_Advertisement WMI class so advertisements can be created, fetched, listed,
 * edited, saved and deleted as plain objects. SMSAdvertisements is the entry point, and every
 * advertisement it hands out shares one SMSProvider, whose Connection and Context carry each WMI
 * call. Loading copies WMI properties into public fields, and Save copies them back onto a freshly
 * fetched instance. Schedule and time-window settings are lazy properties, read either at
 * construction or on first access. The convenience properties at the end only flip bits inside
 * AdvertFlags and RemoteClientFlags, so nothing reaches the site until Save is called.
 */
namespace Microsoft.SystemsManagementServer.Automation
{
    using System;
    using System.Management;
    using System.Collections;

    /// <summary>
    /// Enumerates the collection of advertisements of a System Management Server 2003 site.
    /// </summary>
    public class SMSAdvertisements : System.Collections.IEnumerable
    {
        /// <summary>
        /// Shared provider passed on to every advertisement this collection creates, fetches or
        /// enumerates.
        /// </summary>
        private SMSProvider m_oProvider = null;

        internal SMSAdvertisements(SMSProvider oProvider)
        {
            m_oProvider = oProvider;
        }

        /// <summary>
        /// Let you create an advertisement instance on the SMS_Advertisement class and populates its properties.
        /// </summary>
        public SMSAdvertisement Create(String sAdvertisementName, SMSCollection oCollection, SMSProgram oProgram)
        {
            // The constructor writes the new instance to the site immediately, so the returned
            // object already has a server-assigned AdvertisementID.
            return new SMSAdvertisement(m_oProvider, sAdvertisementName, oCollection, oProgram);
        }

        /// <summary>
        /// Retrieves the advertisement instance based on its Advertisement ID and populates its properties.
        /// </summary>
        public SMSAdvertisement Get(string sAdvertisementID)
        {
            // Key path built from the ID, for example
            // SMS_Advertisement.AdvertisementID="ABC00001"; the advertisement's own Save and
            // Delete address the instance the same way.
            string sPath = "SMS_Advertisement.AdvertisementID=\"" + sAdvertisementID + "\"";
            ManagementObject oAdvert = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);

            // Passing true loads the schedule and time-window properties straight from this
            // fetched instance, so no second fetch happens later.
            return new SMSAdvertisement(m_oProvider, oAdvert, true);
        }

        /// <summary>
        /// Delete the advertisement instance from SMS_Advertisement class.
        /// </summary>
        public void Delete(SMSAdvertisement oAdvert)
        {
            // Removal goes through the advertisement itself, which deletes by its stored ID rather
            // than by any object held here.
            oAdvert.Delete();
        }

        /// <summary>
        /// Retrieves an array of available advertisements, disregarding their assigned schedules.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Every advertisement is materialised before the enumerator is returned, so the
            // enumeration is a snapshot taken at the call.
            ArrayList alAdverts = new ArrayList();
            ManagementObjectCollection oAdvertsQuery = m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_Advertisement");

            // Each advertisement's Load also looks up its package program and collection, so
            // enumerating N advertisements issues further calls per item; lazy properties are left
            // unloaded here.
            foreach (ManagementObject oAdvert in oAdvertsQuery)
                alAdverts.Add(new SMSAdvertisement(m_oProvider, oAdvert));

            return alAdverts.GetEnumerator();
        }
    }

    /// <summary>
    /// One advertisement: holds its ID, the provider, editable public fields and lazily loaded
    /// schedule state, and writes them back on Save.
    /// </summary>
    public class SMSAdvertisement
    {
        /// <summary>
        /// AdvertFlags bits used by the convenience properties below; all are below 0x80000000, so
        /// a masked test against them stays positive in an int and the "&gt; 0" checks hold.
        /// </summary>
        private const int AP_RUN_ASAP             = 0x00000020;
        private const int AP_RUN_ON_USER_LOGON    = 0x00000200;
        private const int AP_RUN_ON_USER_LOGOFF   = 0x00000400;
        private const int AP_HIDDEN               = 0x01000000;
        private const int AP_NO_DISPLAY           = 0x02000000;
        private const int AP_ON_SLOWNET           = 0x04000000;
        private const int AP_REPLACE              = 0x08000000;

        /// <summary>
        /// RemoteClientFlags bits; the two setters below clear their group before setting a single
        /// bit, so each group holds exactly one choice after a set.
        /// </summary>
        private const int BIT_BATTERY_POWER       = 0x00000001;
        private const int BIT_RUN_FROM_CD         = 0x00000002;
        private const int BIT_DOWNLOAD_FROM_CD    = 0x00000004; 
        private const int BIT_RUN_FROM_LOCAL_DISPPOINT     = 0x00000008; 
        private const int BIT_DOWNLOAD_FROM_LOCAL_DISPPOINT   = 0x00000010; 
        private const int BIT_DONT_RUN_NO_LOCAL_DISPPOINT     = 0x00000020; 
        private const int BIT_DOWNLOAD_FROM_REMOTE_DISPPOINT  = 0x00000040; 
        private const int BIT_RUN_FROM_REMOTE_DISPPOINT       = 0x00000080; 

        private SMSProvider m_oProvider = null;
        private string m_sAdvertisementID;
        /// <summary>
        /// Created on first read of Security and then reused.
        /// </summary>
        private SMSAdvertisementInstancePermissions m_oSecurity = null;

        // Used for lazy loading of assignment schedules
        private bool m_bLazyPropertiesLoaded = false;

        /// <summary>
        /// Filled by LoadLazyProperties; Save turns its contents back into WMI schedule objects.
        /// </summary>
        private SMSScheduleTokenCollection m_cAssignedSchedules = new SMSScheduleTokenCollection();
        private bool m_bAssignedScheduleEnabled = false;
        private bool m_bAssignedScheduleIsGMT = false;
        private bool m_bExpirationTimeEnabled = false;
        private bool m_bExpirationTimeIsGMT = false;
        private bool m_bPresentTimeEnabled = false;
        private bool m_bPresentTimeIsGMT = false;

        /// <summary>
        /// Plain fields, filled by Load and written unchanged by Save; edits only take effect after
        /// Save.
        /// </summary>
        public string AdvertisementName;
        public SMSProgram Program;
        public SMSCollection Collection;
        public int AdvertFlags;
        public string Comment;
        public int DeviceFlags;
        public DateTime ExpirationTime;
        public string HierarchyPath;
        public bool IncludeSubCollections;
        public DateTime PresentTime;
        public AdvertisementPriorities Priority;
        public int RemoteClientFlags;
        public int TimeFlags;

        public SMSProvider Provider
        {
            get
            {
                return m_oProvider;
            }
        }

        public string AdvertisementID
        {
            get
            {
                return m_sAdvertisementID;
            }
        }

        /// <summary>
        /// Permissions of this instance on the SMS_AdvertPermissionInstance class.
        /// </summary>
        public SMSAdvertisementInstancePermissions Security
        {
            get
            {
                // Built from the current AdvertisementID, so it must not be read before Load has
                // set that ID.
                if (m_oSecurity == null)
                    m_oSecurity = new SMSAdvertisementInstancePermissions(m_oProvider, m_sAdvertisementID);
                return m_oSecurity;
            }
        }

        #region Lazy loaded properties
        public SMSScheduleTokenCollection AssignedSchedules
        {
            get
            {
                // Every lazy getter and setter goes through this check, so only the first one
                // used triggers a fetch.
                EnsureLazyPropertiesLoaded();
                return m_cAssignedSchedules;
            }
        }

        public bool AssignedScheduleEnabled
        {
            get
            {
                EnsureLazyPropertiesLoaded();
                return m_bAssignedScheduleEnabled;
            }
            set { EnsureLazyPropertiesLoaded(); m_bAssignedScheduleEnabled = value; }
        }

        public bool AssignedScheduleIsGMT
        {
            get
            {
                EnsureLazyPropertiesLoaded();
                return m_bAssignedScheduleIsGMT;
            }
            set { EnsureLazyPropertiesLoaded(); m_bAssignedScheduleIsGMT = value; }
        }

        public bool ExpirationTimeEnabled
        {
            get
            {
                EnsureLazyPropertiesLoaded();
                return m_bExpirationTimeEnabled;
            }
            set { EnsureLazyPropertiesLoaded(); m_bExpirationTimeEnabled = value; }
        }

        public bool ExpirationTimeIsGMT
        {
            get
            {
                EnsureLazyPropertiesLoaded();
                return m_bExpirationTimeIsGMT;
            }
            set { EnsureLazyPropertiesLoaded(); m_bExpirationTimeIsGMT = value; }
        }

        public bool PresentTimeEnabled
        {
            get
            {
                EnsureLazyPropertiesLoaded();
                return m_bPresentTimeEnabled;
            }
            set { EnsureLazyPropertiesLoaded(); m_bPresentTimeEnabled = value; }
        }

        public bool PresentTimeIsGMT
        {
            get
            {
                EnsureLazyPropertiesLoaded();
                return m_bPresentTimeIsGMT;
            }
            set { EnsureLazyPropertiesLoaded(); m_bPresentTimeIsGMT = value; }
        }


        #endregion

        // Creation mode constructor
        internal SMSAdvertisement(SMSProvider oProvider, string sAdvertName, SMSCollection oCollection, SMSProgram oProgram)
        {
            // Creation has three steps: build the instance, Put it, then re-fetch it by the
            // returned relative path so Load can read the values the site filled in, including the
            // AdvertisementID.
            m_oProvider = oProvider;

            // Create a new advertisement object
            ManagementObject oAdvert = m_oProvider.Connection.CreateInstance("SMS_Advertisement");
            oAdvert.SetPropertyValue("AdvertisementName", sAdvertName);
            oAdvert.SetPropertyValue("CollectionID", oCollection.CollectionID);            
            oAdvert.SetPropertyValue("PackageID", oProgram.OwnerPackage.PackageID);
            oAdvert.SetPropertyValue("ProgramName", oProgram.ProgramName);
            // New advertisements start with flags 0x08 | 0x20 = 0x28; traced through the
            // properties below, WhenLocalDPAvailable reads RunFromDistributionPoint and
            // WhenRemoteDPAvailable reads DoNotRun, since neither 0x40 nor 0x80 is set.
            oAdvert.SetPropertyValue("RemoteClientFlags", (uint) (BIT_DONT_RUN_NO_LOCAL_DISPPOINT | BIT_RUN_FROM_LOCAL_DISPPOINT));

            // Save the object to finish creation
            string sPath = oAdvert.Put(new PutOptions(m_oProvider.Context)).RelativePath;
            
            // And fetch it again to populate the object
            oAdvert = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);
            // The re-fetched instance is complete, so the lazy properties are loaded now as well.
            Load(oAdvert, true);
        }

        // Used by SMSAdvertisements.Get() - lazy loaded properties are loaded when requested
        internal SMSAdvertisement(SMSProvider oProvider, ManagementObject oAdvert, bool bHasLazyProperties)
        {
            m_oProvider = oProvider;
            // bHasLazyProperties tells Load whether this ManagementObject can supply the schedule
            // properties; when it is false they are fetched by ID on first access.
            Load(oAdvert, bHasLazyProperties);
        }

        // Used by SMSAdvertisements.GetEnumerator() - just-in-time access to lazy loaded properties
        internal SMSAdvertisement(SMSProvider oProvider, ManagementObject oAdvert) : this (oProvider, oAdvert, false)
        {
        }

        #region Private Lazy loading methods

        /// <summary>
        /// Copies the six schedule and time-window flags and rebuilds the schedule list, then marks
        /// the lazy state as loaded so EnsureLazyPropertiesLoaded stops fetching.
        /// </summary>
        private void LoadLazyProperties(ManagementObject oAdvert)
        {
            m_bAssignedScheduleEnabled = (bool) oAdvert.GetPropertyValue ("AssignedScheduleEnabled");
            m_bAssignedScheduleIsGMT = (bool) oAdvert.GetPropertyValue ("AssignedScheduleIsGMT");
            m_bExpirationTimeEnabled = (bool) oAdvert.GetPropertyValue ("ExpirationTimeEnabled");
            m_bExpirationTimeIsGMT = (bool) oAdvert.GetPropertyValue ("ExpirationTimeIsGMT");
            m_bPresentTimeEnabled = (bool) oAdvert.GetPropertyValue ("PresentTimeEnabled");
            m_bPresentTimeIsGMT = (bool) oAdvert.GetPropertyValue ("PresentTimeIsGMT");

            // Cleared first so that loading again replaces the tokens instead of appending
            // duplicates.
            m_cAssignedSchedules.Clear();
            Object oScheduleArray = oAdvert.GetPropertyValue ("AssignedSchedule");
            // A null AssignedSchedule leaves the collection empty; each embedded WMI object
            // becomes one SMSScheduleToken, in array order.
            if (oScheduleArray != null)
            {
                foreach (System.Management.ManagementBaseObject oSchedule in (Array) oScheduleArray)
                    m_cAssignedSchedules.Add(SMSScheduleToken.ReadFromWMIToken(oSchedule));
            }
            m_bLazyPropertiesLoaded = true;
        }

        private void EnsureLazyPropertiesLoaded()
        {
            // Fetches the full instance by key path only while nothing has been loaded;
            // LoadLazyProperties then sets the flag, so one fetch serves all later reads.
            if (!m_bLazyPropertiesLoaded)
            {
                string sPath = "SMS_Advertisement.AdvertisementID=\"" + m_sAdvertisementID + "\"";
                ManagementObject oAdvert = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);
                LoadLazyProperties(oAdvert);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Populates the properties of an advertisement instance from the SMS_Advertisement class. The advertisement must already been created.
        /// <param name="oAdvert">ManagementObject to load the properties from.</param>
        /// <param name="bHasLazyProperties">Whether the object has the lazy-loaded properties (assigned schedules, etc.)</param>
        /// </summary>
        private void Load(ManagementObject oAdvert, bool bHasLazyProperties)
        {
            // The ID is read first because Security, lazy loading, Save and Delete all address the
            // instance through it.
            m_sAdvertisementID = (string) oAdvert.GetPropertyValue("AdvertisementID");
            
            string sPackageID = (string) oAdvert.GetPropertyValue("PackageID");
            string sProgramName = (string) oAdvert.GetPropertyValue ("ProgramName");
            string sCollectionID = (string) oAdvert.GetPropertyValue ("CollectionID");

            // Program and Collection are resolved into live objects through the provider, which
            // costs one lookup per package, program and collection on every Load.
            Program = m_oProvider.Packages.Get(sPackageID).Programs.Get(sProgramName);
            Collection = m_oProvider.Collections.Get(sCollectionID);
            // Convert.ToInt32 turns the unsigned WMI integers into the int fields that the flag
            // properties mask.
            AdvertFlags = Convert.ToInt32 (oAdvert.GetPropertyValue ("AdvertFlags"));

            AdvertisementName = (string) oAdvert.GetPropertyValue ("AdvertisementName");
            Comment = (string) oAdvert.GetPropertyValue ("Comment");
            DeviceFlags = Convert.ToInt32 (oAdvert.GetPropertyValue ("DeviceFlags"));
            // The site's time strings are turned into DateTime by SDKHelper, and Save converts
            // them back the same way.
            ExpirationTime = SDKHelper.ConvertSMSTimeToDateTime ((string) oAdvert.GetPropertyValue ("ExpirationTime"));
            HierarchyPath = (string) oAdvert.GetPropertyValue ("HierarchyPath");
            IncludeSubCollections = (bool) oAdvert.GetPropertyValue ("IncludeSubCollection");
            PresentTime = SDKHelper.ConvertSMSTimeToDateTime ((string) oAdvert.GetPropertyValue ("PresentTime"));
            RemoteClientFlags = Convert.ToInt32 (oAdvert.GetPropertyValue ("RemoteClientFlags"));
            TimeFlags = Convert.ToInt32 (oAdvert.GetPropertyValue ("TimeFlags"));

            // WMI priority codes 1, 2 and 3 map to High, Normal and Low.
            switch ((uint) oAdvert.GetPropertyValue("Priority"))
            {
                case 1: Priority = AdvertisementPriorities.High; break;
                case 2: Priority = AdvertisementPriorities.Normal; break;
                case 3: Priority = AdvertisementPriorities.Low; break;
            }

            // Load other properties
            if (bHasLazyProperties)
                LoadLazyProperties(oAdvert);
        }

        #endregion

        /// <summary>
        /// Commits new advertisement's settings to the SMS_Advertisement class.
        /// </summary>
        public void Save()
        {
            // Save re-fetches the current instance rather than keeping one, so every listed
            // property is overwritten with this object's values.
            string sPath = "SMS_Advertisement.AdvertisementID=\"" + m_sAdvertisementID + "\"";
            ManagementObject oAdvert = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);

            // Reading the lazy properties here loads them first if they were never read, so the
            // values written are always defined.
            oAdvert.SetPropertyValue ("AdvertFlags", AdvertFlags);
            oAdvert.SetPropertyValue ("AdvertisementName", AdvertisementName);
            oAdvert.SetPropertyValue ("AssignedScheduleEnabled", AssignedScheduleEnabled);
            oAdvert.SetPropertyValue ("AssignedScheduleIsGMT", AssignedScheduleIsGMT);
            oAdvert.SetPropertyValue ("Comment", Comment);
            oAdvert.SetPropertyValue ("DeviceFlags", DeviceFlags);
            oAdvert.SetPropertyValue ("ExpirationTime", SDKHelper.ConvertDateTimeToSMSTime (ExpirationTime));
            oAdvert.SetPropertyValue ("ExpirationTimeEnabled", ExpirationTimeEnabled);
            oAdvert.SetPropertyValue ("ExpirationTimeIsGMT", ExpirationTimeIsGMT);
            oAdvert.SetPropertyValue ("HierarchyPath", HierarchyPath);
            oAdvert.SetPropertyValue ("IncludeSubCollection", IncludeSubCollections);
            oAdvert.SetPropertyValue ("PresentTime", SDKHelper.ConvertDateTimeToSMSTime (PresentTime));
            oAdvert.SetPropertyValue ("PresentTimeEnabled", PresentTimeEnabled);
            oAdvert.SetPropertyValue ("PresentTimeIsGMT", PresentTimeIsGMT);
            oAdvert.SetPropertyValue ("RemoteClientFlags", RemoteClientFlags);
            oAdvert.SetPropertyValue ("TimeFlags", TimeFlags);
            oAdvert.SetPropertyValue ("Priority", (uint) Priority);

            // Collection and program are written back as IDs, so replacing the Program or
            // Collection field re-targets the advertisement.
            oAdvert.SetPropertyValue ("CollectionID", Collection.CollectionID);            
            oAdvert.SetPropertyValue ("ProgramName", Program.ProgramName);
            oAdvert.SetPropertyValue ("PackageID", Program.OwnerPackage.PackageID);

            // An empty schedule list clears the property on the site; otherwise each token is
            // converted through the connection into a typed ManagementBaseObject array, for
            // example two tokens filling indices 0 and 1.
            if (this.AssignedSchedules.Count == 0)
                oAdvert.SetPropertyValue ("AssignedSchedule", null);
            else
            {
                Array oSchedules = Array.CreateInstance(typeof(ManagementBaseObject), this.AssignedSchedules.Count);
                int iIndex = 0;
                foreach (SMSScheduleToken oToken in this.AssignedSchedules)
                {
                    oSchedules.SetValue (oToken.GetWMIToken(m_oProvider.Connection), iIndex);
                    iIndex++;
                }
                oAdvert.SetPropertyValue ("AssignedSchedule", oSchedules);
            }

            // Nothing reaches the site until this Put.
            oAdvert.Put (new PutOptions(m_oProvider.Context));
        }

        /// <summary>
        /// Deletes the advertisement instance from the SMS_Advertisement class.
        /// </summary>
        public void Delete()
        {
            // Deletes by key path only, so the fields of this object are left as they are after
            // the call.
            string sPath = "SMS_Advertisement.AdvertisementID=\"" + m_sAdvertisementID + "\"";
            m_oProvider.Connection.DeleteObject(sPath, m_oProvider.Context);
        }

        #region Advertisement convenience flags
            
            // Advertisement Flags
            /// <summary>
            /// Makes advertisements mandatory over slow links.
            /// </summary>
            public bool MandatoryOverSlowLinks
            {
                // Example: AdvertFlags 0x04000020 gives MandatoryOverSlowLinks true and RunASAP
                // true; each setter touches only its own bit.
                get { return ((AdvertFlags & AP_ON_SLOWNET) > 0); }
                set { 
                    if (value)
                        AdvertFlags |= AP_ON_SLOWNET;
                    else
                        AdvertFlags &= ~AP_ON_SLOWNET;
                }
            }

            /// <summary>
            /// Users are allowed to run programs independently by right click - run program option.
            /// </summary>
            public bool AllowUsersToRunIndependent
            {
                // Inverted sense: the property is true while AP_NO_DISPLAY is clear, and setting
                // it to false sets that bit.
                get { return ((AdvertFlags & AP_NO_DISPLAY) == 0); }
                set { 
                    if (!value)
                        AdvertFlags |= AP_NO_DISPLAY;
                    else
                        AdvertFlags &= ~AP_NO_DISPLAY;
                }
            }

            /// <summary>
            /// On recurring advertisement with schedule enabled to occur on a recurring basis, running the advertisement ignoring the default schedule.
            /// </summary>
            public bool RunASAP
            {
                get { return ((AdvertFlags & AP_RUN_ASAP) > 0); }
                set { 
                    if (value)
                        AdvertFlags |= AP_RUN_ASAP;
                    else
                        AdvertFlags &= ~AP_RUN_ASAP;
                }
            }

            /// <summary>
            /// Allows running advertisement after user logs on.
            /// </summary>
            public bool RunOnUserLogon
            {
                get { return ((AdvertFlags & AP_RUN_ON_USER_LOGON) > 0); }
                set { 
                    if (value)
                        AdvertFlags |= AP_RUN_ON_USER_LOGON;
                    else
                        AdvertFlags &= ~AP_RUN_ON_USER_LOGON;
                }
            }

            /// <summary>
            /// Allows running advertisement after user logs off.
            /// </summary>
            public bool RunOnUserLogoff
            {
                get { return ((AdvertFlags & AP_RUN_ON_USER_LOGOFF) > 0); }
                set { 
                    if (value)
                        AdvertFlags |= AP_RUN_ON_USER_LOGOFF;
                    else
                        AdvertFlags &= ~AP_RUN_ON_USER_LOGOFF;
                }
            }

            // Remote Client Flags
            private const int c_LocalDPFlagsMask = ~(BIT_DOWNLOAD_FROM_LOCAL_DISPPOINT | BIT_RUN_FROM_LOCAL_DISPPOINT);
            /// <summary>
            /// Specifies whether a program should be run from local distribution point, or should a copy of the advertisement be downloaded to local hard drive.
            /// </summary>
            public LocalDPOptions WhenLocalDPAvailable
            {
                get { 
                    // The run bit is checked first; if neither local bit is set, the getter
                    // reports DownloadFromDistributionPoint.
                    if ((RemoteClientFlags & BIT_RUN_FROM_LOCAL_DISPPOINT) > 0) 
                        return LocalDPOptions.RunFromDistributionPoint;
                    else
                        return LocalDPOptions.DownloadFromDistributionPoint;
                }
                set { 
                    // Clears both local bits before setting one; example 0x28 set to Download
                    // gives 0x28 & ~0x18 = 0x20, then 0x20 | 0x10 = 0x30.
                    RemoteClientFlags &= c_LocalDPFlagsMask;

                    if (value == LocalDPOptions.RunFromDistributionPoint)
                        RemoteClientFlags |= BIT_RUN_FROM_LOCAL_DISPPOINT;
                    else
                        RemoteClientFlags |= BIT_DOWNLOAD_FROM_LOCAL_DISPPOINT;
                }
            }

            /// <summary>
            /// This mask also clears BIT_DONT_RUN_NO_LOCAL_DISPPOINT, so the remote choices run,
            /// download and do-not-run are mutually exclusive after a set.
            /// </summary>
            private const int c_RemoteDPFlagsMask = ~(BIT_DONT_RUN_NO_LOCAL_DISPPOINT | BIT_DOWNLOAD_FROM_REMOTE_DISPPOINT | BIT_RUN_FROM_REMOTE_DISPPOINT);
            /// <summary>
            /// Specifies whether a program should be run from local remote distribution point, should a copy of the advertisement be downloaded to local hard drive, or should the clients do not run the program at all.
            /// </summary>
            public RemoteDPOptions WhenRemoteDPAvailable
            {
                get { 
                    // Run is checked before download; any value with neither bit set reads as
                    // DoNotRun, whether or not the do-not-run bit itself is set.
                    if ((RemoteClientFlags & BIT_RUN_FROM_REMOTE_DISPPOINT) > 0) 
                        return RemoteDPOptions.RunFromDistributionPoint;
                    else if ((RemoteClientFlags & BIT_DOWNLOAD_FROM_REMOTE_DISPPOINT) > 0) 
                        return RemoteDPOptions.DownloadFromDistributionPoint;
                    else
                        return RemoteDPOptions.DoNotRun;
                }
                set { 
                    // Example: 0x28 set to RunFromDistributionPoint gives 0x28 & ~0xE0 = 0x08,
                    // then 0x08 | 0x80 = 0x88.
                    RemoteClientFlags &= c_RemoteDPFlagsMask;

                    switch (value)
                    {
                        case RemoteDPOptions.RunFromDistributionPoint: RemoteClientFlags |= BIT_RUN_FROM_REMOTE_DISPPOINT; break;
                        case RemoteDPOptions.DownloadFromDistributionPoint: RemoteClientFlags |= BIT_DOWNLOAD_FROM_REMOTE_DISPPOINT; break;
                        case RemoteDPOptions.DoNotRun: RemoteClientFlags |= BIT_DONT_RUN_NO_LOCAL_DISPPOINT; break;
                    }
                }
            }
        #endregion
    }
}

//*****************************************************************************
// Description:
//  This file contains the class definition to manipulate SMS collection objects.
//*****************************************************************************
using System;
using System.Collections;
using System.Management;


namespace Microsoft.SystemsManagementServer.Automation 
{
	// ****************************************************************************
	// *** SMSCollection Class
	// ****************************************************************************
	public class SMSCollection
	{
		// private data members
		private SMSProvider m_oProvider					= null;					// provider object
        /// <summary>
        /// Empty until Load copies CollectionID from the WMI object; Save, Delete, the child and
        /// parent methods, Members and EnsureLazyPropertiesLoaded all build their WMI paths or
        /// queries from this value.
        /// </summary>
        private string m_sCollectionID                  = "";                   // will contain SMS's generated ID for the collection once saved
		/// <summary>
		/// Created on the first read of Security from the provider and the collection ID at that
		/// moment, then cached and never rebuilt.
		/// </summary>
		private SMSCollectionInstancePermissions m_oSecurity = null;			// permissions given to collection object				
		/// <summary>
		/// RefreshType and CollectionRules check this flag and fetch the full instance from WMI on
		/// first access while it is false.
		/// </summary>
		private bool m_bLazyPropertiesLoaded			= false;				// tells weather or not lazy properties have been loaded
		private string m_sMemberClassName;										// class name of the collection members
		private DateTime m_dtLastChangeTime;
		private DateTime m_dtLastMemberChangeTime;
		private DateTime m_dtLastRefreshTime;
		private bool m_bOwnedByThisSite;
		/// <summary>
		/// Starts as Manual and holds the decoded RefreshType once LoadLazyProperties has run; Load
		/// also forces it to Manual whenever the instance has no schedule.
		/// </summary>
		private CollectionRefreshTypes m_eRefreshType	= CollectionRefreshTypes.Manual;
		/// <summary>
		/// Created once and refilled in place by LoadLazyProperties, so a reference taken from
		/// CollectionRules stays the same object across reloads while its contents are replaced.
		/// </summary>
		private SMSCollectionRuleCollection m_cCollectionRules = new SMSCollectionRuleCollection();

		// public data members
		public string Comment;
		public string Name;
		/// <summary>
		/// Null means no schedule; Save then writes RefreshType 1 and clears the stored schedule
		/// whatever RefreshType holds.
		/// </summary>
		public SMSScheduleToken RefreshSchedule;

		public SMSProvider Provider
		{
			get { return m_oProvider;}
		}

        public string CollectionID
        {
            get { return m_sCollectionID; }
        }

		public string MemberClassName
		{
			get { return m_sMemberClassName; }
		}

		public DateTime LastChangeTime
		{
			get { return m_dtLastChangeTime; }
		}

		public DateTime LastMemberChangeTime
		{
			get { return m_dtLastMemberChangeTime; }
		}

		public DateTime LastRefreshTime
		{
			get { return m_dtLastRefreshTime; }
		}

		public bool OwnedByThisSite
		{
			get { return m_bOwnedByThisSite; }
		}

		public SMSCollectionInstancePermissions Security
		{
			get 
			{ 
				if (m_oSecurity == null)
					m_oSecurity = new SMSCollectionInstancePermissions(m_oProvider, m_sCollectionID);
			
				return m_oSecurity;
			}
		}

		public CollectionRefreshTypes RefreshType
		{
			get
			{
				// The first read can cost a WMI round trip, because the refresh type and the rule
				// list are loaded together.
				EnsureLazyPropertiesLoaded();
				return m_eRefreshType;
			}
			// Only stored locally; Save turns Manual into 1 and any other value into 2, and writes
			// it from here only when RefreshSchedule is not null.
			set { EnsureLazyPropertiesLoaded(); m_eRefreshType = value; }
		}

		public SMSCollectionRuleCollection CollectionRules
		{
			get
			{
				EnsureLazyPropertiesLoaded();
				return m_cCollectionRules;
			}
		}

		#region Constructor
		// ***********************************************************
		// *** constructor to create a new collection object
		// ***********************************************************
		internal SMSCollection(SMSProvider oProvider, string sCollectionName)
		{
			m_oProvider = oProvider;

			ManagementObject oNewCollection = m_oProvider.Connection.CreateInstance("SMS_Collection");
			oNewCollection.SetPropertyValue("Name", sCollectionName);
			oNewCollection.SetPropertyValue("OwnedByThisSite", true);
			// Put returns the path of the new instance; the local object lacks values the provider
			// fills in, such as the generated CollectionID, so it is fetched again by that path
			// before Load.
			string sRelativePath = oNewCollection.Put(new PutOptions(m_oProvider.Context)).RelativePath;
			oNewCollection = m_oProvider.Connection.GetObject(sRelativePath, m_oProvider.Context);
			// Passing true loads the rules and refresh type now, so no second fetch happens on
			// first access.
			Load(oNewCollection, true);
		}

		// ***********************************************************
		// *** constructor to create an existing collection object
		// ***********************************************************
		internal SMSCollection(SMSProvider oProvider, ManagementObject oCollection, bool bHasLazyProperties)
		{
			m_oProvider = oProvider;						// handle to our provider
			// bHasLazyProperties says whether oCollection already carries RefreshType and
			// CollectionRules; when false they are fetched on demand.
			Load(oCollection, bHasLazyProperties);			// load the collection data
		}

		/// <summary>
		/// Used for instances returned by queries, such as ChildCollections, which are treated as
		/// lacking lazy properties.
		/// </summary>
		internal SMSCollection(SMSProvider oProvider, ManagementObject oCollection)
			: this(oProvider, oCollection, false)
		{}
		#endregion Constructor

		#region Load Lazy Properties
		private void LoadLazyProperties(ManagementObject oCollection)
		{
			// RefreshType is read as a uint; 1 maps to Manual and every other value maps to
			// Periodic.
			uint uRefreshType = (uint)oCollection.GetPropertyValue("RefreshType");
			if (uRefreshType == 1)
				m_eRefreshType = CollectionRefreshTypes.Manual;
			else
				m_eRefreshType = CollectionRefreshTypes.Periodic;

			// Clearing first keeps a reload from appending the stored rules a second time.
			m_cCollectionRules.Clear();

			object oRules = oCollection.GetPropertyValue("CollectionRules");
			// A collection without rules returns null here, which leaves the list empty.
			if (oRules != null)
			{
				// Each entry is an embedded object; the branch is picked by its WMI class name,
				// and entries of any other class are skipped.
				foreach (ManagementBaseObject oRule in (Array)oRules)
				{
					if (oRule.ClassPath.ClassName == "SMS_CollectionRuleQuery")
					{
						string sLimitToCollectionID = (string)oRule.GetPropertyValue("LimitToCollectionID");
						string sRuleName = (string)oRule.GetPropertyValue("RuleName");
						string sQueryExpression = (string)oRule.GetPropertyValue("QueryExpression");
						int iQueryID = Convert.ToInt32(oRule.GetPropertyValue("QueryID"));
						m_cCollectionRules.Add(new SMSCollectionRuleQuery(sLimitToCollectionID, sQueryExpression, iQueryID, sRuleName));
					}
					else if (oRule.ClassPath.ClassName == "SMS_CollectionRuleDirect")
					{
						string sResourceClassName = (string)oRule.GetPropertyValue("ResourceClassName");
						string sRuleName = (string)oRule.GetPropertyValue("RuleName");
						int iResourceID = Convert.ToInt32(oRule.GetPropertyValue("ResourceID"));
						m_cCollectionRules.Add(new SMSCollectionRuleDirect(sResourceClassName, iResourceID, sRuleName));
					}
				}
			}

			// Set only after every rule is parsed, so an exception while reading leaves the flag
			// false and the next access tries again.
			m_bLazyPropertiesLoaded = true;
		}
		#endregion
		
		#region EnsureLazyPropertiesLoaded
		private void EnsureLazyPropertiesLoaded()
		{
			if (!m_bLazyPropertiesLoaded)
			{
                // Builds a key path such as SMS_Collection.CollectionID="ABC00010" to fetch the
                // complete instance.
                string sCollectionPath = "SMS_Collection.CollectionID=\"" + CollectionID + "\"";
				ManagementObject oCollection = m_oProvider.Connection.GetObject(sCollectionPath, m_oProvider.Context);
				LoadLazyProperties(oCollection);
			}
		}
		#endregion
		
		#region Load
		// ***********************************************************
		// *** Load
		// ***********************************************************
		private void Load(ManagementObject oCollection, bool bHasLazyProperties)
		{
			// Load overwrites every eager field from the WMI object, so unsaved edits to Name and
			// Comment are lost.
			m_sCollectionID = (string)oCollection.GetPropertyValue("CollectionID");
			Name = (string)oCollection.GetPropertyValue("Name");
			Comment = (string)oCollection.GetPropertyValue("Comment");
			m_dtLastChangeTime = SDKHelper.ConvertSMSTimeToDateTime((string)oCollection.GetPropertyValue("LastChangeTime"));
			m_dtLastMemberChangeTime = SDKHelper.ConvertSMSTimeToDateTime((string)oCollection.GetPropertyValue("LastMemberChangeTime"));
			m_dtLastRefreshTime = SDKHelper.ConvertSMSTimeToDateTime((string)oCollection.GetPropertyValue("LastRefreshTime"));
			m_bOwnedByThisSite = (bool)oCollection.GetPropertyValue("OwnedByThisSite");
			m_sMemberClassName = (string)oCollection.GetPropertyValue("MemberClassName");

			object oSchedule = oCollection.GetPropertyValue("RefreshSchedule");
			// The schedule arrives as an array of embedded tokens; only the first element is read.
			if (oSchedule != null && oSchedule.GetType().IsArray)
			{
				ManagementBaseObject[] aoSchedules = (ManagementBaseObject[])oSchedule;
				RefreshSchedule = SMSScheduleToken.ReadFromWMIToken(aoSchedules[0]);
			}
			else
			{
				// When bHasLazyProperties is true, LoadLazyProperties runs after this and replaces
				// the value with the stored RefreshType.
				m_eRefreshType = CollectionRefreshTypes.Manual;
				RefreshSchedule = null;
			}

			if (bHasLazyProperties)
				LoadLazyProperties(oCollection);
		}
		#endregion

		#region Save
		// ***********************************************************
		// *** Save - this instance only
		// ***********************************************************
		public void Save()
		{
			// m_eRefreshType is read directly further down, not through the property, so this call
			// is what makes it hold the stored value rather than the Manual default.
			EnsureLazyPropertiesLoaded();

            string sCollectionPath = "SMS_Collection.CollectionID=\"" + m_sCollectionID + "\"";

			// A fresh copy is fetched so that only the properties set below change on Put.
			ManagementObject oCollection = m_oProvider.Connection.GetObject(sCollectionPath, m_oProvider.Context);
			oCollection.SetPropertyValue("Name", Name);
			oCollection.SetPropertyValue("Comment", Comment);

			if (RefreshSchedule == null)
			{
				// The u suffix passes a uint, the same type LoadLazyProperties reads back.
				oCollection.SetPropertyValue("RefreshType", 1u);
				oCollection.SetPropertyValue("RefreshSchedule", null);
			}
			else
			{
				// Written as a one-element array, the shape Load reads from.
				ManagementObject[] aoSchedules = new ManagementObject[1];
				aoSchedules[0] = RefreshSchedule.GetWMIToken(m_oProvider.Connection);
				oCollection.SetPropertyValue("RefreshSchedule", aoSchedules);

				if (m_eRefreshType == CollectionRefreshTypes.Manual)
					oCollection.SetPropertyValue("RefreshType", 1u);
				else
					oCollection.SetPropertyValue("RefreshType", 2u);
			}

			// The stored rule list is replaced as a whole: each local rule becomes a new embedded
			// WMI instance, so two direct rules and one query rule give a three-element array in
			// list order.
			if (CollectionRules.Count > 0)
			{
				Array aoRules = Array.CreateInstance(typeof(ManagementBaseObject), CollectionRules.Count);
				int iIndex = 0;

				foreach (SMSCollectionRule oRule in CollectionRules)
				{
					if (oRule is SMSCollectionRuleDirect)
					{
						SMSCollectionRuleDirect oDirectRule = (SMSCollectionRuleDirect)oRule;
						ManagementObject oWMIRule = m_oProvider.Connection.CreateInstance("SMS_CollectionRuleDirect");
						oWMIRule.SetPropertyValue("ResourceClassName", oDirectRule.ResourceClassName);
						oWMIRule.SetPropertyValue("ResourceID", oDirectRule.ResourceID);
						oWMIRule.SetPropertyValue("RuleName", oDirectRule.RuleName);
						aoRules.SetValue(oWMIRule, iIndex);
					}
					else if (oRule is SMSCollectionRuleQuery)
					{
						SMSCollectionRuleQuery oQueryRule = (SMSCollectionRuleQuery)oRule;
						ManagementObject oWMIRule = m_oProvider.Connection.CreateInstance("SMS_CollectionRuleQuery");
						oWMIRule.SetPropertyValue("LimitToCollectionID", oQueryRule.LimitToCollectionID);
						oWMIRule.SetPropertyValue("QueryExpression", oQueryRule.QueryExpression);
						oWMIRule.SetPropertyValue("QueryID", oQueryRule.QueryID);
						oWMIRule.SetPropertyValue("RuleName", oQueryRule.RuleName);
						aoRules.SetValue(oWMIRule, iIndex);
					}

					// Advancing for every rule keeps array positions equal to list positions.
					iIndex++;
				}

				oCollection.SetPropertyValue("CollectionRules", aoRules);
			}
			else
				oCollection.SetPropertyValue("CollectionRules", null);

			oCollection.Put(new PutOptions(m_oProvider.Context));
			// Reloading with true brings the provider's stored values back into every field, so a
			// query rule added with QueryID 0 is replaced by one carrying the ID the instance now
			// holds.
			oCollection = m_oProvider.Connection.GetObject(sCollectionPath, m_oProvider.Context);
			Load(oCollection, true);
		}
		#endregion Save


        #region delete
        // ***********************************************************
        // *** Delete
        // ***********************************************************
        public void Delete()
        {
            string sCollectionPath = "SMS_Collection.CollectionID=\"" + CollectionID + "\"";

            // Only the WMI instance is removed; this object's fields keep their last loaded
            // values.
            m_oProvider.Connection.DeleteObject(sCollectionPath, m_oProvider.Context);
        }
        #endregion
        #region AddChild, RemoveChild and OrphanCollection
       
        // ***********************************************************
        // *** AddChildCollection
        // ***********************************************************
        public void AddChildCollection(SMSCollection oChildCollection)
        {
            // A null child is ignored without error.
            if (oChildCollection == null)
                return;

            string sChildID = oChildCollection.CollectionID;

            // The link is a separate SMS_CollectToSubCollect instance holding both IDs; neither
            // collection object is changed, and the child's ID is whatever its CollectionID holds.
            ManagementObject oRelationship = m_oProvider.Connection.CreateInstance("SMS_CollectToSubCollect");
            oRelationship.SetPropertyValue("parentCollectionID", CollectionID);
            oRelationship.SetPropertyValue("subCollectionID", sChildID);
            oRelationship.Put(new PutOptions(m_oProvider.Context));
        }

        // ***********************************************************
        // *** RemoveChildCollection
        // ***********************************************************
        public void RemoveChildCollection(SMSCollection oChildCollection)
        {
            if (oChildCollection == null)
                return;

            string sChildID = oChildCollection.CollectionID;

            // The link instance is keyed on both IDs, so the path names exactly one parent–child
            // pair.
            string sRelationshipPath = "SMS_CollectToSubCollect.parentCollectionID=\"" + CollectionID + "\",subCollectionID=\"" + sChildID + "\"";

            m_oProvider.Connection.DeleteObject(sRelationshipPath, m_oProvider.Context);
        }

        
        // ***********************************************************
        // *** OrphanCollection - remove all parental relationships
        // ***********************************************************
        public void OrphanCollection()
        {
            // Finds every link in which this collection is the child, except those whose parent is
            // "COLLROOT"; the ID is escaped so a quote or backslash cannot end the string literal
            // early.
            string sQuery = "SELECT * FROM SMS_CollectToSubCollect WHERE " + 
                            "subCollectionID=\"" + EscapeWqlString(this.CollectionID) + "\" AND parentCollectionID != \"COLLROOT\"";         //do not orphan these guys

            ManagementObjectCollection ovIDs = m_oProvider.Connection.ExecuteQuery(sQuery);

            foreach (ManagementObject oID in ovIDs)
                oID.Delete(new DeleteOptions(m_oProvider.Context, ManagementOptions.InfiniteTimeout));
        }
        #endregion

        #region Child Retrieval
        public SMSCollection[] ChildCollections
        {
            get
            {
                // The join returns full SMS_Collection rows for every collection linked directly
                // under this one.
                string sQuery = "SELECT col.* from SMS_Collection AS col INNER JOIN SMS_CollectToSubCollect AS ctsc ON col.CollectionID = ctsc.subCollectionID WHERE ctsc.parentCollectionID=\"" + EscapeWqlString(this.CollectionID) + "\"";

                ManagementObjectCollection ovCollections = m_oProvider.Connection.ExecuteQuery(sQuery);

                ArrayList alCollections = new ArrayList();

                foreach(ManagementObject oCollection in ovCollections)
                    alCollections.Add(new SMSCollection(m_oProvider, oCollection));

                // Copies into a typed array; no children gives an empty array, never null.
                SMSCollection[] Collections = new SMSCollection[alCollections.Count];

                int i;
                for (i = 0; i < alCollections.Count; i++)
                    Collections[i] = (SMSCollection)alCollections[i];

                return Collections;
            }

        }

        #endregion

        #region Member Retrieval
        public SMSCollectionMember[] Members
        {
            get
            {
                // Members are read from a class whose name ends with the collection ID, so ID
                // ABC00010 queries SMS_CM_RES_COLL_ABC00010; every read of the property queries
                // again.
                string sQuery = "SELECT * FROM SMS_CM_RES_COLL_" + m_sCollectionID;

                ManagementObjectCollection ovMembers = m_oProvider.Connection.ExecuteQuery(sQuery);

                ArrayList alMembers = new ArrayList();

                foreach (ManagementObject oMember in ovMembers)
                    alMembers.Add(new SMSCollectionMember(oMember));

                SMSCollectionMember[] Members = new SMSCollectionMember[alMembers.Count];

                int i;
                for (i = 0; i < alMembers.Count; i++)
                    Members[i] = (SMSCollectionMember)alMembers[i];

                return Members;
            }
        }
        #endregion

        #region helper functions
        // ***********************************************************
        // *** EscapeWqlString - escapes a value used inside a quoted WQL string
        // ***********************************************************
        private static string EscapeWqlString(string sValue)
        {
            // Null passes through unchanged.
            if (sValue == null)
                return sValue;

            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again; a"b\c becomes a\"b\\c.
            return sValue.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
        #endregion

    } // END CLASS
} //END NAMESPACE

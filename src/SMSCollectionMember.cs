//*****************************************************************************
// Description:
//  This file contains the class definition to represent a single member of a collection.
//   it encapsulates a query on the collections table for the given collection, returning
//   all needed fields about the member and allowing this methodology to be used once,
//   in the constructor of the class
//*****************************************************************************
using System;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation 
{
    // ****************************************************************************
    // *** SMSCollectionMember Class
    // ****************************************************************************
    /// <summary>
    /// Defines a member within a collection.
    /// Warning: failing to populate properties will result in default NULL values being returned --
    ///  in any case, the original WMI object is available using <see cref="WMIObject">WMIObject</see>.
    /// You may run into issues when setting properties to false or 0 when the default value is false or 0, 
    ///     as WMI by default does not update unchanged values.
    /// You can handle this behavior by using <see cref="WMIObject">WMIObject</see> and setting the property manually.
    /// </summary>
    public class SMSCollectionMember
    {
        #region Public Properties/Fields
        /// <summary>
        /// Set only in the constructor and exposed through getters alone, so a member is a fixed
        /// snapshot of the row it was built from.
        /// </summary>
        private ClientTypes m_eClientType;
        private string m_sDomain;
        private bool m_bIsActive;
        private bool m_bIsAssigned;
        private bool m_bIsClient;
        private bool m_bIsDirect;
        private bool m_bIsObsolete;
        private string m_sName;
        private int m_iResourceID;
        private int m_iResourceType;
        private string m_sSiteCode;
        private string m_sSMSID;


        public ClientTypes ClientType { get { return m_eClientType; } }
        public string Domain { get { return m_sDomain; } }
        public bool IsActive { get { return m_bIsActive; } }
        public bool IsAssigned { get { return m_bIsAssigned; } }
        public bool IsClient { get { return m_bIsClient; } }
        public bool IsDirect { get { return m_bIsDirect; } }
        public bool IsObsolete { get { return m_bIsObsolete; } }
        public string Name { get { return m_sName; } }
        public int ResourceID { get { return m_iResourceID; } }
        public int ResourceType { get { return m_iResourceType; } }
        public string SiteCode { get { return m_sSiteCode; } }
        public string SMSID { get { return m_sSMSID; } }
        #endregion PublicProperties/Fields

        #region constructor and init
        #region constructor
        //-----------------------------------------------------------------------
        //	constructor
        //-----------------------------------------------------------------------
        internal SMSCollectionMember(ManagementObject oResource)
        {
            // Every property goes through GetPropertyValue, so a null WMI value becomes the
            // default given here; a null ClientType becomes 0 and is then cast to ClientTypes.
            m_eClientType = (ClientTypes)Convert.ToInt32(GetPropertyValue(oResource, "ClientType", 0));
            m_sDomain = (string)GetPropertyValue(oResource, "Domain", "");
            // These casts unbox, so a non-null value must already be a boolean.
            m_bIsActive = (bool)GetPropertyValue(oResource, "IsActive", false);
            m_bIsAssigned = (bool)GetPropertyValue(oResource, "IsAssigned", false);
            m_bIsClient = (bool)GetPropertyValue(oResource, "IsClient", false);
            m_bIsDirect = (bool)GetPropertyValue(oResource, "IsDirect", false);
            m_bIsObsolete = (bool)GetPropertyValue(oResource, "IsObsolete", false);
            m_sName = (string)GetPropertyValue(oResource, "Name", "");
            // Convert.ToInt32 accepts whatever numeric type WMI returns; a ResourceID of 0 means
            // the row had no value.
            m_iResourceID = Convert.ToInt32(GetPropertyValue(oResource, "ResourceID", 0));
            // ResourceType falls back to 5, not 0, when the row has no value.
            m_iResourceType = Convert.ToInt32(GetPropertyValue(oResource, "ResourceType", 5));
            m_sSiteCode = (string)GetPropertyValue(oResource, "SiteCode", "");
            m_sSMSID = (string)GetPropertyValue(oResource, "SMSID", "");
        }
        #endregion constructor		

        #endregion constructor and init

        #region helper functions
        /// <summary>
        /// Only null is replaced; empty strings, false and zero pass through as returned. It reads
        /// no state of its own.
        /// </summary>
        internal object GetPropertyValue(ManagementObject oObject, string sPropertyName, object oDefaultValue)
        {
            object vtPropertyValue = oObject.GetPropertyValue(sPropertyName);
            if (vtPropertyValue == null)
                return oDefaultValue;
            else
                return vtPropertyValue;
        }
        #endregion helper function
    }
}

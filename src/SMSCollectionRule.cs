//*****************************************************************************
// Description:
//  This file contains the class definition to represent a single collectio rule.
// SMS collections have different types of rules, none which inherit from one another.
// in order to enforce inheritance everywhere for these specific objects we encapsulate it.
//*****************************************************************************
using System;
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation 
{
    // ****************************************************************************
    // *** SMSCollectionRule Abstract Base Class
    // ****************************************************************************
    public abstract class SMSCollectionRule : ICloneable
    {
        #region Public Properties/Fields
        /// <summary>
        /// Public and mutable; SMSCollectionRuleCollection.Contains matches on it without regard to
        /// case, and Save writes it as RuleName.
        /// </summary>
        public string RuleName;
        #endregion PublicFields

        #region Abstract ICloneable implementation
        /// <summary>
        /// Each subclass returns a new object of its own type with the same field values; every
        /// field is a string or an int, so the copy shares nothing mutable.
        /// </summary>
        public abstract object Clone();
        #endregion ICloneable implementation

        #region Constructor

        //-----------------------------------------------------------------------
        //	constructor
        //-----------------------------------------------------------------------
        internal SMSCollectionRule(string sRuleName)
        {
            // The constructor is internal, so only types in this assembly can derive from this
            // class.
            RuleName = sRuleName;
        }
        #endregion Constructor
    }

    // ****************************************************************************
    // *** SMSCollectionRuleDirect Class
    // ****************************************************************************
    public class SMSCollectionRuleDirect : SMSCollectionRule
    {
        #region Public Properties/Fields
        /// <summary>
        /// Save writes this and ResourceID into a new SMS_CollectionRuleDirect instance;
        /// LoadLazyProperties reads them back.
        /// </summary>
        public string ResourceClassName;
        public int ResourceID;
        #endregion PublicFields

        #region Constructor

        //-----------------------------------------------------------------------
        //	constructor
        //-----------------------------------------------------------------------
        public SMSCollectionRuleDirect(string sResourceClassName, int iResourceID, string sRuleName)
            :
            base(sRuleName)

        {
            ResourceClassName = sResourceClassName;
            ResourceID = iResourceID;
        }
        #endregion Constructor

        #region ICloneable implementation
        public override object Clone()
        {
            return new SMSCollectionRuleDirect(ResourceClassName, ResourceID, RuleName);
        }
        #endregion ICloneable implementation
    }

    // ****************************************************************************
    // *** SMSCollectionRuleQuery Class
    // ****************************************************************************
    public class SMSCollectionRuleQuery : SMSCollectionRule
    {
        #region Public Properties/Fields
        public string LimitToCollectionID;
        public string QueryExpression;
        private int m_iQueryID;
        /// <summary>
        /// Read-only to callers; it takes the stored value only through the internal constructor.
        /// </summary>
        public int QueryID { get { return m_iQueryID; } }
        #endregion PublicFields

        #region Constructor

        //-----------------------------------------------------------------------
        //	constructor
        //-----------------------------------------------------------------------
        internal SMSCollectionRuleQuery(string sLimitToCollectionID, string sQueryExpression, int iQueryID, string sRuleName)
            :
            base(sRuleName)

        {
            // Used by LoadLazyProperties and Clone, so the ID read from WMI is kept.
            LimitToCollectionID = sLimitToCollectionID;
            QueryExpression = sQueryExpression;
            m_iQueryID = iQueryID;
        }

        //-----------------------------------------------------------------------
        //	constructor
        //-----------------------------------------------------------------------
        public SMSCollectionRuleQuery(string sLimitToCollectionID, string sQueryExpression, string sRuleName)
            :
            base(sRuleName)

        {
            LimitToCollectionID = sLimitToCollectionID;
            QueryExpression = sQueryExpression;
            // A rule built here starts with QueryID 0, and Save sends 0; the value stored after
            // the next Load replaces it.
            m_iQueryID = 0;
        }
        #endregion Constructor

        #region ICloneable implementation
        public override object Clone()
        {
            // Goes through the internal constructor so the clone keeps QueryID.
            return new SMSCollectionRuleQuery(LimitToCollectionID, QueryExpression, QueryID, RuleName);
        }
        #endregion ICloneable implementation
    }

    // ****************************************************************************
    // *** SMSCollectionRule Collection (not nessecarily defined on an instance in WMI currently
    // ****************************************************************************
    /// <summary>
    /// Collection Class
    /// </summary>
    public class SMSCollectionRuleCollection : System.Collections.IEnumerable
    {
        #region Constructor

        //-----------------------------------------------------------------------
        //	constructor
        //-----------------------------------------------------------------------
        internal SMSCollectionRuleCollection()
        {
        }
        #endregion Constructor


        /// <summary>
        /// Holds rules in insertion order, which becomes the array order Save writes.
        /// </summary>
        private ArrayList m_alRules = new ArrayList();

        public int Count
        {
            get
            {
                return m_alRules.Count;
            }
        }

        public bool Contains(string sRuleName)
        {
            foreach (SMSCollectionRule oRule in m_alRules)
            {
                // Compares lower-cased names, so "AllPCs" matches "allpcs"; Add does not use it,
                // so duplicate names are allowed.
                if (oRule.RuleName.ToLower() == sRuleName.ToLower())
                    return true;
            }

            return false;
        }

        public void Clear()
        {
            m_alRules.Clear();
        }

        public void Add(SMSCollectionRule oRule)
        {
            m_alRules.Add(oRule);
        }

        public void Insert(SMSCollectionRule oRule, int iIndex)
        {
            // The arguments are rule then index, the reverse of ArrayList.Insert.
            m_alRules.Insert(iIndex, oRule);
        }

        public void Remove(SMSCollectionRule oRule)
        {
            // The rule classes here do not override Equals, so only that same instance is removed;
            // a clone does not match and nothing happens.
            m_alRules.Remove(oRule);
        }

        public void RemoveAt(int iIndex)
        {
            m_alRules.RemoveAt(iIndex);
        }

        public SMSCollectionRule this[int iIndex]
        {
            // Read-only; rules are replaced with RemoveAt followed by Insert.
            get // only getter required
            {
                return (SMSCollectionRule)m_alRules[iIndex];
            }
        }


        public System.Collections.IEnumerator GetEnumerator()
        {
            // Returns the ArrayList's enumerator, so changing the list during a foreach throws
            // InvalidOperationException.
            return m_alRules.GetEnumerator();
        }
    }
}

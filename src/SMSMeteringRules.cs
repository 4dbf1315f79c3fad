/*
 * Manages software metering rules, stored as SMS_MeteredProductRule objects, through an
 * SMSProvider connection. The collection creates rules, fetches one by its numeric RuleID, deletes
 * them and enumerates every rule by query. Each SMSMeteringRule copies the WMI properties into
 * fields through Load; the public fields can be edited in memory and are written back by Save,
 * which fetches the object again by RuleID and overwrites only the editable properties. Site code,
 * source site, the child-site flag and the security key are fixed once loaded. Writes go straight
 * through Put, with no separate commit step.
 */
using System;
using System.Management;
using System.Collections;

namespace Microsoft.SystemsManagementServer.Automation
{
	// This class enumerates the metered product data gathering rules for a provider.

	public class SMSMeteringRules : IEnumerable
	{
		private SMSProvider m_oProvider = null;

		// namespace scope methods

		internal SMSMeteringRules(SMSProvider oProvider)
		{
			m_oProvider = oProvider;
		}

		// public interface
		
		/// <summary>
		/// Creates a new metering rule.
		/// </summary>
		
		/// <param name="sRuleSiteCode"> The site code of the site that can see and manager this rule
		/// in its admin tool. </param>
		
		/// <param name="bApplyToChildSites"> Set to true to have the rule apply to child sites.</param>

		public SMSMeteringRule Create(string sProductName, string sRuleSiteCode, bool bApplyToChildSites)
		{
			// All three overloads create the rule at once; the shorter ones default the owning
			// site to the provider's site code, and the single-argument one also applies the rule
			// to child sites.
			return new SMSMeteringRule(
				m_oProvider,
				sProductName,
				sRuleSiteCode,
				bApplyToChildSites);
		}

		public SMSMeteringRule Create(string sProductName, bool bApplyToChildSites)
		{
			return new SMSMeteringRule(
				m_oProvider,
				sProductName,
				m_oProvider.SiteCode,
				bApplyToChildSites);
		}

		public SMSMeteringRule Create(string sProductName)
		{
			return new SMSMeteringRule(
				m_oProvider,
				sProductName,
				m_oProvider.SiteCode,
				true);
		}

		public SMSMeteringRule Get(int iRuleID)
		{
			// RuleID is numeric, so the key needs no quoting, e.g. 42 gives
			// "SMS_MeteredProductRule.RuleID=42".
			string sPath = "SMS_MeteredProductRule.RuleID=" + iRuleID;
			ManagementObject oRule = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);
			
			return new SMSMeteringRule(m_oProvider, oRule);
		}

		/// <summary>
		/// Deletes the rule.  Can only be done from the site that owns the rule.
		/// </summary>

		public void Delete(SMSMeteringRule oRule)
		{
			oRule.Delete();
		}
				    
        // IEnumerable methods
		
		public IEnumerator GetEnumerator()
		{
			ManagementObjectCollection coll; 
			// Returns every rule the provider can see, not filtered by site, copied into a list
			// when enumeration starts.
			coll = m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_MeteredProductRule");

			ArrayList oList = new ArrayList();
			foreach (ManagementObject oRule in coll)
				oList.Add(new SMSMeteringRule(m_oProvider, oRule));

			return oList.GetEnumerator();
		}
	}

	// This class represents a metering rule used to determine what data should be gathered and from which
	// sources.

	public class SMSMeteringRule
	{
		// underlying data values

		private int m_iRuleID;
		/// <summary>
		/// These read-only values are set only by Load and never written back by Save.
		/// </summary>
		private string m_sSourceSite;
		private string m_sSiteCode;
		private bool m_bApplyToChildSites;
		/// <summary>
		/// Kept only to build the permissions object on first access.
		/// </summary>
		private string m_sSecurityKey;

		// public properties
		
		public string Comment;
		/// <summary>
		/// Public fields are plain in-memory copies; changing them has no effect on the server
		/// until Save runs.
		/// </summary>
		public bool Enabled;
		public string FileName;
		public string FileVersion;
		public int LanguageID;
		public DateTime LastUpdateTime;
		public string OriginalFileName;
		public string ProductName;

		// read-only properties

		/// <summary>
		/// The provider associated with this rule.
		/// </summary>

		public SMSProvider Provider
		{
			get
			{
				return m_oProvider;
			}
		}

		/// <summary>
		/// The ID of this rule in the database.
		/// </summary>
		public int RuleID
		{
			get
			{
				return m_iRuleID;
			}
		}
	
		/// <summary>
		/// The site the rule is targeted for.
		/// </summary>
	
		public string SourceSite
		{
			get
			{
				return m_sSourceSite;
			}
		}

		/// <summary>
		/// The site that can view this rule in its admin tool.
		/// </summary>

		public string SiteCode
		{
			get
			{
				return m_sSiteCode;
			}
		}
	
		/// <summary>
		/// Determines if the rule applies to child sites.
		/// </summary>

		public bool ApplyToChildSites
		{
			get
			{
				return m_bApplyToChildSites;
			}
		}

		/// <summary>
		/// A SMSMeteringRuleInstancePermissions object that can be used to manage security permissions.
		/// </summary>

		public SMSMeteringRuleInstancePermissions Security
		{
			get
			{
				// The permissions object is created on first access and then cached for the life
				// of this rule.
				if (m_oSecurity == null)
					m_oSecurity = new SMSMeteringRuleInstancePermissions(m_oProvider, m_sSecurityKey);

				return m_oSecurity;
			}
		}

		private SMSProvider m_oProvider = null;
		private SMSMeteringRuleInstancePermissions m_oSecurity = null;

		// namespace scope methods

		internal SMSMeteringRule(SMSProvider oProvider, string sProductName, string sOwnerSite, bool bApplyToChildSites)
		{
			m_oProvider = oProvider;

			// A new rule is always created enabled, whatever the caller intends.
			ManagementObject oRule = m_oProvider.Connection.CreateInstance("SMS_MeteredProductRule");

			oRule.SetPropertyValue("ProductName", sProductName);
			oRule.SetPropertyValue("SiteCode", sOwnerSite);
			oRule.SetPropertyValue("ApplyToChildSites", bApplyToChildSites);
			oRule.SetPropertyValue("Enabled", true);

			string sNewPath = oRule.Put(new PutOptions(m_oProvider.Context)).RelativePath;
			// The rule is read back by the path Put returned because the server fills in RuleID
			// and the other values that Load needs.
			oRule = m_oProvider.Connection.GetObject(sNewPath, m_oProvider.Context);

			Load(oRule);
		}

		internal SMSMeteringRule(SMSProvider oProvider, ManagementObject oRule)
		{
			m_oProvider = oProvider;

			Load(oRule);
		}

		private void Load(ManagementObject oRule)
		{
			// Convert.ToInt32 accepts whichever integer type WMI returns for the property.
			m_iRuleID = Convert.ToInt32(oRule.GetPropertyValue("RuleID"));
			m_sSourceSite = (string) oRule.GetPropertyValue("SourceSite");
			m_sSiteCode = (string) oRule.GetPropertyValue("SiteCode");
			m_bApplyToChildSites = (bool) oRule.GetPropertyValue("ApplyToChildSites");
			m_sSecurityKey = (string) oRule.GetPropertyValue("SecurityKey");
			Comment = (string) oRule.GetPropertyValue("Comment");
			Enabled = (bool) oRule.GetPropertyValue("Enabled");
			FileName = (string) oRule.GetPropertyValue("FileName");
			FileVersion = (string) oRule.GetPropertyValue("FileVersion");
			LanguageID = Convert.ToInt32(oRule.GetPropertyValue("LanguageID"));
			// The SMS time string is turned into a DateTime here and turned back by Save.
			LastUpdateTime = SDKHelper.ConvertSMSTimeToDateTime((string) oRule.GetPropertyValue("LastUpdateTime"));
			OriginalFileName = (string) oRule.GetPropertyValue("OriginalFileName");
			ProductName = (string) oRule.GetPropertyValue("ProductName");
		}

		// public interface

		/// <summary>
		/// Saves changes.
		/// </summary>
		
		public void Save()
		{
			// Save fetches the current server object and overwrites only the editable fields, so
			// SiteCode and ApplyToChildSites can't be changed this way; nothing is reloaded
			// afterwards, so values the server recomputes stay stale here.
			string sPath = "SMS_MeteredProductRule.RuleID=" + m_iRuleID;
			ManagementObject oRule = m_oProvider.Connection.GetObject(sPath, m_oProvider.Context);
		
			oRule.SetPropertyValue("Comment", Comment);
			oRule.SetPropertyValue("Enabled", Enabled);
			oRule.SetPropertyValue("FileName", FileName);
			oRule.SetPropertyValue("FileVersion", FileVersion);
			oRule.SetPropertyValue("LanguageID", LanguageID);
			oRule.SetPropertyValue("LastUpdateTime", SDKHelper.ConvertDateTimeToSMSTime(LastUpdateTime));
			oRule.SetPropertyValue("OriginalFileName", OriginalFileName);
			oRule.SetPropertyValue("ProductName", ProductName);
			oRule.Put(new PutOptions(m_oProvider.Context));
		}
		
		/// <summary>
		/// Deletes this rule.
		/// </summary>
		
		public void Delete()
		{
			// Deletes by RuleID alone; the in-memory object still exists afterwards, and a later
			// Save would fetch a rule that is gone.
			string sPath = "SMS_MeteredProductRule.RuleID=" + m_iRuleID;
			m_oProvider.Connection.DeleteObject(sPath, m_oProvider.Context);
		}
	}
}

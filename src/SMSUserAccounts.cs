/*
 * Grants, lists, changes and revokes per-package access rights, which are stored as
 * SMS_PackageAccessByUsers instances keyed by PackageID and a NAL-formatted UserName.
 * SMSPackageAccessAccounts is the collection. Its Add writes a new instance at once through the
 * SMSPackageAccessAccount constructor, and Remove deletes it. Enumeration queries again and parses
 * each UserName back into a DOMAIN\name account and a user or group type. The three generic groups
 * use a fixed GENERIC:GROUP name form and are read and written directly by key, not through
 * account objects. Each account object keeps the relative path of its instance, and Rights and
 * Delete use that path to reach the server.
 */
using System;
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation
{

	public class SMSPackageAccessAccounts : IEnumerable
	{
		SMSProvider m_oProvider = null;
		SMSPackage m_oPackage = null;

		internal SMSPackageAccessAccounts(SMSPackage oPackage)
		{
			m_oProvider = oPackage.Provider;
			m_oPackage = oPackage;
		}

		/// <summary>
		/// Nothing is deferred: the constructor puts the instance on the server before this
		/// returns.
		/// </summary>
		public SMSPackageAccessAccount Add(string sAccount, AccessAccountTypes eType, AccessAccountRights eRights)
		{
			return new SMSPackageAccessAccount(m_oPackage,sAccount,eType,eRights);
		}

		public void Remove(SMSPackageAccessAccount oAccount)
		{
			oAccount.Delete();
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			ArrayList aAccounts = new ArrayList();
			// Queries again on every enumeration, so each pass reflects the server at that moment.
			ManagementObjectCollection oResults = m_oProvider.Connection.ExecuteQuery("SELECT * FROM SMS_PackageAccessByUsers WHERE PackageID=\"" + m_oPackage.PackageID + "\"");
			foreach (ManagementObject o in oResults)
				aAccounts.Add(new SMSPackageAccessAccount(m_oPackage,o));
			return aAccounts.GetEnumerator();
		}

		#endregion

		// special properties and methods for the generic user groups Guest, Admin, and Users!
		public AccessAccountRights GenericAdministratorsRights
		{
			get{return GetGenericGroupRights("Administrators");}
			set{SetGenericGroupRights("Administrators",value);}
		}

		public AccessAccountRights GenericUsersRights
		{
			get{return GetGenericGroupRights("Users");}
			set{SetGenericGroupRights("Users",value);}
		}

		public AccessAccountRights GenericGuestsRights
		{
			get{return GetGenericGroupRights("Guests");}
			set{SetGenericGroupRights("Guests",value);}
		}

		internal AccessAccountRights GetGenericGroupRights(string sGroupName)
		{
			try
			{
				// The UserName key value sits inside the outer quotes, so its own quotes are
				// escaped as \" in the path; for "Users" the key value is
				// ["Display=Users"]GENERIC:GROUP=Users.
				string sPath = "SMS_PackageAccessByUsers.PackageID=\"" + m_oPackage.PackageID + "\",UserName=\"[\\\"Display=" + sGroupName + "\\\"]GENERIC:GROUP=" + sGroupName + "\"";
				ManagementObject oPerm = m_oProvider.Connection.GetObject(sPath,m_oProvider.Context);
				return (AccessAccountRights)(UInt32)oPerm.GetPropertyValue("Access");
			} 
			catch(ManagementException)
			{
				// Any ManagementException from the lookup, for example when no entry exists for
				// the group, is reported as NoAccess.
				return AccessAccountRights.NoAccess;
			}			
		}

		internal void SetGenericGroupRights(string sGroupName, AccessAccountRights eRights)
		{
			// Put writes the instance under its PackageID and UserName keys, so setting rights
			// again for the same group writes to that same entry instead of adding another.
			ManagementObject oPerm = m_oProvider.Connection.CreateInstance("SMS_PackageAccessByUsers");
			string sNalPath = "[\"Display=" + sGroupName + "\"]GENERIC:GROUP=" + sGroupName;
			oPerm.SetPropertyValue("PackageID",m_oPackage.PackageID);
			oPerm.SetPropertyValue("UserName",sNalPath);
			oPerm.SetPropertyValue("Access",(UInt32)eRights);
			oPerm.Put(new PutOptions(m_oProvider.Context));
			// this RelPath may be useful to whomever is using us
		}
	}

	public class SMSPackageAccessAccount
	{
		SMSProvider m_oProvider = null;
		SMSPackage m_oPackage = null;
		string m_sAccount;
		AccessAccountTypes m_eType;
		AccessAccountRights m_eRights;
		string m_sRelPath;

		public SMSProvider Provider 
		{
			get{return m_oProvider;}
		}

		public SMSPackage Package 
		{
			get{return m_oPackage;}
		}

		public string Account 
		{
			get{return m_sAccount;}
		}

		public AccessAccountTypes Type
		{
			get{return m_eType;}
		}

		public AccessAccountRights Rights
		{
			get{return m_eRights;}
			set
			{
				// Re-reads the stored instance by the kept relative path, changes only Access and
				// writes it back.
				ManagementObject oAccount = m_oProvider.Connection.GetObject(m_sRelPath,m_oProvider.Context);
				m_eRights = value;
				oAccount.SetPropertyValue("Access",(UInt32)m_eRights);
				oAccount.Put(new PutOptions(m_oProvider.Context));
			}
		}

		internal string GetNALPathForAccount(string sAccount, AccessAccountTypes eType)
		{
			string sFormattedNALPath;
			// Expects DOMAIN\name. The split keeps at most two parts, so only the first backslash
			// separates the domain from the name, and input without a backslash leaves no second
			// part to index.
			string [] staAccount = sAccount.Split(new char[]{'\\'},2);
			sFormattedNALPath = "";
			if (eType == AccessAccountTypes.User)
				sFormattedNALPath = "[\"Display=" + staAccount[0] + "\\" + staAccount[1] + "\",\"AccountType=user\"]MSWNET:[\"SMS_SITE=" + m_oProvider.SiteCode + "\"]" + staAccount[0] + "\\user=" + staAccount[1] + "\\";
			else
				sFormattedNALPath = "[\"Display=" + staAccount[0] + "\\" + staAccount[1] + "\",\"AccountType=group\"]MSWNET:[\"SMS_SITE=" + m_oProvider.SiteCode + "\"]" + staAccount[0] + "\\group=" + staAccount[1] + "\\";
			return sFormattedNALPath;
		}

		internal string GetAccountFromNALPath(string sNALPath, out AccessAccountTypes eType)
		{
			// Assumes the stored name starts with the 10-character prefix ["Display= and takes
			// everything up to the next quote as the account.
			sNALPath = sNALPath.Substring(10); // exclude ["Display="
			string sAccount = sNALPath.Substring(0,sNALPath.IndexOf("\""));
			// For ["Display=CORP\Staff","AccountType=group"]… the trimmed text is
			// CORP\Staff","AccountType=group"]…, so the account is CORP\Staff and the type is
			// Group; any other or missing AccountType reads as User.
			if (sNALPath.IndexOf("AccountType=group") > 0)
				eType = AccessAccountTypes.Group;
			else
				eType = AccessAccountTypes.User;
			return sAccount;
		}

		internal SMSPackageAccessAccount(SMSPackage oPackage, string sAccount, AccessAccountTypes eType, AccessAccountRights eRights)
		{
			m_oProvider = oPackage.Provider;
			m_oPackage = oPackage;
			m_sAccount = sAccount;
			m_eType = eType;
			m_eRights = eRights;
			string sNALPath = GetNALPathForAccount(sAccount,m_eType);
			ManagementObject oAccount = m_oProvider.Connection.CreateInstance("SMS_PackageAccessByUsers");
			oAccount.SetPropertyValue("PackageID",oPackage.PackageID);
			oAccount.SetPropertyValue("UserName",sNALPath);
			oAccount.SetPropertyValue("Access",(UInt32)m_eRights);
			// The instance is written at once, and its relative path is kept for later Rights
			// changes and Delete.
			m_sRelPath = oAccount.Put(new PutOptions(m_oProvider.Context)).RelativePath;
		}

		internal SMSPackageAccessAccount(SMSPackage oPackage, ManagementObject oAccount)
		{
			m_oProvider = oPackage.Provider;
			m_oPackage = oPackage;
			m_sRelPath = oAccount.Path.RelativePath;
			m_eRights = (AccessAccountRights)(UInt32)oAccount.GetPropertyValue("Access");
			string sName = (string)oAccount.GetPropertyValue("UserName");
			// Fills both the account name and, through the out parameter, the type field.
			m_sAccount = GetAccountFromNALPath(sName,out m_eType);
		}

		public void Delete()
		{
			m_oProvider.Connection.DeleteObject(m_sRelPath,m_oProvider.Context);
		}

	}
}

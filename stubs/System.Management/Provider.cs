/*
 * STAND-IN: the site server's own provider rules, played over the in-memory repository. It keys
 * and stamps what the library puts, keeps each session's pending copy of the site control items
 * (SMS_SCI_*) until CommitSCF, and answers the provider's methods. It does no systems management.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace System.Management
{
	internal static class Provider
	{
		/// <summary>A pending change of one site control item in one session; Item null deletes it.</summary>
		private class Change
		{
			public string Namespace;
			public string SiteCode;
			public string Identity;
			public ManagementBaseObject Item;
		}

		private static Dictionary<string, List<Change>> s_oSessions = new Dictionary<string, List<Change>>();
		private static int s_iNextId = 0;

		/// <summary>The provider runs on this machine.</summary>
		public static void Seeded(Repository oRepository)
		{
			foreach (ManagementBaseObject oLocation in oRepository.Namespaces["root\\sms"])
				if (oLocation.m_oClass.IsA("SMS_ProviderLocation"))
					oLocation.SetPropertyValue("Machine", Environment.MachineName);
		}

		private static bool InSession(ManagementBaseObject oObject, string sSession)
		{
			return sSession != null && s_oSessions.ContainsKey(sSession) && oObject.m_oClass.Name.StartsWith("SMS_SCI_", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The instances of a namespace as a session sees them: committed, then its pending changes.</summary>
		public static List<ManagementBaseObject> View(Repository oRepository, string sNamespace, string sSession)
		{
			List<ManagementBaseObject> oView = oRepository.Namespaces[sNamespace];
			List<Change> oChanges;
			if (sSession == null || !s_oSessions.TryGetValue(sSession, out oChanges) || oChanges.Count == 0)
				return oView;
			oView = new List<ManagementBaseObject>(oView);
			foreach (Change oChange in oChanges)
				if (oChange.Namespace == sNamespace)
					Apply(oView, oChange);
			return oView;
		}

		private static void Apply(List<ManagementBaseObject> oInstances, Change oChange)
		{
			oInstances.RemoveAll(o => Repository.Identity(o) == oChange.Identity);
			if (oChange.Item != null)
				oInstances.Add(oChange.Item);
		}

		/// <summary>The instances of a class (and the classes derived from it) a query sees.</summary>
		public static List<ManagementBaseObject> Instances(Repository oRepository, string sNamespace, string sClassName, string sSession)
		{
			if (sClassName.StartsWith("SMS_CM_RES_COLL_", StringComparison.OrdinalIgnoreCase))
				return Members(oRepository, sNamespace, sClassName, sSession);
			ClassDef oClass = oRepository.Class(sClassName);
			return View(oRepository, sNamespace, sSession).FindAll(o => o.m_oClass.IsA(oClass.Name));
		}

		/// <summary>
		/// The members of the collection whose MemberClassName is given: the resources its stored
		/// rules select, direct rules by ResourceID and query rules by running their WQL, within the
		/// members of the collection a query rule is limited to.
		/// </summary>
		private static List<ManagementBaseObject> Members(Repository oRepository, string sNamespace, string sClassName, string sSession)
		{
			ClassDef oMemberClass = new ClassDef();
			ClassDef oBase = oRepository.Class("SMS_CollectionMember_a");
			oMemberClass.Name = sClassName;
			oMemberClass.Base = oBase;
			oMemberClass.Keys = oBase.Keys;
			oMemberClass.Props = oBase.Props;
			List<ManagementBaseObject> oView = View(oRepository, sNamespace, sSession);
			ManagementBaseObject oCollection = oView.Find(o => o.m_oClass.IsA("SMS_Collection")
				&& string.Equals((string)o.GetPropertyValue("MemberClassName"), sClassName, StringComparison.OrdinalIgnoreCase));
			if (oCollection == null)
				throw new ManagementException("Invalid class " + sClassName);
			Dictionary<decimal, ManagementBaseObject> oMembers = new Dictionary<decimal, ManagementBaseObject>();
			foreach (ManagementBaseObject oRule in (ManagementBaseObject[])oCollection.GetPropertyValue("CollectionRules") ?? new ManagementBaseObject[0])
			{
				if (oRule.m_oClass.IsA("SMS_CollectionRuleDirect"))
				{
					ManagementBaseObject oResource = oView.Find(o => o.m_oClass.IsA((string)oRule.GetPropertyValue("ResourceClassName"))
						&& Convert.ToDecimal(o.GetPropertyValue("ResourceID")) == Convert.ToDecimal(oRule.GetPropertyValue("ResourceID")));
					if (oResource != null)
						AddMember(oMembers, oMemberClass, oResource, true);
					continue;
				}
				// A rule limited to another collection keeps only that collection's members.
				string sLimitTo = (string)oRule.GetPropertyValue("LimitToCollectionID");
				List<ManagementBaseObject> oLimit = string.IsNullOrEmpty(sLimitTo) ? null : Members(oRepository, sNamespace, "SMS_CM_RES_COLL_" + sLimitTo, sSession);
				foreach (ManagementBaseObject oFound in new Wql((string)oRule.GetPropertyValue("QueryExpression")).Select(oRepository, sNamespace, sSession))
				{
					ManagementBaseObject oResource = oRepository.Find(oView, Repository.Identity(oFound.m_oClass, oFound.Keys()));
					if (oResource != null && (oLimit == null || oLimit.Exists(o => Convert.ToDecimal(o.GetPropertyValue("ResourceID")) == Convert.ToDecimal(oResource.GetPropertyValue("ResourceID")))))
						AddMember(oMembers, oMemberClass, oResource, false);
				}
			}
			return new List<ManagementBaseObject>(oMembers.Values);
		}

		private static void AddMember(Dictionary<decimal, ManagementBaseObject> oMembers, ClassDef oMemberClass, ManagementBaseObject oResource, bool bDirect)
		{
			decimal dResourceID = Convert.ToDecimal(oResource.GetPropertyValue("ResourceID"));
			if (oMembers.ContainsKey(dResourceID) && !bDirect)
				return;
			ManagementBaseObject oMember = new ManagementBaseObject(oMemberClass);
			foreach (string sProp in oMemberClass.Props.Keys)
				if (oResource.m_oClass.Props.ContainsKey(sProp))
					oMember.m_oValues[sProp] = Repository.Copy(oResource.GetPropertyValue(sProp));
			oMember.SetPropertyValue("IsDirect", bDirect);
			oMembers[dResourceID] = oMember;
		}

		private static string SiteCode(string sNamespace)
		{
			int iSite = sNamespace.LastIndexOf("site_", StringComparison.OrdinalIgnoreCase);
			return iSite < 0 ? "" : sNamespace.Substring(iSite + 5).ToUpperInvariant();
		}

		private static bool IsUnset(object oValue)
		{
			return oValue == null || "".Equals(oValue) || (!(oValue is string) && !(oValue is bool) && Convert.ToDecimal(oValue) == 0);
		}

		/// <summary>A new string id: the site code and five hex digits, never given before.</summary>
		private static string NewId(string sNamespace)
		{
			return SiteCode(sNamespace) + (++s_iNextId).ToString("X5");
		}

		/// <summary>Keys and stamps what the server sets on a Put.</summary>
		public static void BeforePut(Repository oRepository, string sNamespace, ManagementBaseObject oObject, string sSession)
		{
			ClassDef oClass = oObject.m_oClass;
			bool bNew = oRepository.Find(View(oRepository, sNamespace, sSession), Repository.Identity(oObject)) == null;
			if (oClass.Generated != null && IsUnset(oObject.GetPropertyValue(oClass.Generated)))
			{
				bNew = true;
				if (oClass.Property(oClass.Generated).Type == "string")
					oObject.SetPropertyValue(oClass.Generated, NewId(sNamespace));
				else
				{
					decimal dMax = 0;
					foreach (ManagementBaseObject oOther in oRepository.Namespaces[sNamespace])
						if (oOther.m_oClass.IsA(oClass.Name))
							dMax = Math.Max(dMax, Convert.ToDecimal(oOther.GetPropertyValue(oClass.Generated) ?? 0));
					oObject.SetPropertyValue(oClass.Generated, dMax + 1);
				}
			}
			if (bNew)
				foreach (string sStamp in oClass.Stamped)
					if (oObject.GetPropertyValue(sStamp) == null)
						oObject.SetPropertyValue(sStamp, Now());
			if (oClass.Props.ContainsKey("SecurityKey") && IsUnset(oObject.GetPropertyValue("SecurityKey")))
				oObject.SetPropertyValue("SecurityKey", NewId(sNamespace));
			if (oClass.IsA("SMS_Collection"))
				oObject.SetPropertyValue("MemberClassName", "SMS_CM_RES_COLL_" + oObject.GetPropertyValue("CollectionID"));
			// A query rule is given its QueryID when it is first stored.
			if (oClass.IsA("SMS_Collection") && oObject.GetPropertyValue("CollectionRules") != null)
				foreach (ManagementBaseObject oRule in (ManagementBaseObject[])oObject.GetPropertyValue("CollectionRules"))
					if (oRule.m_oClass.IsA("SMS_CollectionRuleQuery") && IsUnset(oRule.GetPropertyValue("QueryID")))
						oRule.SetPropertyValue("QueryID", ++s_iNextId);
		}

		/// <summary>This moment as a DMTF datetime.</summary>
		public static string Now()
		{
			return DateTime.UtcNow.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + "+000";
		}

		/// <summary>Stores a put object: a site control item put in a session waits in that session.</summary>
		public static void Store(Repository oRepository, string sNamespace, ManagementBaseObject oObject, string sSession)
		{
			Change oChange = new Change();
			oChange.Namespace = sNamespace;
			oChange.Identity = Repository.Identity(oObject);
			oChange.Item = oObject;
			Record(oRepository, oChange, sSession);
		}

		public static void Remove(Repository oRepository, string sNamespace, ManagementBaseObject oObject, string sSession)
		{
			Change oChange = new Change();
			oChange.Namespace = sNamespace;
			oChange.Identity = Repository.Identity(oObject);
			oChange.SiteCode = oObject.m_oClass.Props.ContainsKey("SiteCode") ? oObject.GetPropertyValue("SiteCode") as string : null;
			Record(oRepository, oChange, InSession(oObject, sSession) ? sSession : null);
			// A package's distribution point rows go with it.
			if (oObject.m_oClass.IsA("SMS_Package"))
				oRepository.Namespaces[sNamespace].RemoveAll(o => o.m_oClass.IsA("SMS_DistributionPoint")
					&& string.Equals((string)o.GetPropertyValue("PackageID"), (string)oObject.GetPropertyValue("PackageID"), StringComparison.OrdinalIgnoreCase));
		}

		private static void Record(Repository oRepository, Change oChange, string sSession)
		{
			ManagementBaseObject oObject = oChange.Item;
			if (oObject != null && oObject.m_oClass.Props.ContainsKey("SiteCode"))
				oChange.SiteCode = oObject.GetPropertyValue("SiteCode") as string;
			if (oObject != null && !InSession(oObject, sSession))
				sSession = null;
			if (sSession != null)
				s_oSessions[sSession].Add(oChange);
			else
				Apply(oRepository.Namespaces[oChange.Namespace], oChange);
		}

		/// <summary>Runs a class method (oInstance null) or an instance method.</summary>
		public static ManagementBaseObject Invoke(string sNamespace, string sClassName, ManagementObject oInstance, string sMethod, ManagementBaseObject oIn, ManagementNamedValueCollection oContext)
		{
			Repository oRepository = Repository.Instance;
			lock (oRepository.Lock)
			{
				ClassDef oClass = oRepository.Class(sClassName);
				if (!oClass.Methods.ContainsKey(sMethod))
					throw new ManagementException("Invalid method " + sMethod + " of " + sClassName);
				ManagementBaseObject oOut = oRepository.Parameters(oClass.Methods[sMethod], "out");
				string sSession = oContext == null ? null : oContext.SessionHandle;
				string sSiteCode = oIn != null && oIn.m_oClass.Props.ContainsKey("SiteCode") ? (string)oIn.GetPropertyValue("SiteCode") : null;
				switch (sMethod)
				{
					case "GetSessionHandle":
						string sHandle = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
						s_oSessions[sHandle] = new List<Change>();
						oOut.SetPropertyValue("SessionHandle", sHandle);
						break;
					case "ReleaseSessionHandle":
						string sReleased = oIn.GetPropertyValue("SessionHandle") as string;
						if (sReleased != null)
							s_oSessions.Remove(sReleased);
						break;
					case "RefreshSCF":
					case "CommitSCF":
						List<Change> oChanges;
						if (sSession == null || !s_oSessions.TryGetValue(sSession, out oChanges))
							break;
						foreach (Change oChange in oChanges)
							if (sMethod == "CommitSCF" && string.Equals(oChange.SiteCode, sSiteCode, StringComparison.OrdinalIgnoreCase))
								Apply(oRepository.Namespaces[oChange.Namespace], oChange);
						oChanges.RemoveAll(o => string.Equals(o.SiteCode, sSiteCode, StringComparison.OrdinalIgnoreCase));
						break;
					case "RefreshPkgSource":
						// The package's source is refreshed: a new source version, stamped now.
						ManagementBaseObject oPackage = oRepository.Find(oRepository.Namespaces[sNamespace], Repository.Identity(oInstance));
						oPackage.SetPropertyValue("SourceVersion", (uint)oPackage.GetPropertyValue("SourceVersion") + 1);
						oPackage.SetPropertyValue("LastRefreshTime", Now());
						break;
				}
				return oOut;
			}
		}
	}
}

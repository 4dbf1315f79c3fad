/*
 * Site and roaming boundaries load parallel arrays from a site assignment or roaming boundary
 * object into in-memory collections. Edits to those collections reach the server only when
 * SaveSettings writes them back.
 */
using System;
using System.Collections;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation {
	#region "Site Boundaries"
	/// <summary>
	/// The SMSSiteBoundaries class provides access to Site Boundaries.
	/// </summary>
	public class SMSSiteBoundaries
	{
		/// <summary>
		/// The collections are created once and reused: RefreshSettings clears them rather than
		/// replacing them, so references a caller holds stay valid across refreshes.
		/// </summary>
		private SMSSiteSettings m_oSiteSettings = null;
		private SMSSiteBoundaryIPSubnetCollection m_cIPSubnets = new SMSSiteBoundaryIPSubnetCollection();
		private SMSSiteBoundaryADSiteCollection m_cADSites = new SMSSiteBoundaryADSiteCollection();

		internal SMSSiteBoundaries(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings = oSiteSettings;
			// Loads at once, so a new instance already mirrors the stored boundaries.
			RefreshSettings();
		}

		/// <summary>
		/// The setters swap in another collection; RefreshSettings and SaveSettings then work on
		/// whichever collection is assigned, and a null one makes them throw
		/// NullReferenceException.
		/// </summary>
		public SMSSiteBoundaryIPSubnetCollection IPSubnets { get { return m_cIPSubnets; } set { m_cIPSubnets = value; } }
		public SMSSiteBoundaryADSiteCollection ADSites { get { return m_cADSites; } set { m_cADSites = value; } }

		/// <summary>
		/// Discards any unsaved edits in both collections and reloads them from the site assignment
		/// object.
		/// </summary>
		public void RefreshSettings()
		{
			IPSubnets.Clear();
			ADSites.Clear();

			// Lets get the spec...
			ManagementObject oSPEC = m_oSiteSettings.SMS_SCI_SiteAssignment;
			// AssignDetails and AssignTypes are parallel arrays: element i of one describes
			// element i of the other.
			Array arrDetails = (Array) oSPEC.GetPropertyValue("AssignDetails");
			Array arrTypes = (Array) oSPEC.GetPropertyValue("AssignTypes");


			// If either property is null, the collections stay empty after the Clear calls above.
			if (arrDetails != null && arrTypes != null)
			{
				// Bounds come from the details array; the types array is read with the same index.
				for (int i = arrDetails.GetLowerBound(0); i <= arrDetails.GetUpperBound(0); i++)
				{
					// Lowercasing makes the type match case-insensitive, so the IP Subnets text
					// that SaveSettings writes comes back as ip subnets.
					string sType = ((string)arrTypes.GetValue(i)).ToLower();
					string sDetail = (string)arrDetails.GetValue(i);

					// Add drops entries matching an existing one ignoring case, and other types
					// are skipped, so the collections can hold fewer items than the arrays.
					if (sType == "ip subnets") IPSubnets.Add(new SMSSiteBoundaryIPSubnet(sDetail));				
					else if (sType == "ad site name") ADSites.Add(new SMSSiteBoundaryADSite(sDetail));
				}
			}
		}

		/// <summary>
		/// Rebuilds both arrays from the collections and writes them, replacing the stored lists as
		/// a whole; anything removed from a collection disappears from the server.
		/// </summary>
		public void SaveSettings()
		{
			// Lets get the spec...
			ManagementObject oSPEC = m_oSiteSettings.SMS_SCI_SiteAssignment;

			// One slot per boundary, e.g. 2 subnets and 1 AD site give arrays of length 3, with
			// the subnets at indexes 0 and 1 and the AD site at 2.
			int iCount = IPSubnets.Count + ADSites.Count;

			int iIndex = 0;
			string[] arrDetails = new string[iCount];
			string[] arrTypes = new string[iCount];

			foreach (SMSSiteBoundaryIPSubnet oItem in IPSubnets)
			{
				arrDetails[iIndex] = oItem.Subnet;
				// This casing is what gets stored; RefreshSettings compares in lowercase, so a
				// round trip matches.
				arrTypes[iIndex] = "IP Subnets";
				iIndex++;
			}
			foreach (SMSSiteBoundaryADSite oItem in ADSites)
			{
				arrDetails[iIndex] = oItem.ADSiteName;
				arrTypes[iIndex] = "AD Site Name";
				iIndex++;
			}

			// Both arrays are set before a single Put, so the stored pair stays aligned.
			oSPEC.SetPropertyValue("AssignDetails", arrDetails);
			oSPEC.SetPropertyValue("AssignTypes", arrTypes);
			oSPEC.Put(new PutOptions(m_oSiteSettings.Context));
			m_oSiteSettings.AutoCommit();
		}
	}

	/// <summary>
	/// The SMSSiteBoundaryIPSubnet class.
	/// </summary>
	public class SMSSiteBoundaryIPSubnet
	{
		/// <summary>
		/// Public field, stored as given with no format check.
		/// </summary>
		public string Subnet;
		public SMSSiteBoundaryIPSubnet(string sSubnet) { Subnet = sSubnet; }
	}

	/// <summary>
	/// The SMSSiteBoundaryIPSubnetCollection class.
	/// </summary>
	public class SMSSiteBoundaryIPSubnetCollection : IEnumerable
	{
		/// <summary>
		/// Items keep insertion order, which SaveSettings preserves when it writes the array.
		/// </summary>
		private ArrayList m_alItems = new ArrayList();
		internal SMSSiteBoundaryIPSubnetCollection() {}

		public int Count { get { return m_alItems.Count; } }
		public void Clear() { m_alItems.Clear(); }

		/// <summary>
		/// Compares case-insensitively by lowercasing both sides; an empty list returns false
		/// without touching the argument, while a null argument throws NullReferenceException once
		/// there is an item.
		/// </summary>
		public bool Contains(string sSubnet)
		{
			foreach (SMSSiteBoundaryIPSubnet oItem in m_alItems)
				if (oItem.Subnet.ToLower() == sSubnet.ToLower()) return true;
			return false;
		}

		public void Add(SMSSiteBoundaryIPSubnet oItem)
		{
			if (!this.Contains(oItem.Subnet)) m_alItems.Add(oItem);
		}

		/// <summary>
		/// ArrayList.Remove uses Equals, which this item class does not override, so only the same
		/// instance is removed; a new object with an equal subnet is left in place.
		/// </summary>
		public void Remove(SMSSiteBoundaryIPSubnet oItem) { m_alItems.Remove(oItem); }
		public void Remove(string sSubNet)
		{
			// Unlike Contains, this match is case-sensitive, so an entry that Contains reports can
			// be missed here.
			foreach (SMSSiteBoundaryIPSubnet oItem in m_alItems)
				if (oItem.Subnet == sSubNet)
				{
					m_alItems.Remove(oItem);
					// Leaving the loop right after the removal is required: continuing a foreach
					// over an ArrayList after changing it throws InvalidOperationException.
					break;
				}
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException for an index outside 0 to Count minus 1.
		/// </summary>
		public void RemoveAt(int iIndex) { m_alItems.RemoveAt(iIndex); }

		public SMSSiteBoundaryIPSubnet this[int iIndex] 
		{
			get { return (SMSSiteBoundaryIPSubnet) m_alItems[iIndex]; }
		}

		/// <summary>
		/// Enumerates the live list, so changing the collection during a foreach throws.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_alItems.GetEnumerator(); }
	}

	/// <summary>
	/// The SMSSiteBoundaryADSite class.
	/// </summary>
	public class SMSSiteBoundaryADSite
	{
		public string ADSiteName;
		public SMSSiteBoundaryADSite(string sADSiteName) { ADSiteName = sADSiteName; }
	}

	/// <summary>
	/// The SMSSiteBoundaryADSiteCollection class.
	/// </summary>
	public class SMSSiteBoundaryADSiteCollection : IEnumerable
	{
		private ArrayList m_alItems = new ArrayList();
		internal SMSSiteBoundaryADSiteCollection() {}

		public int Count { get { return m_alItems.Count; } }
		public void Clear() { m_alItems.Clear(); }

		/// <summary>
		/// Same case-insensitive rule as the subnet collection, applied to ADSiteName.
		/// </summary>
		public bool Contains(string sADSiteName)
		{
			foreach (SMSSiteBoundaryADSite oItem in m_alItems)
				if (oItem.ADSiteName.ToLower() == sADSiteName.ToLower()) return true;
			return false;
		}

		public void Add(SMSSiteBoundaryADSite oItem)
		{
			// Duplicates by name, ignoring case, are ignored without notice.
			if (!this.Contains(oItem.ADSiteName)) m_alItems.Add(oItem);
		}

		/// <summary>
		/// Removes only the same instance, since SMSSiteBoundaryADSite does not override Equals.
		/// </summary>
		public void Remove(SMSSiteBoundaryADSite oItem) { m_alItems.Remove(oItem); }
		public void Remove(string sADSiteName) 
		{
			// Case-sensitive exact match, unlike Contains.
			foreach (SMSSiteBoundaryADSite oItem in m_alItems)
				if (oItem.ADSiteName == sADSiteName)
				{
					m_alItems.Remove(oItem);
					// Stops after the first removal, because continuing the foreach over a changed
					// ArrayList would throw.
					break;
				}
		}

		public void RemoveAt(int iIndex) { m_alItems.RemoveAt(iIndex); }

		public SMSSiteBoundaryADSite this[int iIndex] 
		{
			get { return (SMSSiteBoundaryADSite) m_alItems[iIndex]; }
		}

		public IEnumerator GetEnumerator() { return m_alItems.GetEnumerator(); }
	}

	/// <summary>
	/// The SMSRoamingBoundaries class provides access to Roaming Boundaries.
	/// </summary>
	public class SMSRoamingBoundaries
	{
		private SMSSiteSettings m_oSiteSettings = null;
		/// <summary>
		/// The three collections live as long as this object and are cleared, not replaced, on
		/// refresh.
		/// </summary>
		private SMSRoamingBoundaryIPSubnetCollection m_cIPSubnets = new SMSRoamingBoundaryIPSubnetCollection();
		private SMSRoamingBoundaryADSiteCollection m_cADSites = new SMSRoamingBoundaryADSiteCollection();
		private SMSRoamingBoundaryIPRangeCollection m_cIPRanges = new SMSRoamingBoundaryIPRangeCollection();

		internal SMSRoamingBoundaries(SMSSiteSettings oSiteSettings)
		{
			m_oSiteSettings = oSiteSettings;
			// Loads at once, so a new instance already mirrors the stored roaming boundaries.
			RefreshSettings();
		}

		public SMSRoamingBoundaryIPSubnetCollection IPSubnets { get { return m_cIPSubnets; } set { m_cIPSubnets = value; } }
		public SMSRoamingBoundaryADSiteCollection ADSites { get { return m_cADSites; } set { m_cADSites = value; } }
		public SMSRoamingBoundaryIPRangeCollection IPRanges { get { return m_cIPRanges; } set { m_cIPRanges = value; } }
		
		/// <summary>
		/// Reloads from the roaming boundary object, discarding unsaved edits in all three
		/// collections.
		/// </summary>
		public void RefreshSettings()
		{
			m_cIPSubnets.Clear();
			m_cADSites.Clear();
			m_cIPRanges.Clear();

			// Lets get the spec...
			ManagementObject oSPEC = m_oSiteSettings.SMS_SCI_RoamingBoundary;
			// Details, Types and Flags are parallel arrays indexed together; all three must be
			// present, or nothing is loaded.
			Array arrDetails = (Array) oSPEC.GetPropertyValue("Details");
			Array arrTypes = (Array) oSPEC.GetPropertyValue("Types");
			Array arrFlags = (Array) oSPEC.GetPropertyValue("Flags");


			if (arrDetails != null && arrTypes != null && arrFlags != null)
			{
				for (int i = arrDetails.GetLowerBound(0); i <= arrDetails.GetUpperBound(0); i++)
				{
					string sType = ((string)arrTypes.GetValue(i)).ToLower();
					string sDetail = (string)arrDetails.GetValue(i);
					// The unboxing cast needs each element to be a boxed uint; another numeric
					// type throws InvalidCastException.
					uint uiFlag = (uint)arrFlags.GetValue(i);
					// Only a flag of 0 counts as local; any other value, e.g. 2, reads as
					// non-local, and SaveSettings writes it back as 1.
					bool bLocalRoamingBoundary = (uiFlag == 0 ? true : false);

					if (sType == "ip subnets") m_cIPSubnets.Add(new SMSRoamingBoundaryIPSubnet(sDetail, bLocalRoamingBoundary));
					else if (sType == "ad site name") m_cADSites.Add(new SMSRoamingBoundaryADSite(sDetail, bLocalRoamingBoundary));
					else if (sType == "ip ranges")
					{
						// A range is stored as start-end in one string; only the first two parts
						// of the split are used, and a detail with no dash makes arrIPs[1] throw
						// IndexOutOfRangeException.
						string[] arrIPs = sDetail.Split('-');
						m_cIPRanges.Add(new SMSRoamingBoundaryIPRange(arrIPs[0], arrIPs[1], bLocalRoamingBoundary));
					}
				}
			}
		}
		
		/// <summary>
		/// Writes all three arrays back in one Put, replacing the stored lists: subnets first, then
		/// AD sites, then IP ranges.
		/// </summary>
		public void SaveSettings()
		{
			// Lets get the spec...
			ManagementObject oSPEC = m_oSiteSettings.SMS_SCI_RoamingBoundary;

			// E.g. 1 subnet, no AD sites and 2 ranges give arrays of length 3, with the ranges at
			// indexes 1 and 2.
			int iCount = IPSubnets.Count + ADSites.Count + IPRanges.Count;

			int iIndex = 0;
			string[] arrDetails = new string[iCount];
			string[] arrTypes = new string[iCount];
			uint[]   arrFlags = new uint[iCount];

			foreach (SMSRoamingBoundaryIPSubnet oItem in IPSubnets)
			{
				arrDetails[iIndex] = oItem.Subnet;
				arrTypes[iIndex] = "IP Subnets";
				// Local maps to 0 and non-local to 1, the inverse of the test in RefreshSettings.
				arrFlags[iIndex] = (uint)(oItem.LocalRoamingBoundary ? 0 : 1);
				iIndex++;
			}
			foreach (SMSRoamingBoundaryADSite oItem in ADSites)
			{
				arrDetails[iIndex] = oItem.ADSiteName;
				arrTypes[iIndex] = "AD Site Name";
				arrFlags[iIndex] = (uint)(oItem.LocalRoamingBoundary ? 0 : 1);
				iIndex++;
			}
			foreach (SMSRoamingBoundaryIPRange oItem in IPRanges) 
			{
				// Joins the two ends with a dash, the form RefreshSettings splits on.
				arrDetails[iIndex] = oItem.StartingIP + "-" + oItem.EndingIP;
				arrTypes[iIndex] = "IP Ranges";
				arrFlags[iIndex] = (uint)(oItem.LocalRoamingBoundary ? 0 : 1);
				iIndex++;
			}

			// All three arrays are set before the single Put, so the stored triple stays aligned.
			oSPEC.SetPropertyValue("Details", arrDetails);
			oSPEC.SetPropertyValue("Types", arrTypes);
			oSPEC.SetPropertyValue("Flags", arrFlags);
			oSPEC.Put(new PutOptions(m_oSiteSettings.Context));
			m_oSiteSettings.AutoCommit();
		}
	}

	/// <summary>
	/// The SMSRoamingBoundaryIPSubnet class.
	/// </summary>
	public class SMSRoamingBoundaryIPSubnet
	{
		public string Subnet;
		/// <summary>
		/// True when the stored flag was 0; SaveSettings turns it back into 0 or 1.
		/// </summary>
		public bool LocalRoamingBoundary;

		public SMSRoamingBoundaryIPSubnet(string sSubnet, bool bLocalRoamingBoundary)
		{
			Subnet = sSubnet;
			LocalRoamingBoundary = bLocalRoamingBoundary;
		}
	}

	/// <summary>
	/// The SMSRoamingBoundaryIPSubnetCollection class.
	/// </summary>
	public class SMSRoamingBoundaryIPSubnetCollection : IEnumerable
	{
		private ArrayList m_alItems = new ArrayList();
		internal SMSRoamingBoundaryIPSubnetCollection() {}

		public int Count { get { return m_alItems.Count; } }
		public void Clear() { m_alItems.Clear(); }

		/// <summary>
		/// Duplicates are judged by subnet text only, so two entries with the same subnet but
		/// different LocalRoamingBoundary values cannot both be held; the first one added is kept.
		/// </summary>
		public bool Contains(string sSubnet)
		{
			foreach (SMSRoamingBoundaryIPSubnet oItem in m_alItems)
				if (oItem.Subnet.ToLower() == sSubnet.ToLower()) return true;
			return false;
		}

		public void Add(SMSRoamingBoundaryIPSubnet oItem)
		{
			if (!this.Contains(oItem.Subnet)) m_alItems.Add(oItem);
		}

		/// <summary>
		/// Removes only the same instance, since this item class does not override Equals.
		/// </summary>
		public void Remove(SMSRoamingBoundaryIPSubnet oItem) { m_alItems.Remove(oItem); }
		public void Remove(string sSubnet)
		{
			// Case-sensitive exact match, unlike Contains.
			foreach (SMSRoamingBoundaryIPSubnet oItem in m_alItems)
				if (oItem.Subnet == sSubnet)
				{
					m_alItems.Remove(oItem);
					// Leaving the loop here avoids the InvalidOperationException that continuing a
					// foreach over a changed ArrayList throws.
					break;
				}
		}
		/// <summary>
		/// Throws ArgumentOutOfRangeException for an index outside 0 to Count minus 1.
		/// </summary>
		public void RemoveAt(int iIndex) { m_alItems.RemoveAt(iIndex); }

		public SMSRoamingBoundaryIPSubnet this[int iIndex] 
		{
			get { return (SMSRoamingBoundaryIPSubnet) m_alItems[iIndex]; }
		}

		/// <summary>
		/// Enumerates the live list, so the collection must not change during a foreach.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_alItems.GetEnumerator(); }
	}
	#endregion
}

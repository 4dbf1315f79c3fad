/*
 * Each collection wraps a private ArrayList that only its own methods touch. Add calls Contains
 * first, so a new item whose key matches an existing one, ignoring case, is silently dropped and
 * the old entry keeps its own local flag. Keys are lowered on both sides before comparing, so a
 * null key in the list or the argument throws. Collections can only be created inside this
 * library, because their constructors are internal.
 */
using System;
using System.Collections;

namespace Microsoft.SystemsManagementServer.Automation
{
	public class SMSRoamingBoundaryADSite
	{
		public string ADSiteName;
		public bool   LocalRoamingBoundary;

		public SMSRoamingBoundaryADSite(string sADSiteName, bool bLocalRoamingBoundary)
		{
			ADSiteName = sADSiteName;
			LocalRoamingBoundary = bLocalRoamingBoundary;
		}

	}

	public class SMSRoamingBoundaryADSiteCollection: IEnumerable
	{
		private ArrayList m_alItems = new ArrayList();

		internal SMSRoamingBoundaryADSiteCollection()
		{

		}

		public int Count
		{
			get
			{
				return m_alItems.Count;
			}
		}

		public void Clear()
		{
			m_alItems.Clear();
		}
		
		public bool Contains(string sADSiteName)
		{
			// This is a linear scan, so "Default-Site" and "default-site" match and Contains
			// returns true.
			foreach(SMSRoamingBoundaryADSite oItem in m_alItems)
			{
				if(oItem.ADSiteName.ToLower() == sADSiteName.ToLower())
				{
					return true;
				}
			}
			return false;
		}

		public void Add(SMSRoamingBoundaryADSite oItem)
		{
			if(!Contains(oItem.ADSiteName))
			{
				m_alItems.Add(oItem);
			}
		}

		public void Remove(SMSRoamingBoundaryADSite oItem)
		{
			// This matches by reference, because the site class does not override Equals, so a new
			// object with the same name is not removed.
			m_alItems.Remove(oItem);
		}

		public void Remove(string sADSiteName)
		{
			foreach(SMSRoamingBoundaryADSite oItem in m_alItems)
			{
				// Unlike Contains, this comparison is case-sensitive, so only a name with the same
				// casing is removed.
				if(oItem.ADSiteName == sADSiteName)
				{
					m_alItems.Remove(oItem);
					// Returning right after the removal keeps the foreach from advancing an
					// enumerator that the change has invalidated, which would throw.
					return;
				}
			}
		}

		public void RemoveAt(int iIndex)
		{
			m_alItems.RemoveAt(iIndex);
		}

		public SMSRoamingBoundaryADSite this[int iIndex]
		{
			get
			{
				return (SMSRoamingBoundaryADSite)m_alItems[iIndex];
			}
		}
		public System.Collections.IEnumerator GetEnumerator()
		{
			return m_alItems.GetEnumerator();
		}
	}

	public class SMSRoamingBoundaryIPRange
	{
		
		public string StartingIP;
		public string EndingIP;
		public bool LocalRoamingBoundary;

		public SMSRoamingBoundaryIPRange(string sStartingIP, string sEndingIP, bool bLocalRoamingBoundary)
		{
			StartingIP = sStartingIP;
			EndingIP = sEndingIP;
			LocalRoamingBoundary = bLocalRoamingBoundary;
		}

	}

	public class SMSRoamingBoundaryIPRangeCollection: IEnumerable
	{
		private ArrayList m_alItems = new ArrayList();

		internal SMSRoamingBoundaryIPRangeCollection()
		{

		}

		public int Count
		{
			get
			{
				return m_alItems.Count;
			}
		}

		public void Clear()
		{
			m_alItems.Clear();
		}

		public bool Contains(string sStartingIP, string sEndingIP)
		{
			foreach(SMSRoamingBoundaryIPRange oItem in m_alItems)
			{
				// Both ends must match, ignoring case, so a range that shares only its start is a
				// separate entry.
				if( (oItem.StartingIP.ToLower() == sStartingIP.ToLower() ) && 
					(oItem.EndingIP.ToLower() == sEndingIP.ToLower() ) )
				{
					return true;
				}
			}
			return false;
		}

		public void Add(SMSRoamingBoundaryIPRange oItem)
		{
			if(!Contains(oItem.StartingIP, oItem.EndingIP))
			{
				m_alItems.Add(oItem);
			}
		}

		public void Remove(SMSRoamingBoundaryIPRange oItem)
		{
			m_alItems.Remove(oItem);
		}

		public void Remove(string sStartingIP, string sEndingIP)
		{
			foreach(SMSRoamingBoundaryIPRange oItem in m_alItems)
			{
				// Both ends are compared with exact case here, unlike Contains.
				if( (oItem.StartingIP == sStartingIP ) && 
					(oItem.EndingIP == sEndingIP ) )
				{
					m_alItems.Remove(oItem);
					// Leaving the loop at once avoids using the invalidated enumerator.
					return;
				}
			}
		}

		public void RemoveAt(int iIndex)
		{
			m_alItems.RemoveAt(iIndex);
		}

		public SMSRoamingBoundaryIPRange this[int iIndex]
		{
			get
			{
				return (SMSRoamingBoundaryIPRange)m_alItems[iIndex];
			}
		}
		public System.Collections.IEnumerator GetEnumerator()
		{
			return m_alItems.GetEnumerator();
		}
	}
}

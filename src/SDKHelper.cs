/*
 * Holds static helpers shared by the schedule tokens and the permission classes. Two methods
 * convert between DateTime and the fixed-width WMI date string. CreateSysResUse builds an unsaved
 * SMS_SCI_SysResUse instance for a site system, using the path and type helpers below.
 * EscapeWMIString prepares user names for use inside quoted WMI object paths.
 */
using System;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation
{
	/// <summary>
	/// Static Class.  It's just used to do some handy functions required by the SMS SDK
	/// </summary>
	public class SDKHelper
	{
		/// <summary>
		/// Converts a date object to an SMSTime StartTime datatype, used when setting the start time of a schedule token.
		/// </summary>
		/// <param name="oDate">The DateTime object</param>
		/// <returns>A string formatted to what SMS normally uses for this type of formatting</returns>
		public static string ConvertDateTimeToSMSTime(DateTime oDate) {
			string sReturn;

			// Each part is zero-padded to a fixed width, so 7 March 2004 09:05:00 becomes
			// "20040307090500.000000+***". The fraction is always zero, and the asterisks leave
			// the UTC offset unspecified. DateTime.Kind is not consulted.
			sReturn = 	Convert.ToString(oDate.Year).PadLeft(4, '0') + 
						Convert.ToString(oDate.Month).PadLeft(2, '0') + 
						Convert.ToString(oDate.Day).PadLeft(2, '0') + 
						Convert.ToString(oDate.Hour).PadLeft(2, '0') + 
						Convert.ToString(oDate.Minute).PadLeft(2, '0') + 
						Convert.ToString(oDate.Second).PadLeft(2, '0') + ".000000+***";

			return sReturn;		
		}

		/// <summary>
		/// Takes a wmi sms time and converts it into the appropriate datetime.
		/// </summary>
		/// <param name="sDateTime">The sms time datetime in string format</param>
		/// <returns>A datetime object with the appropriate time</returns>
		public static DateTime ConvertSMSTimeToDateTime(string sDateTime) {
			UInt16 iYear;
			UInt16 iMonth;
			UInt16 iDay;
			UInt16 iHour;
			UInt16 iMinute;
			UInt16 iSecond;
			DateTime dtDate;

			// Fields are read from fixed offsets in the first 14 characters, so the fraction and
			// offset are ignored. A shorter string throws ArgumentOutOfRangeException, a non-digit
			// field throws FormatException, and the DateTime constructor rejects an impossible
			// date.
			iYear = Convert.ToUInt16(sDateTime.Substring(0, 4));
			iMonth = Convert.ToUInt16(sDateTime.Substring(4, 2));
			iDay = Convert.ToUInt16(sDateTime.Substring(6, 2));
			iHour = Convert.ToUInt16(sDateTime.Substring(8, 2));
			iMinute = Convert.ToUInt16(sDateTime.Substring(10, 2));
			iSecond = Convert.ToUInt16(sDateTime.Substring(12, 2));

			// The result has DateTimeKind.Unspecified, and a round trip through
			// ConvertDateTimeToSMSTime loses any sub-second part.
			dtDate = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);

			return dtDate;
		}

		/// <summary>
		/// Used for Site Settings - Creates a new Site System
		/// </summary>
		/// <param name="oSiteSettings">The site settings object</param>
		/// <param name="eSiteSystemType">The type of site system</param>
		/// <param name="sName">The name of the site system</param>
		/// <param name="sRoleName">The role member of the site system</param>
		/// <returns>The site system</returns>
		internal static ManagementObject CreateSysResUse(SMSSiteSettings oSiteSettings, SiteSystemTypes eSiteSystemType, string sName, string sRoleName) {
			
			string sNetworkOSPath;
			sNetworkOSPath = sName;

			// Attempt to user "\\" before NetworkOSPath, if it starts with it, because that's what WMI prefers to use in these types of commands.
			if (! sNetworkOSPath.StartsWith("\\\\"))
				sNetworkOSPath = "\\\\" + sNetworkOSPath;

			ManagementClass oSysResUse;
			ManagementObject oNewSysRes;
			string sNALType;
			string sNALPath;

			// ManagementClass.CreateInstance only creates the instance locally, so the object is
			// returned unsaved and the caller must put it.
			oSysResUse = oSiteSettings.Connection.GetClass("SMS_SCI_SysResUse", oSiteSettings.Context);
			oNewSysRes = oSysResUse.CreateInstance();

			// Converts the type of site system built-in to the object representation into the database representation of the type
			sNALType = GetStringFromSiteSystemType(eSiteSystemType);
			// Calculate the NAL path in the same way that SMSAdmin does
			sNALPath = CreateNALPath(sNetworkOSPath, oSiteSettings.SiteCode);

			oNewSysRes.SetPropertyValue("SiteCode", oSiteSettings.SiteCode);
			oNewSysRes.SetPropertyValue("RoleName", sRoleName);
			oNewSysRes.SetPropertyValue("NetworkOSPath", sNetworkOSPath);
			oNewSysRes.SetPropertyValue("NALType", sNALType);
			oNewSysRes.SetPropertyValue("NALPath", sNALPath);
			oNewSysRes.SetPropertyValue("ItemType", "System Resource Usage");
			// ItemName joins the NAL path and the role name with a comma, so it depends on both
			// values computed above.
			oNewSysRes.SetPropertyValue("ItemName", sNALPath + "," + sRoleName);

			return oNewSysRes;
		}

		/// <summary>
		/// Converts a string (as stored in the SMS Database) into the enumeration of site system types
		/// </summary>
		/// <param name="sSiteSystemType">String representation of the Site System Types</param>
		/// <returns>Site System Types</returns>
		internal static SiteSystemTypes GetSiteSystemTypeFromString(string sSiteSystemType) {
			// The match is exact and case-sensitive; any other string, null included, maps to
			// WindowsNTServer.
			if (sSiteSystemType == "Windows NT Server") {
				return SiteSystemTypes.WindowsNTServer;
			}
			else if(sSiteSystemType == "Windows NT Share") {
				return SiteSystemTypes.WindowsNTShare;
			}
			return SiteSystemTypes.WindowsNTServer;
		}

		/// <summary>
		/// Converts the enumeration of site system types into a string (as it's stored in the SMS Database)
		/// </summary>
		/// <param name="eSiteSystemType">Site System Type enumeration</param>
		/// <returns>A string representation of that type</returns>
		internal static string GetStringFromSiteSystemType(SiteSystemTypes eSiteSystemType) {
			// Any enum value other than the two handled cases falls back to the server string,
			// which mirrors GetSiteSystemTypeFromString.
			switch (eSiteSystemType) {
				case SiteSystemTypes.WindowsNTServer:
					return "Windows NT Server";
				case SiteSystemTypes.WindowsNTShare:
					return "Windows NT Share";
			}
			return "Windows NT Server";
		}

		/// <summary>
		/// Calculates a NALPath for a sysresuse based upon it's information, just like the SMS Admin Console does.
		/// </summary>
		/// <param name="sNetworkOSPath">Network OS of the site system</param>
		/// <param name="sSiteCode">Sitecode of the Current Site</param>
		/// <returns>An NAL Path for a sysresuse object</returns>
		internal static string CreateNALPath(string sNetworkOSPath, string sSiteCode) {
			// For \\srv and site ABC the result is ["Display=\\srv\"]MSWNET:["SMS_SITE=ABC"]\\srv\
			// so the network path appears twice, once with a trailing backslash inside the display
			// part and once at the end.
			return "[\"Display=" + sNetworkOSPath + "\\\"]MSWNET:[\"SMS_SITE=" + sSiteCode + "\"]" + sNetworkOSPath + "\\";
		}

		/// <summary>
		/// Helper function used to escape special characters (specifically backslash and double quote) with the appropriate IMWBEM Unicode Standard
		/// </summary>
		/// <param name="sString">The String to escape</param>
		/// <returns>The new string</returns>
		internal static string EscapeWMIString(string sString) {
			sString = sString.Replace("\\", @"\\");
			return sString.Replace("\"", @"\""");
		}
	}
}

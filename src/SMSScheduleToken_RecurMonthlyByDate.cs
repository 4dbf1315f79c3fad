/*
 * Models a schedule that recurs on a fixed day of the month, every N months. GetWMIToken writes
 * MonthDay and NumberOfMonths onto a new SMS_ST_RecurMonthlyByDate instance, along with the base
 * StartTime and IsGMT. EncodeSecondDWORD packs the same two numbers into the second word of the
 * packed schedule. A MonthDay of 0 passes through both forms unchanged, and ToString shows it as
 * the last day of the month.
 */
using System;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation 
{
	/// <summary>
	/// This class represents a monthly schedule by day.  This class can only represent a schedule token, 
	/// not the complete schedule, because it has no knowledge of time zones vs. schedule tokens vs. recurring schedule tokens.
	/// </summary>
	/// <remarks>
	///  This class isn't context aware, so if a different provider snag the object it would dynamically be upgraded and the context used to provide that new provider would no longer
	///  be valid.  Please dispose of this object after you're done with it especially if it is stored between function calls.
	/// </remarks>
	public sealed class SMSScheduleToken_RecurMonthlyByDate : SMSScheduleToken
	{
		/// <summary>
		/// Which day of the month this schedule occurs on, avoid the use of 0.
		/// </summary>
		public int MonthDay;

		/// <summary>
		/// The number of months that this schedule goes by in terms of it's occurances
		/// </summary>
		public int NumberOfMonths;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iMonthDay">The day of the month this schedule is effective for</param>
		/// <param name="iNumberOfMonths">How many months this schedule goes by in regards its occurances</param>
		/// <param name="dStartTime">When this event becomes effective</param>
		/// <param name="bIsGMT">Is this schedule FMT or local time?</param>
		public SMSScheduleToken_RecurMonthlyByDate(int iMonthDay, int iNumberOfMonths, DateTime dStartTime, bool bIsGMT) : base (dStartTime, bIsGMT)
		{
			// The two-argument base constructor handles the start time and GMT flag; this body
			// stores only the day and the interval.
			MonthDay = iMonthDay;
			NumberOfMonths = iNumberOfMonths;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iMonthDay">The day of the month this schedule is effective for</param>
		/// <param name="iNumberOfMonths">How many months this schedule goes by in regards its occurances</param>
		/// <param name="dStartTime">When this event becomes effective</param>
		public SMSScheduleToken_RecurMonthlyByDate(int iMonthDay, int iNumberOfMonths, DateTime dStartTime) : base (dStartTime)
		{
			// Relies on the one-argument base constructor for the value of IsGMT.
			MonthDay = iMonthDay;
			NumberOfMonths = iNumberOfMonths;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iMonthDay">The day of the month this schedule is effective for</param>
		/// <param name="iNumberOfMonths">How many months this schedule goes by in regards its occurances</param>
		public SMSScheduleToken_RecurMonthlyByDate(int iMonthDay, int iNumberOfMonths) 
		{
			// The start time and GMT flag are left to the base class's parameterless constructor.
			MonthDay = iMonthDay;
			NumberOfMonths = iNumberOfMonths;
		}

		/// <summary>
		/// Returns the WMI Version of this schedule token
		/// </summary>
		/// <param name="oConnection">The WMI Connection</param>
		/// <returns>A ManagementObject representing the WMI Version of this schedule token.</returns>
		public override ManagementObject GetWMIToken(WMIConnection oConnection) {
			ManagementObject oWMIToken;

			// The values are copied exactly as the fields hold them at call time, and the instance
			// is not written to the server here.
			oWMIToken = oConnection.CreateInstance("SMS_ST_RecurMonthlyByDate");
			oWMIToken.SetPropertyValue("StartTime", SDKHelper.ConvertDateTimeToSMSTime(StartTime));
			oWMIToken.SetPropertyValue("IsGMT", IsGMT);
			oWMIToken.SetPropertyValue("MonthDay", MonthDay);
			oWMIToken.SetPropertyValue("ForNumberOfMonths", NumberOfMonths);

			return WithDurations(oWMIToken);
		}

		/// <summary>
		/// Encodes the second DWORD as described in the SMSTime structure
		/// </summary>
		/// <returns>The second DWORD encoded as indicated in the structure</returns>
		internal override UInt32 EncodeSecondDWORD() {
			// Worked example for day 15 every 3 months: 0x00280000 | (15 << 14 = 0x3C000) | (3 <<
			// 10 = 0xC00) = 0x002BCC00. The day fills bits 14-18 (range 0-31) and the months fill
			// bits 10-13 (range 0-15); wider values lose their high bits.
			UInt32 dwValue2;

			// Byte 1 = 40 for this type of schedule
			dwValue2 = SCHED_TOKEN_RECUR_MONTHLY_BY_DATE << 19;
			// Byte 2 = Date of the month for this schedule
			dwValue2 = dwValue2 | ((UInt32) ((MonthDay & MASKBITS_5) << 14));
			// Byte 3 = Number of months for this schedule
			dwValue2 = dwValue2 | ((UInt32) ((NumberOfMonths & MASKBITS_4) << 10));

			return dwValue2;
		}

		/// <summary>
		/// Converts this Token To a friendly string representation
		/// </summary>
		/// <returns>A string representing this token</returns>
		public override string ToString() {
			// The text treats 0 as the last day of the month; any other value is printed as it
			// stands.
			if (MonthDay == 0)
				return "Occurs the last day of every " + NumberOfMonths + " month(s) effective " + StartTime;
			else
				return "Occurs day " + MonthDay + " of every " + NumberOfMonths + " month(s) effective " + StartTime;
		}
	}
}

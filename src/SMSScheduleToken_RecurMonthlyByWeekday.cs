/*
 * Models a schedule that recurs on a given weekday of a given week, every N months, and turns it
 * into the two forms the server accepts. GetWMIToken copies the fields onto a new
 * SMS_ST_RecurMonthlyByWeekday instance, together with StartTime and IsGMT from the base token.
 * EncodeSecondDWORD packs the same values into the second 32-bit word of the packed schedule. Both
 * forms go through GetIDForWeekDay and GetIDForWeekOrder, so they agree with each other. The
 * fields are public and read at call time, so changing them after construction changes every later
 * encoding.
 */
using System;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation 
{
	/// <summary>
	/// This class represents a monthly schedule by week & day.  This class can only represent a schedule token, 
	/// not the complete schedule, because it has no knowledge of time zones vs. schedule tokens vs. recurring schedule tokens.
	/// </summary>
	/// <remarks>
	///  This class isn't context aware, so if a different provider snag the object it would dynamically be upgraded and the context used to provide that new provider would no longer
	///  be valid.  Please dispose of this object after you're done with it especially if it is stored between function calls.
	/// </remarks>
	public sealed class SMSScheduleToken_RecurMonthlyByWeekday : SMSScheduleToken
	{
		/// <summary>
		/// The day of the week in this schedule
		/// </summary>
		public WeekDays WeekDay;
		/// <summary>
		/// The order of the week in each month in this schedule
		/// </summary>
		public WeekOrders WeekOrder;

		/// <summary>
		/// The number of months this schedule goes by each occurance
		/// </summary>
		public int NumberOfMonths;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="eWeekDay">Represents which day of the week the schedule occurs on.</param>
		/// <param name="iNumberOfMonths">How often this schedule recurs in terms of months</param>
		/// <param name="dStartTime">When this schedule becomes effective</param>
		/// <param name="eWeekOrder">Which occurance of the week is the schedule effective for?</param>
		/// <param name="bIsGMT">Is it GMT?</param>
		public SMSScheduleToken_RecurMonthlyByWeekday(WeekDays eWeekDay, WeekOrders eWeekOrder, int iNumberOfMonths, DateTime dStartTime, bool bIsGMT) : base (dStartTime, bIsGMT)
		{
			// Only the three recurrence fields are set here; the two-argument base constructor has
			// already stored the start time and GMT flag before this body runs.
			WeekDay = eWeekDay;
			WeekOrder = eWeekOrder;
			NumberOfMonths = iNumberOfMonths;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="eWeekDay">Represents which day of the week the schedule occurs on.</param>
		/// <param name="iNumberOfMonths">How often this schedule recurs in terms of months</param>
		/// <param name="dStartTime">When this schedule becomes effective</param>
		/// <param name="eWeekOrder">Which occurance of the week is the schedule effective for?</param>
		public SMSScheduleToken_RecurMonthlyByWeekday(WeekDays eWeekDay, WeekOrders eWeekOrder, int iNumberOfMonths, DateTime dStartTime) : base (dStartTime)
		{
			// Chains to the one-argument base constructor, so IsGMT takes whatever value that
			// constructor gives it.
			WeekDay = eWeekDay;
			WeekOrder = eWeekOrder;
			NumberOfMonths = iNumberOfMonths;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="eWeekDay">Represents which day of the week the schedule occurs on.</param>
		/// <param name="iNumberOfMonths">How often this schedule recurs in terms of months</param>
		/// <param name="eWeekOrder">Which occurance of the week is the schedule effective for?</param>
		public SMSScheduleToken_RecurMonthlyByWeekday(WeekDays eWeekDay, WeekOrders eWeekOrder, int iNumberOfMonths)
		{
			// No base arguments are passed, so StartTime and IsGMT come from the base class's
			// parameterless constructor.
			WeekDay = eWeekDay;
			WeekOrder = eWeekOrder;
			NumberOfMonths = iNumberOfMonths;
		}

		/// <summary>
		/// Gets the WMI Object associated with this Schedule Token
		/// </summary>
		/// <param name="oConnection">The connection object representing the WMI connection</param>
		/// <returns>The WMI Object</returns>
		public override ManagementObject GetWMIToken(WMIConnection oConnection) {
			ManagementObject oWMIToken;

			// The instance is only filled in here; nothing in this method writes it to the server,
			// so the caller decides what to do with the returned object.
			oWMIToken = oConnection.CreateInstance("SMS_ST_RecurMonthlyByWeekday");
			oWMIToken.SetPropertyValue("StartTime", SDKHelper.ConvertDateTimeToSMSTime(StartTime));
			oWMIToken.SetPropertyValue("IsGMT", IsGMT);
			// The WMI properties receive the numeric IDs rather than the enum values, and these
			// are the same IDs that EncodeSecondDWORD packs.
			oWMIToken.SetPropertyValue("Day", GetIDForWeekDay(WeekDay));
			oWMIToken.SetPropertyValue("WeekOrder", GetIDForWeekOrder(WeekOrder));
			oWMIToken.SetPropertyValue("ForNumberOfMonths", NumberOfMonths);

			return WithDurations(oWMIToken);
		}

		/// <summary>
		/// Encodes the second DWORD as described in the SMSTime structure
		/// </summary>
		/// <returns>The second DWORD encoded as indicated in the structure</returns>
		internal override UInt32 EncodeSecondDWORD() {
			// Worked example with a weekday ID of 3, 2 months and a week-order ID of 1: 0x00200000
			// | 0x00030000 | 0x2000 | 0x200 = 0x00232200. The weekday sits in bits 16-18, the
			// months in bits 12-15 and the week order in bits 9-11. The masks drop any higher
			// bits, so 17 months encodes the same as 1.
			UInt32 dwValue2;

			// Byte 1 = 32 for this type of schedule
			dwValue2 = SCHED_TOKEN_RECUR_MONTHLY_BY_WEEKDAY << 19;
			// Byte 2 = Day of week for this schedule
			dwValue2 = dwValue2 | ((GetIDForWeekDay(WeekDay) & MASKBITS_3) << 16);
			// Byte 3 = Number of months for this schedule
			dwValue2 = dwValue2 | ((UInt32) ((NumberOfMonths & MASKBITS_4) << 12));
			// Byte 4 = WeekOrder for this schedule
			dwValue2 = dwValue2 | ((GetIDForWeekOrder(WeekOrder) & MASKBITS_3) << 9);

			return dwValue2;
		}

		/// <summary>
		/// Converts this Token To a friendly string representation
		/// </summary>
		/// <returns>A string representing this token</returns>
		public override string ToString() {
			// Enum.GetName returns null for a value outside the enumeration, and concatenation
			// turns that null into an empty word.
			return "Occurs the " + Enum.GetName(typeof(WeekOrders), WeekOrder) + " " + Enum.GetName(typeof(WeekDays), WeekDay) + " of every " + NumberOfMonths + " month(s) effective " + StartTime;
		}
	}
}

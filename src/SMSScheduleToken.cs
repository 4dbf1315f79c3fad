/*
 * Converts schedules between three forms: a 16-character hex string made of two 32-bit words, a
 * WMI schedule object, and the token classes here. The base class holds the start time, durations
 * and GMT flag. GetTokenString packs these shared fields into both words and asks the subclass,
 * through EncodeSecondDWORD, for the recurrence type and its fields. ReadFromTokenString and
 * ReadFromWMIToken go the other way, picking the subclass from the recurrence bits or from the WMI
 * class name. SMSScheduleTokenCollection joins and splits tokens in 16-character steps.
 */
using System;

using System.Management;
using System.Collections;

namespace Microsoft.SystemsManagementServer.Automation {
	public abstract class SMSScheduleToken {
		public int DayDuration;
		public int HourDuration;
		public int MinuteDuration;
		public bool IsGMT;
		public DateTime StartTime;

		public abstract ManagementObject GetWMIToken(WMIConnection oConnection);

		/// <summary>
		/// Returns the second word with the subclass's recurrence type in bits 19-21 and its own
		/// fields below them. GetTokenString then ORs in the durations and the GMT flag, so the
		/// subclass must leave bits 22-31 and bit 0 clear.
		/// </summary>
		internal abstract uint EncodeSecondDWORD();
		/// <summary>
		/// Low-bit masks of 1 to 6 bits, used to clip each field to its width before it is shifted
		/// into place.
		/// </summary>
		internal const uint MASKBITS_6		= 0x3f;
		internal const uint MASKBITS_5		= 0x1f;
		internal const uint MASKBITS_4		= 0x0f;
		internal const uint MASKBITS_3		= 0x07;
		internal const uint MASKBITS_2		= 0x03;
		internal const uint MASKBITS_1		= 0x01;

		/// <summary>
		/// Recurrence type values stored in bits 19-21 of the second word. ReadFromTokenString
		/// switches on the same numbers.
		/// </summary>
		internal const uint SCHED_TOKEN_RECUR_NONE					= 0x1;
        internal const uint SCHED_TOKEN_RECUR_INTERVAL				= 0x2;
        internal const uint SCHED_TOKEN_RECUR_WEEKLY				= 0x3;
        internal const uint SCHED_TOKEN_RECUR_MONTHLY_BY_WEEKDAY	= 0x4;
        internal const uint SCHED_TOKEN_RECUR_MONTHLY_BY_DATE		= 0x5;

		/// <summary>
		/// Durations start at 0 and are public fields, so decoders and callers set them after
		/// construction.
		/// </summary>
		internal SMSScheduleToken(DateTime dStartTime, bool bIsGMT) {
			DayDuration = 0;
			HourDuration = 0;
			MinuteDuration = 0;
			IsGMT = bIsGMT;
			StartTime = dStartTime;
		}
		internal SMSScheduleToken(DateTime dStartTime) : this(dStartTime, false) {}
		internal SMSScheduleToken() : this(new DateTime(1990, 1, 1, 0,0,0,0), false) {}

		public string GetTokenString() {
			uint uiStartMinute = (uint)StartTime.Minute;
			uint uiStartHour = (uint)StartTime.Hour;
			uint uiStartDay = (uint)StartTime.Day;
			uint uiStartMonth = (uint)StartTime.Month;
			uint uiMinuteDuration = (uint)MinuteDuration;

			// The year is stored in 6 bits as an offset from 1970, so it is clamped to 0..63. A
			// year before 1970 decodes as 1970 and a year after 2033 decodes as 2033; for example,
			// 2000 encodes as 30.
			uint uiYear = 0;
			if (StartTime.Year < 1970)
				uiYear = 0;
			else if (StartTime.Year > 2033)
				uiYear = SMSScheduleToken.MASKBITS_6;
			else
				uiYear = (uint)(StartTime.Year - 1970);			// Year


			// First word layout from high to low bits: minute 26-31, hour 21-25, day 16-20, month
			// 12-15, year 6-11, minute duration 0-5. For example, minute 30 and hour 10 contribute
			// 0x78000000 and 0x01400000.
			uint uiFirstToken = 0;
			uiFirstToken |= (uiStartMinute  & MASKBITS_6) << 26;	// Minute
			uiFirstToken |= (uiStartHour & MASKBITS_5) << 21;	// Hour
			uiFirstToken |= (uiStartDay  & MASKBITS_5) << 16;	// Day
			uiFirstToken |= (uiStartMonth & MASKBITS_4) << 12;	// Month
			uiFirstToken |= (uiYear			& MASKBITS_6) << 6;		// Year			(6 bits)
			uiFirstToken |= (uiMinuteDuration		& MASKBITS_6);			// MinuteDuration
			
			// Values wider than their fields are truncated by the masks, so an hour duration of 33
			// is stored as 1.
			uint uiHourSpan = (uint)HourDuration;					// Hours		(5 bits) (I5)
			uint uiDaySpan  = (uint)DayDuration;					// Days			(5 bits) (I4)
			uint uiIsGMT	= (uint)(IsGMT ? 1 : 0);				// InGMT		(1 bit)  (I1)
			// The subclass supplies bits below 22. Hour duration then goes in bits 27-31, day
			// duration in 22-26 and the GMT flag in bit 0.
			uint uiSecToken = EncodeSecondDWORD();

			uiSecToken |= (uiHourSpan & MASKBITS_5) << 27;
			uiSecToken |= (uiDaySpan  & MASKBITS_5) << 22;
			uiSecToken |= (uiIsGMT    & MASKBITS_1);
   		
			// X8 pads each word to eight uppercase hex digits, so every token is exactly 16
			// characters, which ReadFromTokenString and the collection rely on.
			string sRetVal = uiFirstToken.ToString("X8") + uiSecToken.ToString("X8");
			return sRetVal;
		}
		public static SMSScheduleToken ReadFromTokenString(string sScheduleTokenString) {
			// Any length other than 16 is rejected. Non-hex characters make Convert.ToUInt32 throw
			// a FormatException.
			if (sScheduleTokenString.Length != 16)
				throw new ArgumentException("Cannot specify a blank schedule token string");

			string sFirstWord = sScheduleTokenString.Substring(0, 8);
			string sSecWord   = sScheduleTokenString.Substring(8, 8);

			uint uiFirstToken = System.Convert.ToUInt32(sFirstWord, 16);
			uint uiSecondToken = System.Convert.ToUInt32(sSecWord, 16);

			// Field extraction mirrors the shifts and masks in GetTokenString.
			uint uiFirstMinute  =  uiFirstToken >> 26 & MASKBITS_6;
			uint uiFirstHour	= (uiFirstToken >> 21) & MASKBITS_5;
			uint uiFirstDay		= (uiFirstToken >> 16) & MASKBITS_5;
			uint uiFirstMonth	= (uiFirstToken >> 12) & MASKBITS_4;
			uint uiFirstYear	= (uiFirstToken >> 6 ) & MASKBITS_6;
			uint uiFirstMinDur	=  uiFirstToken        & MASKBITS_6 ;

			uint uiSecondHour =  (uiSecondToken >> 27) & MASKBITS_5;
			uint uiSecondDay =	 (uiSecondToken >> 22) & MASKBITS_5;
			
			// Bits 19-21 select the subclass. The values 0, 6 and 7 reach the default case and
			// throw.
			uint uiAlternatePattern = (uiSecondToken >> 19) & MASKBITS_3;

			uint uiSecondIsGMT = (uiSecondToken & MASKBITS_1);

			// Seconds are not encoded and come back as 0. A month or day of 0 in the word makes
			// the DateTime constructor throw ArgumentOutOfRangeException.
			DateTime  dtScheduleStartTime = new DateTime((int)uiFirstYear + 1970, (int)uiFirstMonth, (int)uiFirstDay, (int)uiFirstHour, (int)uiFirstMinute, 0);
			bool bIsGMT = (uiSecondIsGMT == 1 ? true : false);

			SMSScheduleToken oScheduleToken = null;

			switch (uiAlternatePattern) {
				case SCHED_TOKEN_RECUR_NONE:	{
					oScheduleToken = new SMSScheduleToken_NonRecurring(dtScheduleStartTime, bIsGMT);
					break;
				}
				case SCHED_TOKEN_RECUR_INTERVAL:	{
					// Only one span is encoded, so a non-zero minute span decides the type first,
					// then hours. If both are zero the token is read as days, even when the day
					// span is 0. For example, a second word of 0x0011E000 gives type 2 and minute
					// span 15.
					uint uiRecurMin = (uiSecondToken >> 13) & MASKBITS_6;
					uint uiRecurHr = (uiSecondToken >> 8) & MASKBITS_5;
					uint uiRecurDays = (uiSecondToken >> 3) & MASKBITS_5;

					IntervalTypes eRecurIntervalType = IntervalTypes.Days;
					uint uiInterval = uiRecurDays;
					if (uiRecurMin > 0x0) {
						eRecurIntervalType = IntervalTypes.Minutes;
						uiInterval = uiRecurMin;
					} else if (uiRecurHr > 0x0) {
						eRecurIntervalType = IntervalTypes.Hours;
						uiInterval = uiRecurHr;
					}
					oScheduleToken = new SMSScheduleToken_RecurInterval(eRecurIntervalType, (int)uiInterval, dtScheduleStartTime, bIsGMT);
					break;
				}
				case SCHED_TOKEN_RECUR_WEEKLY:	{
					// Weekday ID in bits 16-18 and week count in bits 13-15, matching the weekly
					// encoder, so the week count holds 0..7.
					uint uiWeekly_WeekDay = (uiSecondToken >> 16) & MASKBITS_3;
					uint uiWeekly_NumWeeks = (uiSecondToken >> 13) & MASKBITS_3;

					WeekDays eWeekDay = GetWeekDayFromID(uiWeekly_WeekDay);
					oScheduleToken = new SMSScheduleToken_RecurWeekly(eWeekDay, (int)uiWeekly_NumWeeks, dtScheduleStartTime, bIsGMT);
					break;
				}
				case SCHED_TOKEN_RECUR_MONTHLY_BY_WEEKDAY:	{
					// Weekday in bits 16-18, month count in bits 12-15 and week order in bits
					// 9-11.
					uint uiMonWeekday_WeekDay = (uiSecondToken >> 16) & MASKBITS_3;
					uint uiMonWeekday_NumMonths = (uiSecondToken >> 12) & MASKBITS_4;
					uint uiMonWeekday_WeekOrder = (uiSecondToken >> 9) & MASKBITS_3;

					WeekDays eWeekDay = GetWeekDayFromID(uiMonWeekday_WeekDay);
					WeekOrders eWeekOrder = GetWeekOrderFromID(uiMonWeekday_WeekOrder);
					oScheduleToken = new SMSScheduleToken_RecurMonthlyByWeekday(eWeekDay, eWeekOrder, (int)uiMonWeekday_NumMonths, dtScheduleStartTime, bIsGMT);
					break;
				}
				case SCHED_TOKEN_RECUR_MONTHLY_BY_DATE:	{
					// Day of month in bits 14-18 and month count in bits 10-13.
					uint uiMonDate_MonthDay = (uiSecondToken >> 14) & MASKBITS_5;
					uint uiMonDate_NumMons = (uiSecondToken >> 10) & MASKBITS_4;

					oScheduleToken = new SMSScheduleToken_RecurMonthlyByDate((int)uiMonDate_MonthDay, (int)uiMonDate_NumMons, dtScheduleStartTime, bIsGMT);
					break;
				}
				default:	
					throw new ArgumentException("Invalid Schedule Token");
			}
			// Durations are applied after the switch so every subclass gets them from the same
			// bits: hour and day from the second word, minutes from the low 6 bits of the first.
			oScheduleToken.DayDuration = (int)uiSecondDay;
			oScheduleToken.HourDuration = (int)uiSecondHour;
			oScheduleToken.MinuteDuration = (int)uiFirstMinDur;
			return oScheduleToken;
		}
		/// <summary>
		/// Reads the token's type and fields, then the durations shared by every type. An
		/// unrecognized class name returns null.
		/// </summary>
		public static SMSScheduleToken ReadFromWMIToken(ManagementBaseObject oWMISchedToken) {
			SMSScheduleToken oToken = ReadTypeFromWMIToken(oWMISchedToken);
			if (oToken != null) {
				oToken.DayDuration = (int)(uint)oWMISchedToken.GetPropertyValue("DayDuration");
				oToken.HourDuration = (int)(uint)oWMISchedToken.GetPropertyValue("HourDuration");
				oToken.MinuteDuration = (int)(uint)oWMISchedToken.GetPropertyValue("MinuteDuration");
			}
			return oToken;
		}
		/// <summary>
		/// Writes the durations shared by every type onto a token's WMI instance.
		/// </summary>
		internal ManagementObject WithDurations(ManagementObject oWMIToken) {
			oWMIToken.SetPropertyValue("DayDuration", DayDuration);
			oWMIToken.SetPropertyValue("HourDuration", HourDuration);
			oWMIToken.SetPropertyValue("MinuteDuration", MinuteDuration);
			return oWMIToken;
		}
		/// <summary>
		/// Reads the shared start time and GMT flag, then picks the subclass by WMI class name. An
		/// unrecognized class name returns null.
		/// </summary>
		private static SMSScheduleToken ReadTypeFromWMIToken(ManagementBaseObject oWMISchedToken) {
			DateTime dtStartTime = SDKHelper.ConvertSMSTimeToDateTime((string)oWMISchedToken.GetPropertyValue("StartTime"));
			bool bIsGMT = (bool)oWMISchedToken.GetPropertyValue("IsGMT");

			switch (oWMISchedToken.ClassPath.ClassName) {
				case "SMS_ST_NonRecurring":
					return new SMSScheduleToken_NonRecurring(dtStartTime, bIsGMT);
				case "SMS_ST_RecurInterval": {
					 uint uiDaySpan = (uint)oWMISchedToken.GetPropertyValue("DaySpan");
					 uint uiHourSpan = (uint)oWMISchedToken.GetPropertyValue("HourSpan");
					 uint uiMinuteSpan = (uint)oWMISchedToken.GetPropertyValue("MinuteSpan");

					 // Unlike the string decoder, this checks the day span first, then hours, and
					 // falls back to minutes.
					 if (uiDaySpan > 0)
						 return new SMSScheduleToken_RecurInterval(IntervalTypes.Days, (int)uiDaySpan, dtStartTime, bIsGMT);
					 else if (uiHourSpan > 0)
						 return new SMSScheduleToken_RecurInterval(IntervalTypes.Hours, (int)uiHourSpan, dtStartTime, bIsGMT);
					 else 
						 return new SMSScheduleToken_RecurInterval(IntervalTypes.Minutes, (int)uiMinuteSpan, dtStartTime, bIsGMT);
				}
				case "SMS_ST_RecurMonthlyByDate": {
					 uint uiMonthDay = (uint)oWMISchedToken.GetPropertyValue("MonthDay");
					 uint uiForNumberOfMonths = (uint)oWMISchedToken.GetPropertyValue("ForNumberOfMonths");
					 return new SMSScheduleToken_RecurMonthlyByDate((int)uiMonthDay, (int)uiForNumberOfMonths, dtStartTime, bIsGMT);
				}
				case "SMS_ST_RecurMonthlyByWeekday": {
					 uint uiDay = (uint)oWMISchedToken.GetPropertyValue("Day");
					 uint uiForNumberOfMonths = (uint)oWMISchedToken.GetPropertyValue("ForNumberOfMonths");
					 uint uiWeekOrder = (uint)oWMISchedToken.GetPropertyValue("WeekOrder");

					 WeekDays eWeekDay = GetWeekDayFromID(uiDay);
					 WeekOrders eWeekOrder = GetWeekOrderFromID(uiWeekOrder);
					 return new SMSScheduleToken_RecurMonthlyByWeekday(eWeekDay, eWeekOrder, (int)uiForNumberOfMonths, dtStartTime, bIsGMT);
				}
				case "SMS_ST_RecurWeekly": {
					 uint uiDay = (uint)oWMISchedToken.GetPropertyValue("Day");
					 uint uiForNumberOfWeeks = (uint)oWMISchedToken.GetPropertyValue("ForNumberOfWeeks");
					 WeekDays eWeekDay = GetWeekDayFromID(uiDay);
					 return new SMSScheduleToken_RecurWeekly(eWeekDay, (int)uiForNumberOfWeeks, dtStartTime, bIsGMT);

				}
			}
			return null;
		}
		

		/// <summary>
		/// Sunday through Saturday map to 1..7, the values stored in three bits. Unknown values
		/// fall back to 1 (Sunday), and GetWeekDayFromID applies the same fallback in reverse.
		/// </summary>
		internal uint GetIDForWeekDay(WeekDays eWeekDay) {
			switch (eWeekDay) {
				case WeekDays.Sunday:		return 1;
				case WeekDays.Monday:		return 2;
				case WeekDays.Tuesday:		return 3;
				case WeekDays.Wednesday:	return 4;
				case WeekDays.Thursday:		return 5;
				case WeekDays.Friday:		return 6;
				case WeekDays.Saturday:		return 7;
				default:					return 1;
			}
		}
		private static WeekDays GetWeekDayFromID(uint uiWeekDay) {
			switch (uiWeekDay) {
				case 1:		return WeekDays.Sunday;
				case 2:		return WeekDays.Monday;
				case 3:		return WeekDays.Tuesday;
				case 4:		return WeekDays.Wednesday;
				case 5:		return WeekDays.Thursday;
				case 6:		return WeekDays.Friday;
				case 7:		return WeekDays.Saturday;
				default:	return WeekDays.Sunday;
			}
		}

		/// <summary>
		/// Last maps to 0 and First through Fourth map to 1..4. Unknown values fall back to First
		/// in both directions.
		/// </summary>
		internal uint GetIDForWeekOrder(WeekOrders eWeekOrder) {
			switch (eWeekOrder) {
				case WeekOrders.First:	 return 1;
				case WeekOrders.Second:	 return 2;
				case WeekOrders.Third:	 return 3;
				case WeekOrders.Fourth:	 return 4;
				case WeekOrders.Last:	 return 0;
				default:				 return 1;
			}
		}
		private static WeekOrders GetWeekOrderFromID(uint uiWeekOrder) {
			switch (uiWeekOrder) {
				case 1:		return WeekOrders.First;
				case 2:		return WeekOrders.Second;
				case 3:		return WeekOrders.Third;
				case 4:		return WeekOrders.Fourth;
				case 0:		return WeekOrders.Last;
				default:	return WeekOrders.First;
			}
		}
	}
	/// <summary>
	/// Keeps tokens in insertion order. GetTokenString concatenates their 16-character strings in
	/// that order, so the string constructor restores the same order.
	/// </summary>
	public sealed class SMSScheduleTokenCollection : IEnumerable {
		private ArrayList m_alTokens = new ArrayList();

		internal SMSScheduleTokenCollection() {}
		internal SMSScheduleTokenCollection(string sScheduleTokens) {
			// Consumes 16 characters per token. A length that is not a multiple of 16 makes
			// Substring throw on the last piece, and an empty string yields an empty collection.
			while (sScheduleTokens.Length > 0)	{
				string sSingleToken = sScheduleTokens.Substring(0, 16);
				sScheduleTokens = sScheduleTokens.Substring(16);
				SMSScheduleToken oToken = SMSScheduleToken.ReadFromTokenString(sSingleToken);
				m_alTokens.Add(oToken);
			}
		}
		public string GetTokenString() {
			string sRetVal = "";
			foreach(SMSScheduleToken oToken in m_alTokens) 
				sRetVal += oToken.GetTokenString();
			return sRetVal;
		}
		public int Count { get { return m_alTokens.Count; } }
		public void Clear() { m_alTokens.Clear(); }
		public void Add(SMSScheduleToken oToken) { m_alTokens.Add(oToken); }
		/// <summary>
		/// Takes the token before the index, the reverse of ArrayList.Insert's argument order. An
		/// index equal to Count appends.
		/// </summary>
		public void Insert(SMSScheduleToken oToken, int iIndex) { m_alTokens.Insert(iIndex, oToken); }
		public void Remove(SMSScheduleToken oToken) { m_alTokens.Remove(oToken); }
		public void RemoveAt(int iIndex) { m_alTokens.RemoveAt(iIndex); }
		public SMSScheduleToken this[int iIndex] { get { return (SMSScheduleToken)m_alTokens[iIndex]; } }
		public IEnumerator GetEnumerator() { return m_alTokens.GetEnumerator(); }
	}
	public sealed class SMSScheduleToken_NonRecurring : SMSScheduleToken {
		public SMSScheduleToken_NonRecurring(DateTime dStartTime, bool bIsGMT) : base(dStartTime, bIsGMT) {}
		public SMSScheduleToken_NonRecurring(DateTime dStartTime) : base(dStartTime) {}
		public SMSScheduleToken_NonRecurring() : base() { }
		public override ManagementObject GetWMIToken(WMIConnection oConnection) {
			ManagementObject oWMIToken = oConnection.CreateInstance("SMS_ST_NonRecurring");
			oWMIToken.SetPropertyValue("StartTime", SDKHelper.ConvertDateTimeToSMSTime(StartTime));
			oWMIToken.SetPropertyValue("IsGMT", IsGMT);
			return WithDurations(oWMIToken);
		}

		/// <summary>
		/// A one-time token needs only its type in bits 19-21, giving 0x00080000.
		/// </summary>
		internal override uint EncodeSecondDWORD() {
			uint uiRecurrencePattern = SCHED_TOKEN_RECUR_NONE << 19;
			return uiRecurrencePattern;
		}
		public override string ToString() {
			return "Occurs on " + this.StartTime;
		}
	}
	public sealed class SMSScheduleToken_RecurInterval : SMSScheduleToken {
		public IntervalTypes IntervalType;
		public int Interval;
		public SMSScheduleToken_RecurInterval(IntervalTypes eIntervalType, int iInterval, DateTime dStartTime, bool bIsGMT) : base(dStartTime, bIsGMT) {
			IntervalType = eIntervalType;
			Interval = iInterval;
		}
		public SMSScheduleToken_RecurInterval(IntervalTypes eIntervalType, int iInterval, DateTime dStartTime) : base(dStartTime) {
			IntervalType = eIntervalType;
			Interval = iInterval;
		}
		public SMSScheduleToken_RecurInterval(IntervalTypes eIntervalType, int iInterval) : base() {
			IntervalType = eIntervalType;
			Interval = iInterval;
		}
		public override ManagementObject GetWMIToken(WMIConnection oConnection) {
			ManagementObject oWMIToken = oConnection.CreateInstance("SMS_ST_RecurInterval");
			oWMIToken.SetPropertyValue("StartTime", SDKHelper.ConvertDateTimeToSMSTime(StartTime));
			oWMIToken.SetPropertyValue("IsGMT", IsGMT);
			// All three spans are cleared first so that exactly one, chosen by IntervalType, is
			// non-zero. ReadTypeFromWMIToken uses that to pick the type.
			oWMIToken.SetPropertyValue("DaySpan", 0);
			oWMIToken.SetPropertyValue("HourSpan", 0);
			oWMIToken.SetPropertyValue("MinuteSpan", 0);
			switch (IntervalType) {
				case IntervalTypes.Days:	oWMIToken.SetPropertyValue("DaySpan", Interval); break;
				case IntervalTypes.Hours:	oWMIToken.SetPropertyValue("HourSpan", Interval); break;
				case IntervalTypes.Minutes:	oWMIToken.SetPropertyValue("MinuteSpan", Interval); break;
			}
			return WithDurations(oWMIToken);
		}
		internal override uint EncodeSecondDWORD() {
			uint uiRecurrencePattern = SCHED_TOKEN_RECUR_INTERVAL << 19;
			switch (IntervalType) {
				// Minutes get 6 bits (0..63), and hours and days get 5 bits (0..31). Larger
				// intervals are masked, so 70 minutes is stored as 6.
				case IntervalTypes.Minutes:	uiRecurrencePattern |= ((uint)(Interval & MASKBITS_6) << 13); break;	// MinuteSpan
				case IntervalTypes.Hours:	uiRecurrencePattern |= ((uint)(Interval & MASKBITS_5) << 8); break;	// HourSpan
				case IntervalTypes.Days:	uiRecurrencePattern |= ((uint)(Interval & MASKBITS_5) << 3); break;	// DaySpan
			} 
			return uiRecurrencePattern;
		}
		public override string ToString() {
			switch (IntervalType) {
				case IntervalTypes.Days:	return "Occurs every " + Interval + " day(s) effective " + StartTime;
				case IntervalTypes.Hours:	return "Occurs every " + Interval + " hour(s) effective " + StartTime;
				case IntervalTypes.Minutes:	return "Occurs every " + Interval + " minute(s) effective " + StartTime;
				default:					return "Invalid Schedule Token";
			}
		}
	}
	public sealed class SMSScheduleToken_RecurWeekly : SMSScheduleToken{
		public WeekDays WeekDay;
		public int NumberOfWeeks;
		public SMSScheduleToken_RecurWeekly(WeekDays eWeekDay, int iNumberOfWeeks, DateTime dStartTime, bool bIsGMT) : base(dStartTime, bIsGMT) {
			WeekDay = eWeekDay;
			NumberOfWeeks = iNumberOfWeeks;
		}
		public SMSScheduleToken_RecurWeekly(WeekDays eWeekDay, int iNumberOfWeeks, DateTime dStartTime) : base(dStartTime) {
			WeekDay = eWeekDay;
			NumberOfWeeks = iNumberOfWeeks;
		}
		public SMSScheduleToken_RecurWeekly(WeekDays eWeekDay, int iNumberOfWeeks) : base() {
			WeekDay = eWeekDay;
			NumberOfWeeks = iNumberOfWeeks;
		}
		public override ManagementObject GetWMIToken(WMIConnection oConnection) {
			ManagementObject oWMIToken = oConnection.CreateInstance("SMS_ST_RecurWeekly");
			oWMIToken.SetPropertyValue("StartTime", SDKHelper.ConvertDateTimeToSMSTime(StartTime));
			oWMIToken.SetPropertyValue("IsGMT", IsGMT);
			// The WMI Day property uses the same 1..7 weekday IDs as the string form.
			oWMIToken.SetPropertyValue("Day", GetIDForWeekDay(WeekDay));
			oWMIToken.SetPropertyValue("ForNumberOfWeeks", NumberOfWeeks);
			return WithDurations(oWMIToken);
		}

		internal override uint EncodeSecondDWORD() {
			uint uiRecurrencePattern = SCHED_TOKEN_RECUR_WEEKLY << 19;
			// For example, Monday (ID 2) every 2 weeks gives 0x00180000 | 0x00020000 | 0x00004000
			// = 0x001A4000.
			uiRecurrencePattern |= (GetIDForWeekDay(WeekDay) & MASKBITS_3) << 16;
			uiRecurrencePattern |= ((uint)(NumberOfWeeks & MASKBITS_3) << 13);
			return uiRecurrencePattern;
		}
		public override string ToString() {
			return "Occurs every " + NumberOfWeeks + " week(s) on " + Enum.GetName(typeof(WeekDays), WeekDay) + " effective " + StartTime;
		}
	}
}

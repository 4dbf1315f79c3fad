/*
 * Tests schedule tokens by encoding each token type to its string and reading it back. AllTypes
 * builds one token of each type with distinct durations, and AssertSame compares the shared fields
 * plus both string forms; the package tests reuse AssertSame for refresh schedules. Further tests
 * check that the interval unit survives the round trip and that malformed strings throw
 * ArgumentException.
 */
using System;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class ScheduleTokenTests
	{
		/// <summary>One token of each of the five types, with durations and both GMT settings.</summary>
		internal static SMSScheduleToken[] AllTypes()
		{
			DateTime dStart = new DateTime(2024, 3, 7, 9, 45, 0);
			SMSScheduleToken[] aTokens = new SMSScheduleToken[] {
				new SMSScheduleToken_NonRecurring(dStart, true),
				new SMSScheduleToken_RecurInterval(IntervalTypes.Hours, 6, dStart, false),
				new SMSScheduleToken_RecurWeekly(WeekDays.Thursday, 3, dStart, true),
				new SMSScheduleToken_RecurMonthlyByWeekday(WeekDays.Monday, WeekOrders.Last, 2, dStart, false),
				new SMSScheduleToken_RecurMonthlyByDate(15, 4, dStart, true)
			};
			// Durations differ per index so mixed-up fields show as mismatches: index 2 gets 3
			// days, 5 hours and 12 minutes.
			for (int i = 0; i < aTokens.Length; i++)
			{
				aTokens[i].DayDuration = i + 1;
				aTokens[i].HourDuration = 2 * i + 1;
				aTokens[i].MinuteDuration = 10 + i;
			}
			return aTokens;
		}

		/// <summary>
		/// ToString and GetTokenString are compared as well as the fields, so type-specific fields
		/// not listed here are still checked through the strings.
		/// </summary>
		internal static void AssertSame(SMSScheduleToken oExpected, SMSScheduleToken oActual)
		{
			Assert.IsType(oExpected.GetType(), oActual);
			Assert.Equal(oExpected.StartTime, oActual.StartTime);
			Assert.Equal(oExpected.IsGMT, oActual.IsGMT);
			Assert.Equal(new int[] { oExpected.DayDuration, oExpected.HourDuration, oExpected.MinuteDuration },
				new int[] { oActual.DayDuration, oActual.HourDuration, oActual.MinuteDuration });
			Assert.Equal(oExpected.ToString(), oActual.ToString());
			Assert.Equal(oExpected.GetTokenString(), oActual.GetTokenString());
		}

		[Fact]
		public void EachTokenTypeRoundTripsThroughItsString()
		{
			foreach (SMSScheduleToken oToken in AllTypes())
				AssertSame(oToken, SMSScheduleToken.ReadFromTokenString(oToken.GetTokenString()));

			// Type-specific fields of the monthly-by-weekday token are also checked directly after
			// parsing.
			SMSScheduleToken_RecurMonthlyByWeekday oRead = (SMSScheduleToken_RecurMonthlyByWeekday)
				SMSScheduleToken.ReadFromTokenString(AllTypes()[3].GetTokenString());
			Assert.Equal(WeekDays.Monday, oRead.WeekDay);
			Assert.Equal(WeekOrders.Last, oRead.WeekOrder);
			Assert.Equal(2, oRead.NumberOfMonths);
		}

		[Fact]
		public void IntervalTokenKeepsItsUnit()
		{
			foreach (IntervalTypes eType in new IntervalTypes[] { IntervalTypes.Minutes, IntervalTypes.Hours, IntervalTypes.Days })
			{
				SMSScheduleToken_RecurInterval oRead = (SMSScheduleToken_RecurInterval)SMSScheduleToken.ReadFromTokenString(
					new SMSScheduleToken_RecurInterval(eType, 5).GetTokenString());
				Assert.Equal(eType, oRead.IntervalType);
				Assert.Equal(5, oRead.Interval);
			}
		}

		[Fact]
		public void MalformedStringsThrow()
		{
			Assert.Throws<ArgumentException>(() => SMSScheduleToken.ReadFromTokenString(""));
			// This string is one character longer than the sixteen of a valid string, which is
			// built from two eight-character words below.
			Assert.Throws<ArgumentException>(() => SMSScheduleToken.ReadFromTokenString("0123456789ABCDEF0"));
			// A valid first word whose type bits (19-21 of the second word) are 0.
			string sFirst = new SMSScheduleToken_NonRecurring(new DateTime(2024, 3, 7)).GetTokenString().Substring(0, 8);
			Assert.Throws<ArgumentException>(() => SMSScheduleToken.ReadFromTokenString(sFirst + "00000000"));
		}
	}
}

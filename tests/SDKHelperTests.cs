/*
 * Checks that a DateTime converts to the exact SMS time text, and that parsing that text returns
 * the original DateTime.
 */
using System;
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class SDKHelperTests
	{
		[Fact]
		public void SMSTimeRoundTripsADate()
		{
			DateTime dDate = new DateTime(2004, 3, 7, 9, 5, 42);
			string sTime = SDKHelper.ConvertDateTimeToSMSTime(dDate);
			Assert.Equal("20040307090542.000000+***", sTime);
			Assert.Equal(dDate, SDKHelper.ConvertSMSTimeToDateTime(sTime));
		}
	}
}

/*
 * Checks a program's supported-platform list: Contains matches by value and ignores the case of
 * the text fields, while Remove takes out only the very instance that was added, so an equal but
 * separate object removes nothing.
 */
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class SupportedPlatformTests
	{
		[Fact]
		public void ContainsMatchesByValueAndRemoveByIdentity()
		{
			SMSSupportedPlatformCollection cPlatforms = Site.Provider().Packages.Create("Platforms").Programs.Create("Run", "run.exe").SupportedOperatingSystems;
			SMSSupportedPlatform oAdded = SMSSupportedPlatform.AllWin95;
			cPlatforms.Add(oAdded);

			Assert.True(cPlatforms.Contains(new SMSSupportedPlatform(oAdded.MaxVersion.ToUpper(), oAdded.MinVersion, oAdded.Name.ToLower(), oAdded.Platform.ToLower())));
			Assert.False(cPlatforms.Contains(SMSSupportedPlatform.AllWin98));

			cPlatforms.Remove(SMSSupportedPlatform.AllWin95);
			Assert.Equal(1, cPlatforms.Count);
			cPlatforms.Remove(oAdded);
			Assert.Equal(0, cPlatforms.Count);
		}
	}
}

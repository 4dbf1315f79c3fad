/*
 * Checks the display text of permission objects: an empty object shows a placeholder, a single
 * right shows only its own name, and the all-rights constructor lists every right in a fixed
 * order.
 */
using Microsoft.SystemsManagementServer.Automation;
using Xunit;

namespace Automation.Tests
{
	public class SecurityPermissionsTests
	{
		[Fact]
		public void NamedRightSetsExactlyItsBit()
		{
			SMSCollectionPermissions oPerms = new SMSCollectionPermissions();
			Assert.Equal("(No Permissions)", oPerms.ToString());

			oPerms.ReadResources = true;
			Assert.Equal("Read Resources", oPerms.ToString());

			oPerms.Modify = true;
			oPerms.ReadResources = false;
			Assert.Equal("Modify", oPerms.ToString());
		}

		[Fact]
		public void AllPermissionsListsEveryRight()
		{
			Assert.Equal("Read, Modify, Delete, Administer, Create, Delegate, Distribute, Manage Folders",
				new SMSPackagePermissions(true).ToString());
		}
	}
}

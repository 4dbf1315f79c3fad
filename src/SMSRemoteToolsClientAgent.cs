/*
 * Loads the remote control client agent settings of a site into plain public fields, lets callers
 * edit them, and writes them back. RefreshSettings and SaveSettings each fetch the same client
 * component through the shared SMSSiteSettings object and map each embedded value to or from a
 * field, mostly as 1/0 flags. The two string lists and the SMSRemoteAccessPermissions object are
 * created once and then reused. Because of that, references handed out by the properties stay
 * valid across refreshes. RemoteControlAccessLevel is not stored: it is derived from the six
 * permission flags and pushes values into them, and SaveSettings writes it next to them.
 */
using System;
using System.Collections.Specialized;
using System.Management;

namespace Microsoft.SystemsManagementServer.Automation {
	/// <summary>
	/// Represents the Remote Tools Client Agent of the ConfigMgr Site.
	/// </summary>
	public class SMSRemoteToolsClientAgent {
		#region Member Variables
		/// <summary>
		/// Supplies the component lookup, the embedded property helpers, the context and
		/// AutoCommit; it is set once by the constructor and used by every read and write.
		/// </summary>
		SMSSiteSettings m_oSiteSettings = null;
		/// <summary>
		/// Created once and only cleared and refilled by RefreshSettings, so the collection
		/// returned by PermittedViewers is the same one SaveSettings writes back.
		/// </summary>
		StringCollection m_cPermittedViewers = new StringCollection();
		/// <summary>
		/// The same object for the life of this agent; RefreshSettings overwrites its flags in
		/// place, and RemoteControlAccessLevel reads and writes through it.
		/// </summary>
		SMSRemoteAccessPermissions m_oRemoteAccessAllowed = new SMSRemoteAccessPermissions();
		StringCollection m_cCompatibleDrivers = new StringCollection();
		/// <summary>
		/// Passed to SMS_SCI_ClientComp by both RefreshSettings and SaveSettings, so reads and
		/// writes always target the same component.
		/// </summary>
		private const string c_sSCIAgentName = "Remote Control";
		#endregion
		#region Properties
		/// <summary>
		/// Indicates whether the Remote Tools is enabled.
		/// </summary>
		public bool Enabled;
		/// <summary>
		/// Indicates whether users are not allowed to change the feature's polcy settings.
		/// </summary>
		public bool UsersCannotChangePolicy;
		/// <summary>
		/// Indicates whether Remote Tools are disabled on clients running Windows XP or higher.
		/// </summary>
		public bool DoNotInstallOnXPPlus;
		/// <summary>
		/// Indicates whether Configuration Manager should manage client settings for Remote Control and Remote Assistance.
		/// </summary>
		public bool ManageRemoteAssistanceSettings;
		/// <summary>
		/// Indicates whether Configuration Manager should override the remote assistance settings configured by the user of the client.
		/// </summary>
		public bool OverrideRemoveAssistanceUserSettings;
		/// <summary>
		/// Gets the list of users and user groups who have permission to start a remote control session.
		/// </summary>
		public StringCollection PermittedViewers { get { return m_cPermittedViewers; } }
		/// <summary>
		/// Indicates whether the user must be asked to grant permission to start remote control.
		/// </summary>
		public bool DisplayMessageToAskForPermissions;
		/// <summary>
		/// Indicates whether the permission message is displayed on Windows 98 clients only.
		/// </summary>
		public bool DisplayMessageOnWin98ClientsOnly;
		/// <summary>
		/// Gets the remote actions that are permitted during a remote control session.
		/// </summary>
		public SMSRemoteAccessPermissions RemoteAccessAllowed { get { return m_oRemoteAccessAllowed; } }
		/// <summary>
		/// Indicates the level of remote assistance permitted on the client computer.
		/// </summary>
		public RemoteAssistanceAccessLevels RemoteAssistanceAccessLevel;
		/// <summary>
		/// Indicates the type of indicator that will be displayed on the client computer when a remote control or remote assistance session is active.
		/// </summary>
		public VisualIndicatorTypes VisualIndicator;
		/// <summary>
		/// Indicates whether the Configuration Manager remote tools display a message on the client whenever a remote control or remote assistance session is active.
		/// </summary>
		public bool DisplayVisualIndicatorWhenNoSessionIsActive;
		/// <summary>
		/// Indicates whether and how the remote control should emit sounds when control or assistance session becomes active. 
		/// </summary>
		public PlaySoundOptions PlaySoundOption;
		/// <summary>
		/// Indicates the remote control compression level.
		/// </summary>
		public CompressionLevels CompressionLevel;
		/// <summary>
		/// Indicates whether Configuration Manager should automatically install and configure Remote Desktop Acceleration on supported Configuration Manager clients during remote control sessions.
		/// </summary>
		public bool InstallAcceleration;
		/// <summary>
		/// Gets the current list of video drivers compatible on the client computer. 
		/// </summary>
		public StringCollection CompatibleDrivers { get { return m_cCompatibleDrivers; } }
		#endregion
		#region Constructor
		/// <summary>
		/// Use <c>SMSSiteSettings.RemoteToolsClientAgent</c> to get reference to this class.
		/// </summary>
		internal SMSRemoteToolsClientAgent (SMSSiteSettings oSiteSettings)	{
			// Settings are loaded at construction, so every field holds server values before the
			// caller sees the object; a failing lookup or cast here makes the constructor throw.
			m_oSiteSettings = oSiteSettings;
			RefreshSettings();
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Rebuilds every field from a freshly fetched component, discarding unsaved edits. Each
		/// flag is true only when the stored number equals its on value. The (uint) unboxing throws
		/// InvalidCastException if a property holds another type, and NullReferenceException if it
		/// holds null.
		/// </summary>
		public void RefreshSettings() {
			ManagementObject oSCIAgent = m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);
			Enabled = ((uint)oSCIAgent.GetPropertyValue("Flags") == 1U);
			// Inverted mapping: a stored 0 means users cannot change policy, so any nonzero value,
			// for example 1, gives false.
			UsersCannotChangePolicy = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Allow Client Change").GetPropertyValue("Value") == 0U);
			DoNotInstallOnXPPlus = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Disable Tools on XP").GetPropertyValue("Value") == 1U);
			ManageRemoteAssistanceSettings = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Manage RA").GetPropertyValue("Value") == 1U);
			OverrideRemoveAssistanceUserSettings = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Enforce RA and TS Settings").GetPropertyValue("Value") == 1U);
			// Cleared first so a refresh replaces the entries rather than appending to them; when
			// the helper returns null, the collection stays empty.
			m_cPermittedViewers.Clear();
			string[] sEntries = m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIAgent, "PermittedViewers");
			if (sEntries != null)
				m_cPermittedViewers.AddRange(sEntries);

			// One stored number drives two flags: 0 sets neither, 1 asks for permission on all
			// clients, and 2 sets both. Any other nonzero value, for example 3, sets only
			// DisplayMessageToAskForPermissions.
			uint uiDisplayPermissionMessage = (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Permission Required").GetPropertyValue("Value");
			DisplayMessageToAskForPermissions = (uiDisplayPermissionMessage != 0);
			DisplayMessageOnWin98ClientsOnly = (uiDisplayPermissionMessage == 2);

			// The six flags are written into the shared permissions object in place, so a caller
			// holding RemoteAccessAllowed sees the new values at once.
			m_oRemoteAccessAllowed.ExchangeTextMessagesWithClient = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Allow Chat").GetPropertyValue("Value") == 1U);
			m_oRemoteAccessAllowed.RestartClientComputer = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Allow Reboot").GetPropertyValue("Value") == 1U);
			m_oRemoteAccessAllowed.RunCommandsOnClientComputer = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Allow Remote Execute").GetPropertyValue("Value") == 1U);
			m_oRemoteAccessAllowed.TransferFilesToAndfromClientComputer = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Allow File Transfer").GetPropertyValue("Value") == 1U);
			m_oRemoteAccessAllowed.ViewClientComputerConfiguration = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Allow View Configuration").GetPropertyValue("Value") == 1U);
			m_oRemoteAccessAllowed.ViewClientScreenAndControlKeyboardAndMouse = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Allow Takeover").GetPropertyValue("Value") == 1U);

			// Two stored flags collapse into three levels. View=1 with control=1 gives
			// FullControl, and view=1 alone gives RemoteViewing. A view value other than 1 gives
			// None even when control is 1.
			uint uiAllowRAUnsolicitedControl = (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Allow RA Unsolicited Control").GetPropertyValue("Value");
			uint uiAllowRAUnsolicitedView = (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Allow RA Unsolicited View").GetPropertyValue("Value");
			if (uiAllowRAUnsolicitedView == 1) {
				if (uiAllowRAUnsolicitedControl == 1)
					RemoteAssistanceAccessLevel = RemoteAssistanceAccessLevels.FullControl;
				else
					RemoteAssistanceAccessLevel = RemoteAssistanceAccessLevels.RemoteViewing;
			}
			else
				RemoteAssistanceAccessLevel = RemoteAssistanceAccessLevels.None;

			// IndicatorType is read only when Visible Signal is 1; then 1 selects Desktop and any
			// other value, for example 0, selects IconOnTaskbar.
			if ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Visible Signal").GetPropertyValue("Value") == 1U) {
				uint uiIndicatorType = (uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "IndicatorType").GetPropertyValue("Value");
				if (uiIndicatorType == 1)
					VisualIndicator = VisualIndicatorTypes.Desktop;
				else
					VisualIndicator = VisualIndicatorTypes.IconOnTaskbar;
			}
			else
				VisualIndicator = VisualIndicatorTypes.None;

			DisplayVisualIndicatorWhenNoSessionIsActive = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Always Visible").GetPropertyValue("Value") == 1U);
			// The stored number is cast straight to the enum, so a value with no matching member
			// is kept as an unnamed enum value instead of being rejected.
			PlaySoundOption = (PlaySoundOptions)(uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Audible Signal").GetPropertyValue("Value");
			CompressionLevel = (CompressionLevels)(uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "CompressionType").GetPropertyValue("Value");
			InstallAcceleration = ((uint)m_oSiteSettings.GetEmbeddedProperty(oSCIAgent, "Use IDIS").GetPropertyValue("Value") == 1U);

			// Uses the same clear-then-fill pattern as PermittedViewers, which keeps the
			// CompatibleDrivers reference stable.
			m_cCompatibleDrivers.Clear();
			string[] sDrivers = m_oSiteSettings.GetEmbeddedRegMultiStringList(oSCIAgent, "Video Drivers");
			if (sDrivers != null)
				m_cCompatibleDrivers.AddRange(sDrivers);
		}
		/// <summary>
		/// Writes every field into a newly fetched component, stores it with Put under the site
		/// settings context, then calls AutoCommit. If any step before Put throws, nothing is
		/// stored. Flags go out as REG_DWORD 1/0, except Allow Client Change, which is inverted to
		/// mirror RefreshSettings.
		/// </summary>
		public void SaveSettings() {
			ManagementObject oSCIAgent = m_oSiteSettings.SMS_SCI_ClientComp(c_sSCIAgentName);
			oSCIAgent.SetPropertyValue("Flags", (uint)(Enabled ? 1 : 0));
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Allow Client Change", (UsersCannotChangePolicy ? 0 : 1), "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Disable Tools on XP", (DoNotInstallOnXPPlus ? 1 : 0), "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Manage RA", (ManageRemoteAssistanceSettings? 1 : 0), "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Enforce RA and TS Settings", (OverrideRemoveAssistanceUserSettings? 1 : 0), "REG_DWORD", "");

			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIAgent, "PermittedViewers", m_cPermittedViewers);
			// The inverse of the read mapping: 0 when no message is wanted, otherwise 2 for the
			// Win98-only case and 1 for all clients. DisplayMessageOnWin98ClientsOnly has no
			// effect while DisplayMessageToAskForPermissions is false.
			int iDisplayPermissionMessage = 0;
			if (DisplayMessageToAskForPermissions)
				if (DisplayMessageOnWin98ClientsOnly)
					iDisplayPermissionMessage = 2;
				else
					iDisplayPermissionMessage = 1;
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Permission Required", iDisplayPermissionMessage, "REG_DWORD", "");
			
			// Writes the level derived from the six permission flags as the enum's integer value;
			// RefreshSettings rebuilds the flags from their own entries and does not read this
			// one.
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Control Level", (int)RemoteControlAccessLevel, "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Allow Chat", (m_oRemoteAccessAllowed.ExchangeTextMessagesWithClient? 1 : 0), "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Allow Reboot", (m_oRemoteAccessAllowed.RestartClientComputer? 1 : 0), "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Allow Remote Execute", (m_oRemoteAccessAllowed.RunCommandsOnClientComputer? 1 : 0), "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Allow File Transfer", (m_oRemoteAccessAllowed.TransferFilesToAndfromClientComputer? 1 : 0), "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Allow View Configuration", (m_oRemoteAccessAllowed.ViewClientComputerConfiguration? 1 : 0), "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Allow Takeover", (m_oRemoteAccessAllowed.ViewClientScreenAndControlKeyboardAndMouse? 1 : 0), "REG_DWORD", "");
			// Control is 1 only for FullControl, while view and Enable RA are 1 for both
			// RemoteViewing and FullControl, so RefreshSettings maps these values back to the same
			// level.
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Allow RA Unsolicited Control", 
				(RemoteAssistanceAccessLevel == RemoteAssistanceAccessLevels.FullControl) ? 1 : 0, 
				"REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Allow RA Unsolicited View", 
				(RemoteAssistanceAccessLevel == RemoteAssistanceAccessLevels.None) ? 0 : 1, 
				"REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Enable RA", 
				(RemoteAssistanceAccessLevel == RemoteAssistanceAccessLevels.None) ? 0 : 1, 
				"REG_DWORD", "");
			// Visible Signal and IndicatorType together encode the three choices: None writes 0/0,
			// Desktop writes 1/1, and IconOnTaskbar writes 1/0.
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Visible Signal", (VisualIndicator == VisualIndicatorTypes.None) ? 0 : 1, "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "IndicatorType", (VisualIndicator == VisualIndicatorTypes.Desktop) ? 1 : 0, "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Always Visible", (DisplayVisualIndicatorWhenNoSessionIsActive? 1 : 0), "REG_DWORD", "");
			// Enums are written as their integer values, the inverse of the casts in
			// RefreshSettings.
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Audible Signal", (int)PlaySoundOption, "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "CompressionType", (int)CompressionLevel, "REG_DWORD", "");
			m_oSiteSettings.SetEmbeddedProperty(oSCIAgent, "Use IDIS", (InstallAcceleration? 1 : 0), "REG_DWORD", "");
			// The whole driver collection is written back, so entries removed by the caller are
			// removed from the stored list too.
			m_oSiteSettings.SetEmbeddedRegMultiStringList(oSCIAgent, "Video Drivers", m_cCompatibleDrivers);

			// A single Put stores every change made above at once; AutoCommit runs only after Put
			// returns without throwing.
			oSCIAgent.Put(new PutOptions(m_oSiteSettings.Context));
			m_oSiteSettings.AutoCommit();
		}
		#endregion

		/// <summary>
		/// Sets or Gets the level of access derived from the remote actions in <c>RemoteAccessAllowed</c>
		/// -- ViewClientScreenAndControlKeyboardAndMouse,
		/// -- ViewClientComputerConfiguration,
		/// -- RunCommandsOnClientComputer,
		/// -- ExchangeTextMessagesWithClient,
		/// -- TransferFilesToAndfromClientComputer,
		/// -- RestartClientComputer.
		/// <br />
		/// Setting <c>RemoteControlAccessLevels.Full</c> sets all of these to true;
		/// setting <c>RemoteControlAccessLevels.None</c> sets all of these to false.
		/// </summary>
		public RemoteControlAccessLevels RemoteControlAccessLevel {
			// Returns Full only when all six flags are true and None only when all six are false;
			// any mix, for example chat on and reboot off, gives Limited.
			get {
				if (m_oRemoteAccessAllowed.ExchangeTextMessagesWithClient &&
					m_oRemoteAccessAllowed.RestartClientComputer &&
					m_oRemoteAccessAllowed.RunCommandsOnClientComputer &&
					m_oRemoteAccessAllowed.TransferFilesToAndfromClientComputer &&
					m_oRemoteAccessAllowed.ViewClientComputerConfiguration &&
					m_oRemoteAccessAllowed.ViewClientScreenAndControlKeyboardAndMouse) {
					return RemoteControlAccessLevels.Full;
				}
				else if (!m_oRemoteAccessAllowed.ExchangeTextMessagesWithClient &&
					!m_oRemoteAccessAllowed.RestartClientComputer &&
					!m_oRemoteAccessAllowed.RunCommandsOnClientComputer &&
					!m_oRemoteAccessAllowed.TransferFilesToAndfromClientComputer &&
					!m_oRemoteAccessAllowed.ViewClientComputerConfiguration &&
					!m_oRemoteAccessAllowed.ViewClientScreenAndControlKeyboardAndMouse) {
					return RemoteControlAccessLevels.None;
				}
				else
					return RemoteControlAccessLevels.Limited;
			}
			// Only Full and None change anything; assigning Limited or any other value leaves the
			// six flags as they are.
			set {
				if (value == RemoteControlAccessLevels.Full) {
					m_oRemoteAccessAllowed.ExchangeTextMessagesWithClient = true;
					m_oRemoteAccessAllowed.RestartClientComputer = true;
					m_oRemoteAccessAllowed.RunCommandsOnClientComputer = true;
					m_oRemoteAccessAllowed.TransferFilesToAndfromClientComputer = true;
					m_oRemoteAccessAllowed.ViewClientComputerConfiguration = true;
					m_oRemoteAccessAllowed.ViewClientScreenAndControlKeyboardAndMouse = true;
				}
				else if (value == RemoteControlAccessLevels.None) {
					m_oRemoteAccessAllowed.ExchangeTextMessagesWithClient = false;
					m_oRemoteAccessAllowed.RestartClientComputer = false;
					m_oRemoteAccessAllowed.RunCommandsOnClientComputer = false;
					m_oRemoteAccessAllowed.TransferFilesToAndfromClientComputer = false;
					m_oRemoteAccessAllowed.ViewClientComputerConfiguration = false;
					m_oRemoteAccessAllowed.ViewClientScreenAndControlKeyboardAndMouse = false;
				}
			}
		}
	}

	/// <summary>
	/// A plain holder of six flags that SMSRemoteToolsClientAgent shares by reference; with an
	/// internal constructor, callers outside the assembly get an instance only through
	/// RemoteAccessAllowed.
	/// </summary>
	public sealed class SMSRemoteAccessPermissions {
		#region Properties
		/// <summary>
		/// Indicates whether remote control session can include monitoring or controlling the keyboard and mouse of the client computer.
		/// </summary>
		public bool ViewClientScreenAndControlKeyboardAndMouse;
		/// <summary>
		/// Indicates whether remote control session can include executing commands on teh client computer.
		/// </summary>
		public bool RunCommandsOnClientComputer;
		/// <summary>
		/// Indicates that remote control session can include copying or transfering files to and from the client computer.
		/// </summary>
		public bool TransferFilesToAndfromClientComputer;
		/// <summary>
		/// Indicates that remote control session can include an option to restart the client computer.
		/// </summary>
		public bool RestartClientComputer;
		/// <summary>
		/// Indicates that remote control session can include exchange of text messages between the administrator and the user of the client computer.
		/// </summary>
		public bool ExchangeTextMessagesWithClient;
		/// <summary>
		/// Indicates that remote control session can monitor the configuration of the client computer.
		/// </summary>
		public bool ViewClientComputerConfiguration;
		#endregion
		internal SMSRemoteAccessPermissions() {}
	}
}

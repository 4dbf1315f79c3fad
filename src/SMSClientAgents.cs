/*
 * Gives access to the site's client agent settings objects, all built from one shared
 * SMSSiteSettings. Each agent is created on its first read and cached, so repeated reads return
 * the same object along with any changes made to it but not yet saved.
 */
namespace Microsoft.SystemsManagementServer.Automation
{
    using System.Management;

    public class SMSClientAgents
    {
        private SMSSiteSettings m_oSiteSettings = null;
        private SMSSoftwareDistributionClientAgent m_oSWDistClientAgent = null;
        private SMSHardwareInventoryClientAgent m_oHInvClientAgent = null;
        private SMSSoftwareInventoryClientAgent m_oSInvClientAgent = null;
        private SMSSoftwareMeteringClientAgent m_oSWMeteringClientAgent = null;
        private SMSRemoteToolsClientAgent m_oRemoteToolsClientAgent = null;

        /// <summary>
        /// Every agent property follows the same pattern: create on first access with the site
        /// settings, then return the cached instance.
        /// </summary>
        public SMSSoftwareDistributionClientAgent AdvertisedPrograms
        {
            get
            {
                if (m_oSWDistClientAgent == null)
                    m_oSWDistClientAgent = new SMSSoftwareDistributionClientAgent(m_oSiteSettings);
                return m_oSWDistClientAgent;
            }
        }

        public SMSHardwareInventoryClientAgent HardwareInventory
        {
            get
            {
                if (m_oHInvClientAgent == null)
                    m_oHInvClientAgent = new SMSHardwareInventoryClientAgent(m_oSiteSettings);
                return m_oHInvClientAgent;
            }
        }

        public SMSSoftwareInventoryClientAgent SoftwareInventory
        {
            get
            {
                if (m_oSInvClientAgent == null)
                    m_oSInvClientAgent = new SMSSoftwareInventoryClientAgent(m_oSiteSettings);
                return m_oSInvClientAgent;
            }
        }

        public SMSSoftwareMeteringClientAgent SoftwareMetering
        {
            get
            {
                if (m_oSWMeteringClientAgent == null)
                    m_oSWMeteringClientAgent = new SMSSoftwareMeteringClientAgent(m_oSiteSettings);
                return m_oSWMeteringClientAgent;
            }
        }

        public SMSRemoteToolsClientAgent RemoteTools
        {
            get 
            {
                if (m_oRemoteToolsClientAgent == null)
                    m_oRemoteToolsClientAgent = new SMSRemoteToolsClientAgent(m_oSiteSettings);
                return m_oRemoteToolsClientAgent;
            }
        }

        /// <summary>
        /// Only stores the site settings, so no agent object exists until one of the properties is
        /// read.
        /// </summary>
        internal SMSClientAgents (SMSSiteSettings oSiteSettings)
        {
            m_oSiteSettings = oSiteSettings;
        }
    }
}

using System.Security.Cryptography.X509Certificates;

namespace SolteRen.ConMon
{
    unsafe public partial class IfStatsStatus
    {
        /// <summary>
        /// The description is built once here and reused by Description().
        /// </summary>
        private string m_description;

        internal IfStatsStatus(ushort bodySize, conmon_message_body_t* messageBody)
        {
            this.m_description = BuildDescription(bodySize, messageBody);
        }

        public string Description()
        {
            return m_description;
        }
    }
}

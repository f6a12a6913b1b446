/*
 * Immutable pair of an SDP guid string and a slot number. ToString writes slot@guid, so slot 3
 * prints as "3@" followed by the guid text.
 */
using System;

namespace SolteRen.Routing
{
    /// <summary>Represents an RENSAVIA67 subscription</summary>
    public class Rensavia67Subscription
    {
        private String m_sdpGuid;
        private ushort m_slot;

        public Rensavia67Subscription(String sdpGuid, ushort slot)
        {
            m_sdpGuid = sdpGuid;
            m_slot = slot;
        }

        public String SdpGuid
        {
            get { return m_sdpGuid; }
        }

        public ushort Slot
        {
            get { return m_slot; }
        }

        public override string ToString()
        {
            return new System.Text.StringBuilder().Append(m_slot).Append("@").Append(m_sdpGuid).ToString();
        }
    }
}

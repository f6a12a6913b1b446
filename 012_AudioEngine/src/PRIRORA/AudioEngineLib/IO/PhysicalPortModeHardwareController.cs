using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// This class provides functionality to handle the Physical Port Mode to
    /// communicate with the OCP and HC(s)
    /// </summary>
    public class PhysicalPortModeHardwareController
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "PhysicalPortModeHardwareController", SourceLevels.Information);


        /// <summary>
        /// The integer values are the wire values sent in message 91, so the order of the members
        /// must not change.
        /// </summary>
        private enum PortType
        {
            Optical = 0,
            Bnc,
            Reserved,
        }
        private readonly DspConnections m_dspConnections;

        private PhysicalPortMode m_physicalPortMode;

        private readonly object m_lock = new object();

        /// <summary>
        /// Gets the DspConnections of this PhysicalPortModeHardwareController
        /// </summary>
        private DspConnections DspConnections => m_dspConnections;

        /// <summary>
        /// Creates an instance of PhysicalPortModeHardwareController
        /// </summary>
        /// <param name="dspConnections">DspConnections of the DSP</param>
        public PhysicalPortModeHardwareController(DspConnections dspConnections)
        {
            PriroraAssert.Assert(dspConnections != null);
            m_dspConnections = dspConnections;
        }

        /// <summary>
        /// Sets the PhysicalPortMode on the hardware present on the DSP.
        /// </summary>
        /// <param name="physicalPortMode">The PhysicalPortMode to set</param>
        public void SetPhysicalPortMode(PhysicalPortMode physicalPortMode)
        {
            PriroraAssert.Assert(physicalPortMode != PhysicalPortMode.None, "physicalPortMode != PhysicalPortMode.None");

            // The lock keeps the stored mode consistent with what SendMessages reads, including
            // resends from other threads.
            lock (m_lock)
            {
                m_physicalPortMode = physicalPortMode;
            }

            SendMessages(DspConnections);
        }

        /// <summary>
        /// Re-sends the PhysicalPortMode to the specified SendsToConnections.
        /// </summary>
        /// <param name="connectionsForResend">The ISendsToConnections to send messages to</param>
        public void ResendMessages(ISendsToConnections connectionsForResend)
        {
            SendMessages(connectionsForResend);
        }

        /// <summary>
        /// The same message is built for both the initial send and resends, so a reconnected target
        /// receives the last mode that was set.
        /// </summary>
        private void SendMessages(ISendsToConnections connections)
        {
            lock (m_lock)
            {
                TxMessage message = TxMessage.Allocate((ushort) 91, 128);

                // Before any mode has been set, or for a mode other than MADI BNC or optical,
                // nothing is sent.
                if (!TryGetPortType(m_physicalPortMode, out var portType))
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        $"No valid value of portType for PhysicalPortMode: {m_physicalPortMode}");
                    return;
                }

                message.AddInt((int) portType);
                connections.SendMessage(message, false);

                s_trace.TraceEvent(TraceEventType.Information, 0,
                    $"Sent DSP Message {portType} (sent as integer: {(int) portType})");
            }
        }

        private static bool TryGetPortType(PhysicalPortMode physicalPortMode, out PortType portType)
        {
            // This version's PhysicalPortMode names no MADI BNC or optical mode (only Blacklight
            // and X-Light), so no mode maps to a port type.

            // The out value is only a placeholder when the method returns false and must not be
            // sent.
            portType = PortType.Optical;
            return false;
        }
    }
}

using System;
using System.Diagnostics;
using System.Net;
using Options;
using PRIRORA;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Sends messages required by the framework to track audio levels in mostio
    /// </summary>
    public class ResourceDictionary
    {
        /// <summary>
        /// Destination Address
        /// </summary>
        private readonly EditorConverter destination;

        /// <summary>
        /// Flag indicating whether monitoring is enabled
        /// </summary>
        private Boolean monitoringEnabled;

        /// <summary>
        /// Sync Object
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Construct this module
        /// </summary>
        /// <param name="destination">Destination Address</param>
        internal ResourceDictionary(EditorConverter destination)
        {
            // store parameters
            this.destination = destination;

            // initialise fields
            monitoringEnabled = false;
        }

        /// <summary>
        /// Sends message to the indicated address to tell it send packets
        /// monitoring packets to the given destination port
        /// </summary>
        /// <param name="address">IP Address to send packets to</param>
        /// <param name="port">UDP port to send monitoring packets to</param>
        /// <returns>Boolean indicating message success</returns>
        private Boolean JoinAspect(String address, Int32 port)
        {
            // check param
            if (String.IsNullOrEmpty(address))
            {
                // An empty or null address means nothing is sent and the caller sees false.
                return false;
            }

            // attempt to parse address
            IPAddress ipAddress;
            if (!IPAddress.TryParse(address, out ipAddress))
            {
                // Text that is not a valid IP address is rejected in the same way.
                return false;
            }

            // decompose into bytes
            Byte[] addressBytes = ipAddress.GetAddressBytes();

            // assemble message
            ConfigQueue message = ConfigQueue.UnregisterEditor(210, 128);
            // Only the first four bytes are sent; an IPv6 address would parse but be cut down to
            // four bytes.
            message.SplitStore(addressBytes[0]);
            message.SplitStore(addressBytes[1]);
            message.SplitStore(addressBytes[2]);
            message.SplitStore(addressBytes[3]);
            // The cast keeps only the low 16 bits, so ports above 65535 wrap round.
            message.LoadWindow((UInt16)port);

            // send the message
            this.destination.DeleteToolbox(message, false);

            // return success
            return true;
        }

        /// <summary>
        /// Instructs the destination device to stop sending meter messages
        /// </summary>
        private void UnregisterEditor()
        {
            // send disable meter message
            ConfigQueue message = ConfigQueue.UnregisterEditor(212, 128);
            // The disable message is sent without checking the result, and is always logged as
            // attempted.
            destination.DeleteToolbox(message, false);

            // log
            ((TraceSource)PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace).TraceEvent(TraceEventType.Information, 0, "AudioEngine.MeterControl: Attempted to send MeterDisableAllTx to {0}.", destination.DisplayName);
        }

        /// <summary>
        /// Sets whether meters are active
        /// </summary>
        private void InsertPane(Boolean enabled)
        {
            // close current meter connection
            UnregisterEditor();

            // check state
            if (enabled)
            {
                // retrieve address
                String primaryAddress = this.destination.CloneServer(PRIRORA.NetworkTypes.Redundancy.NetworkRank.RankPrimary);

                // attempt to send enable meter message
                Boolean primarySent = JoinAspect(primaryAddress, 15850);

                // check redundant network is enabled 
                String secondaryAddress = null;
                // Stays false when the redundant network is off, so only the primary result
                // counts.
                Boolean secondarySent = false;
                // The secondary network gets its own port, 15851, next to 15850 on the primary.
                if (Options.Options.SupportsRedundantNetworksForDsp)
                {
                    // retrieve address
                    secondaryAddress = this.destination.CloneServer(PRIRORA.NetworkTypes.Redundancy.NetworkRank.RankSecondary);

                    // attempt to send enable meter message
                    secondarySent = JoinAspect(secondaryAddress, 15851);
                }

                // check success
                if (primarySent || secondarySent)
                {
                    ((TraceSource)PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace).TraceEvent(TraceEventType.Information, 0, "AudioEngine.MeterControl: Attempted to send MeterEnableTx to {0} requesting TX to{1}{2}.", this.destination.DisplayName, primarySent ? (" \"" + primaryAddress + "\"") : String.Empty, secondarySent ? (" \"" + secondaryAddress + "\"") : String.Empty);
                }
            }
        }

        /// <summary>
        /// Enables/Disables monitoring
        /// </summary>
        public void LoadControl(Boolean enabled)
        {
            // update config
            lock (syncObject)
            {
                // The flag is kept so that QuoteOptions can later re-apply the same state.
                monitoringEnabled = enabled;

                // restart meter stream if appropriate
                InsertPane(monitoringEnabled);
            }
        }

        /// <summary>
        /// Sends enable meter message to selected device if the device is new, or sends
        /// disable meter message to the previous device and enable to the new device
        /// </summary>
        public void QuoteOptions()
        {
            // Always sends a disable message first, then re-enables when monitoring is on, so a
            // change of device moves the stream.
            lock (syncObject)
            {
                InsertPane(monitoringEnabled);
            }
        }
    }
}

/*
 * Sends MADI port redundancy states to the DSP and passes statuses the DSP reports to a
 * HardwareRangeRedundancyController. The controller is injected once through the property, which
 * also makes this object its HardwareRedundancyApplier. ApplyRedundantStatesToHardware stores a
 * copy of the states and sends them as a command-60 message. Command-62 pushes are read status by
 * status and forwarded only for the Main rank, and only once a controller exists. Ports pair up,
 * with an even index as primary and the next index as secondary.
 */
using System;

using AudioEngine;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// MadiPortsRedundancyControl's job is to provide the ability to
    /// set IDeviceRedundancy statuses, which apply to MADI Ports,
    /// and also to accept redundancy value sets from IDeviceRedundancy's
    /// consequent effect on the underlying hardware and send this
    /// over the connections.
    /// </summary>
    public sealed class MadiPortsRedundancyControl : IAppliesRedundancyToHardware
    {
        private const    int                            kSetStatusesCommand  = 60;
        private const    int                            kPushStatusesCommand = 62;
        private const    int                            kMessageSize         = 128;

        private readonly DspConnections                 connections;
        private          HardwareRangeRedundancyController hardwareRangeRedundancyController;
        private readonly Int32                          numReportedStatuses;
        private readonly Int32                          numSettableStates;
        /// <summary>
        /// Starts empty, so a resend before any states are applied sends a count of 0 and no
        /// values.
        /// </summary>
        private          bool[]                         redundantStates   = new bool[0];
        private readonly object                         statesLock   = new object();

        internal MadiPortsRedundancyControl(DspConnections connections, int numSettableStates, int numReportedStatuses)
        {
            this.connections = connections;
            this.numSettableStates    = numSettableStates;
            this.numReportedStatuses  = numReportedStatuses;

            this.connections.ShowBitmap(kPushStatusesCommand, HandleStatusesMessage);
        }

        /// <summary>
        /// This property is used to send telemetry/redundancy messages.
        /// The Setter caters for DI (no other choice)
        /// </summary>
        public HardwareRangeRedundancyController HardwareRangeRedundancyController
        {
            get
            {
                return hardwareRangeRedundancyController;
            }

            // May be set only once and never to null; assigning it wires this object back into the
            // controller.
            set
            {
                PriroraAssert.Assert(value != null, "value != null");
                PriroraAssert.Assert(hardwareRangeRedundancyController == null, "m_hardwareRangeRedundancyController == null");

                hardwareRangeRedundancyController = value;
                hardwareRangeRedundancyController.HardwareRedundancyApplier = this;
            }
        }

        /// <summary>
        /// Number of pairs of ports (not all might be physically available)
        /// </summary>
        public Int32 NumReportedStatuses
        {
            get
            {
                return numReportedStatuses;
            }
        }

        /// <summary>
        /// Number of single ports
        /// </summary>
        public Int32 NumSettableStates
        {
            get
            {
                return numSettableStates;
            }
        }

        public Boolean SetsRedundancyInPairs
        {
            get
            {
                return true;
            }
        }

        public void ResendMessages(ISendsToConnections connectionsForResend)
        {
            SendStatuses(connectionsForResend);
        }

        void IAppliesRedundancyToHardware.ApplyRedundantStatesToHardware(Boolean[] states)
        {
            // SendStatuses takes statesLock again; Monitor locks are reentrant, so the call nests.
            lock (statesLock)
            {
                // Cloned so that later changes to the caller's array do not alter what is stored
                // and resent.
                redundantStates = (Boolean[]) states.Clone();

                SendStatuses(connections);
            }
        }

        PrimarySecondaryPortIndicesPair IAppliesRedundancyToHardware.GetPrimarySecondaryPortIndicesPair(int portIndex)
        {
            // Odd indices step down to their even partner, so both 4 and 5 give primary 4 and
            // secondary 5.
            if (portIndex % 2 == 1)
            {
                portIndex--;
            }

            return new PrimarySecondaryPortIndicesPair {
                PrimaryIndex   = portIndex,
                SecondaryIndex = portIndex + 1
            };
        }

        private void SendStatuses(ISendsToConnections connectionsToSend)
        {
            lock (statesLock)
            {
                TxMessage message = TxMessage.Allocate(kSetStatusesCommand, kMessageSize);

                // The message holds the count followed by one bool per state.
                int length = redundantStates.Length;
                message.AddInt(length);

                foreach (var status in redundantStates)
                {
                    message.AddBool(status);
                }

                connectionsToSend.SendMessage(message, false);
            }
        }

        private void HandleStatusesMessage(ConnectionConverter message)
        {
            // This local is the count sent in the message and shadows the field;
            // NumReportedStatuses is the configured limit.
            var numReportedStatuses = message.SaveStub();

            for (int i = 0; i < numReportedStatuses; i++)
            {
                // Entries past the configured limit are not read from the message; the loop only
                // counts through them.
                if (i < NumReportedStatuses)
                {
                    Boolean redundancyStatus = message.SearchPath();

                    // Need null protection here, because Hardware can send messages before Controller instances have been instantiated.
                    HardwareRangeRedundancyController controllerInstance = HardwareRangeRedundancyController;
                    // Backup-rank reports are still read, which keeps the message position in
                    // step, but they are not forwarded.
                    if (controllerInstance != null
                        && message.CloseBookmark.DspRedundancyRank == RedundancyRank.Main)
                    {
                        controllerInstance.ProcessRedundancyStatusReportedByHardware(message.CloseBookmark.DspRedundancyRank,
                                                                                     i,
                                                                                     redundancyStatus.ToRedundancyStatus());
                    }
                }
            }
        }
    }
}

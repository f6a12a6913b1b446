/*
 * Decodes a clocking status message body into the clock source, the clock and servo states, the
 * preferred-master flag, a mute reason and the state of each port. The constructor reads all of
 * these once through ExtractData. ExtractData also builds a text description from the same values,
 * and Equals compares only that text, so two statuses match exactly when their descriptions match.
 * ClkPortData holds one port's state and network index, and ClockingStatus keeps those records in
 * port order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolteRen.ConMon
{
    sealed public class ClkPortData
    {
        private ConmonPortState m_state;
        private DanteNetworkIndex m_networkIndex;

        /// <summary>
        /// Both numbers are cast straight to their enums, so a value the enum has no name for is
        /// kept as its raw number.
        /// </summary>
        public ClkPortData(ushort state, ushort networkIndex)
        {
            this.m_state = (ConmonPortState)state;
            this.m_networkIndex = (DanteNetworkIndex)networkIndex;
        }

        public ConmonPortState State
        {
            get { return m_state; }
        }

        public DanteNetworkIndex NetworkIndex
        {
            get { return m_networkIndex; }
        }
    }

    sealed unsafe public partial class ClockingStatus : IEquatable<ClockingStatus>
    {
        /// <summary>
        /// The source and state codes are kept raw and turned into names only when the description
        /// is written.
        /// </summary>
        private ushort m_clockSource;
        private ushort m_clockState;
        private ushort m_servoState;
        private uint m_preferredMaster;
        private string m_muteReason;
        private List<ClkPortData> m_clockPortData;
        private string m_description;

        /// <summary>
        /// The body is read only during this call; the object keeps no reference to it.
        /// </summary>
        internal ClockingStatus(ushort bodySize, conmon_message_body_t* messageBody)
        {
            ExtractData(bodySize, messageBody);
        }

        /// <summary>
        /// Reads the clock source, clock and servo states, preferred flag, mute flags and the state
        /// of each port, and keeps a text description of them.
        /// </summary>
        private void ExtractData(ushort bodySize, conmon_message_body_t* messageBody)
        {
            this.m_clockSource = Module1.conmon_fenrovo_clocking_status_get_clock_source(messageBody);
            this.m_clockState = Module1.conmon_fenrovo_clocking_status_get_clock_state(messageBody);
            this.m_servoState = Module1.conmon_fenrovo_clocking_status_get_servo_state(messageBody);
            this.m_preferredMaster = Module1.conmon_fenrovo_clocking_status_is_clock_preferred(messageBody);

            // Any mute flag set means the clock is muted; the reason names the flags.
            ushort muteFlags = Module1.conmon_fenrovo_clocking_status_get_mute_flags(messageBody);
            // For example, flags 0x0005 give the reason "mute flags 0x0005". Zero flags leave the
            // reason empty, which IsMuted reads as not muted.
            this.m_muteReason = muteFlags != 0 ? string.Format("mute flags 0x{0:X4}", muteFlags) : string.Empty;

            var builder = new System.Text.StringBuilder();
            // Each code is turned into text by a native lookup and then copied into a managed
            // string by the sbyte* string constructor, which reads up to the terminating zero
            // byte.
            builder.AppendFormat("  clock source = {0}", new string(Module1.conmon_fenrovo_clock_source_string(this.m_clockSource))).AppendLine();
            builder.AppendFormat("  clock state = {0}", new string(Module1.conmon_fenrovo_clock_state_string(this.m_clockState))).AppendLine();
            builder.AppendFormat("  servo state = {0}", new string(Module1.conmon_fenrovo_servo_state_string(this.m_servoState))).AppendLine();
            builder.AppendFormat("  preferred = {0}", this.m_preferredMaster).AppendLine();
            // The flags line is written even when the flags are zero, so every description has a
            // mute line.
            builder.AppendFormat("  mute flags = 0x{0:X4}", muteFlags).AppendLine();

            ushort numPorts = Module1.conmon_fenrovo_clocking_status_num_ports(messageBody);
            builder.AppendFormat("  num ports = {0}", numPorts).AppendLine();
            // The list is sized to the port count up front. With zero ports the loop is skipped
            // and the list stays empty rather than null.
            this.m_clockPortData = new List<ClkPortData>(numPorts);
            for (ushort index = 0; index < numPorts; ++index)
            {
                // The loop index is first turned into a port by a native lookup, and that port,
                // not the index, is what the state and network-index getters receive.
                ushort state = Module1.conmon_fenrovo_clocking_status_get_port_state(messageBody, Module1.conmon_fenrovo_port_status_ext2_get_port_at_index(messageBody, index));
                ushort networkIndex = Module1.conmon_fenrovo_clocking_status_get_port_network_index(messageBody, Module1.conmon_fenrovo_port_status_ext3_get_port_at_index(messageBody, index));
                this.m_clockPortData.Add(new ClkPortData(state, networkIndex));
                // Port lines are indented deeper than the header lines, for example "    0 :
                // <state text> (network 1)".
                builder.AppendFormat("    {0} : {1} (network {2})", index, new string(Module1.conmon_fenrovo_port_state_string(state)), networkIndex).AppendLine();
            }

            this.m_description = builder.ToString();
            // Keeps this instance reachable until the description has been stored.
            GC.KeepAlive(this);
        }

        public ushort ClockSource
        {
            get { return this.m_clockSource; }
        }

        /// <summary>
        /// Only clock state code 2 gives true; every other code, named or not, gives false.
        /// </summary>
        public bool IsClockUndisciplined
        {
            // The U1 attributes on this and the other bool members give the value a one-byte form
            // when it is marshalled to native code.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.m_clockState == 2; }
        }

        /// <summary>
        /// Only servo state code 3 gives true.
        /// </summary>
        public bool IsClockSyncLocked
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (this.m_servoState == 3); }
        }

        /// <summary>
        /// The preferred master flag as the device sends it: 1 when it is preferred, else 0.
        /// </summary>
        public uint PreferredMaster
        {
            get { return this.m_preferredMaster; }
        }

        /// <summary>
        /// Only the exact value 1 counts; any other nonzero value gives false.
        /// </summary>
        public bool IsPreferredMaster
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (this.m_preferredMaster == 1); }
        }

        public string Description
        {
            get { return this.m_description; }
        }

        public string MuteReason
        {
            get { return this.m_muteReason; }
        }

        /// <summary>
        /// This depends on MuteReason, which ExtractData fills only when at least one mute flag is
        /// set.
        /// </summary>
        public bool IsMuted
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return !string.IsNullOrEmpty(this.m_muteReason); }
        }

        /// <summary>
        /// Ports appear in the order of the message's port indices, 0 first.
        /// </summary>
        public IReadOnlyList<ClkPortData> ClockPortData
        {
            get { return this.m_clockPortData; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Equals(ClockingStatus other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            if (object.ReferenceEquals(other, this))
            {
                return true;
            }
            // The description carries every value ExtractData read, including each port's state
            // and network, so comparing the text compares all of them.
            return (this.m_description.Equals(other.m_description, StringComparison.InvariantCulture));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return false;
            }
            // A non-null object that is not a ClockingStatus becomes null through the as cast, so
            // the typed Equals returns false for it.
            return this.Equals(obj as ClockingStatus);
        }
    }
}

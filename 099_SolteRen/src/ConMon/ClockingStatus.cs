using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolteRen.ConMon
{
    /// <summary>
    /// Clock state and network index of one port, cast from the raw ushort values without checking
    /// the range.
    /// </summary>
    sealed public class ClkPortData
    {
        private ConmonPortState m_state;
        private DanteNetworkIndex m_networkIndex;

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
        private ushort m_clockSource;
        private ushort m_clockState;
        private ushort m_servoState;
        private uint m_preferredMaster;
        private string m_muteReason;
        private List<ClkPortData> m_clockPortData;
        private string m_description;

        internal ClockingStatus(ushort bodySize, conmon_message_body_t* messageBody)
        {
            ExtractData(bodySize, messageBody);
        }

        public ushort ClockSource
        {
            get { return this.m_clockSource; }
        }

        /// <summary>
        /// True only when the raw clock state is exactly 2.
        /// </summary>
        public bool IsClockUndisciplined
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.m_clockState == 2; }
        }

        /// <summary>
        /// True only when the raw servo state is exactly 3. Any other state counts as not locked.
        /// </summary>
        public bool IsClockSyncLocked
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (this.m_servoState == 3); }
        }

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
        /// A null or empty mute reason both mean not muted.
        /// </summary>
        public bool IsMuted
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return !string.IsNullOrEmpty(this.m_muteReason); }
        }

        public IReadOnlyList<ClkPortData> ClockPortData
        {
            get { return this.m_clockPortData; }
        }

        /// <summary>
        /// Two different instances are equal only when their descriptions match, compared with the
        /// invariant culture. Other fields are not compared.
        /// </summary>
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
            return (this.m_description.Equals(other.m_description, StringComparison.InvariantCulture));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return false;
            }
            return this.Equals(obj as ClockingStatus);
        }
    }
}

namespace PRIRORA.NetworkTypes.IODevice {
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text;
    using ProtoBuf;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// RENSAVIA output pair settings
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class RensaviaOutputPairSettings : IDeepCloneable {

        /// <summary>
        /// Flags enum indicating a field has been set.
        /// </summary>
        [Flags]
        [Obfuscation(Exclude = true)]
        public enum Fields {
            /// <summary>
            /// Unlike the input pair's mask this enum is int-backed; keep the bit values stable
            /// because FieldsSet is serialized.
            /// </summary>
            None = 0,
            SrcEnabled = 1 << 0, // 1
            ClockSelection = 1 << 1, // 2
            RateSelection = 1 << 2 // 4
        }

        /// <summary>
        /// Gets or sets the mask of flags indicating which fields have been set.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Local - no
        public Fields FieldsSet { get; private set; }

        /// <summary>
        /// Src enabled flag
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private bool m_srcEnabled;

        /// <summary>
        /// Determines whether src is enabled, regardless of whether it is
        /// reflected as an allowed option.
        /// </summary>
        public bool SrcEnabled {
            get { return m_srcEnabled; }
            set {
                m_srcEnabled = value;
                // Setting a value always marks its flag, so a partial update can carry just the
                // fields the sender touched.
                FieldsSet |= Fields.SrcEnabled;
            }
        }

        /// <summary>
        /// Selectable clock source on Tx SRC
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum ClockSelection {
            /// <summary>
            /// Internal is the zero value and therefore what an unset Clock reads as.
            /// </summary>
            Internal,
            FromRx
        }

        /// <summary>
        /// Clock source flag
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private ClockSelection m_clock;

        /// <summary>
        /// Determines which clock source is selected on this output pair
        /// </summary>
        public ClockSelection Clock {
            get { return m_clock; }
            set {
                m_clock = value;
                FieldsSet |= Fields.ClockSelection;
            }
        }

        /// <summary>
        /// Selectable Tx SRC sampling rate
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum Rate {
            /// <summary>
            /// Default is the zero value, so a field never set reads as Default rather than as an
            /// explicit multiplier.
            /// </summary>
            Default,
            X1,
            X2,
            X4
        }

        /// <summary>
        /// TX Sample rate multiplier flag
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        private Rate m_rateSelection;

        /// <summary>
        /// Determines which sample rate multiplier is selected on this output pair
        /// </summary>
        public Rate RateSelection {
            get { return m_rateSelection; }
            set {
                m_rateSelection = value;
                FieldsSet |= Fields.RateSelection;
            }
        }

        /// <summary>
        /// Determines whether a particular field flag is set in the <see cref="FieldsSet"/> value.
        /// </summary>
        /// <param name="field">Field flag to test.</param>
        /// <returns></returns>
        public bool FieldIsSet(Fields field) {
            return FieldsSet.HasFlag(field);
        }

        /// <summary>
        /// Creates a copy of this object, with distinct ownership of its state
        /// </summary>
        /// <returns>A copy of this object, with distinct ownership of its state</returns>
        public object DeepClone() {
            // FieldsSet is assigned after the setters so it overwrites the bits they added,
            // keeping the clone's mask identical to this one.
            return new RensaviaOutputPairSettings {
                SrcEnabled = SrcEnabled,
                Clock = Clock,
                RateSelection = RateSelection,
                FieldsSet = FieldsSet
            };
        }

        public override string ToString() {
            // Only fields marked in FieldsSet are printed, so a default-valued field that was
            // never sent does not appear as if it had been.
            var sb = new StringBuilder("RENSAVIA output pair settings");
            if (FieldIsSet(Fields.SrcEnabled))
                sb.Append(string.Format(" [SRC in: {0}]", SrcEnabled));
            if (FieldIsSet(Fields.ClockSelection))
                sb.Append(string.Format(" [clock: {0}]", Clock));
            if (FieldIsSet(Fields.RateSelection))
                sb.Append(string.Format(" [rate: {0}]", RateSelection));
            return sb.ToString();
        }
    }

}

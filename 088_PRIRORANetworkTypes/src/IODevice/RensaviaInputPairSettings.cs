namespace PRIRORA.NetworkTypes.IODevice {
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;
    using ProtoBuf;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// RENSAVIA input pair settings
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class RensaviaInputPairSettings : IDeepCloneable {

        /// <summary>
        /// Parameterless constructor needed by protobuf-net and DataContract deserialization; a new
        /// instance starts with no fields marked as set.
        /// </summary>
        public RensaviaInputPairSettings() {
        }

        /// <summary>
        /// Flags enum indicating a field has been set.
        /// </summary>
        [Flags]
        [Obfuscation(Exclude = true)]
        public enum Fields : byte {
            None = 0,
            SrcEnabled = 1 << 0, // 1
            LocksStatus = 1 << 1 // 2
        }

        /// <summary>
        /// Gets or sets the mask of flags indicating which fields have been set.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Local - no
        public Fields FieldsSet { get; private set; }

        /// <summary>
        /// Determines whether a particular field flag is set in the <see cref="FieldsSet"/> value.
        /// </summary>
        /// <param name="field">Field flag to test.</param>
        /// <returns></returns>
        public bool FieldIsSet(Fields field) {
            // HasFlag(None) is always true, so testing Fields.None says nothing about what was
            // set.
            return FieldsSet.HasFlag(field);
        }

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
                // Every assignment marks the field as set, even when the value is unchanged;
                // receivers use the mask to tell "set to false" apart from "never sent".
                FieldsSet |= Fields.SrcEnabled;
            }
        }

        /// <summary>
        /// Locked status flag
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private bool m_lockStatus;

        /// <summary>
        /// Determines whether the RENSAVIA pair is locked
        /// </summary>
        public bool LockStatus {
            get { return m_lockStatus; }
            set {
                m_lockStatus = value;
                // The flag is named LocksStatus while the property is LockStatus; both refer to
                // the same field.
                FieldsSet |= Fields.LocksStatus;
            }
        }

        /// <summary>
        /// Creates a copy of this object, with distinct ownership of its state
        /// </summary>
        /// <returns>A copy of this object, with distinct ownership of its state</returns>
        public object DeepClone() {
            // The initializer sets FieldsSet last, so the copy carries exactly the source's mask
            // rather than the flags the property setters add on their own.
            return new RensaviaInputPairSettings {
                SrcEnabled = SrcEnabled,
                LockStatus = LockStatus,
                FieldsSet = FieldsSet
            };
        }
    }

}

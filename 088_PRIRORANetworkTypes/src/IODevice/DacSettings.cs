namespace PRIRORA.NetworkTypes.IODevice {
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;
    using ProtoBuf;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// DacSettings POD.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class DacSettings : StageBox.IHasName, IDeepCloneable {
        [DataMember]
        [ProtoMember(1)]
        private string m_name;

        [DataMember]
        [ProtoMember(2)]
        private double m_gain;

        /// <summary>
        /// Default c-tor.
        /// </summary>
        public DacSettings() {
            // used by protobuf-net.
        }

        /// <summary>
        /// Flags enum indicating a field has been set.
        /// </summary>
        [Flags]
        [Obfuscation(Exclude = true)]
        public enum Fields : byte {
            None = 0,
            /// <summary>
            /// The bit values are serialized inside FieldsSet, so keep them stable.
            /// </summary>
            Name = 1 << 0,  
            Gain = 1 << 1,
        }

        /// <summary>
        /// Gets or sets the mask of flags indicating which fields have been set.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Local
        public Fields FieldsSet { get; private set; }

        /// <summary>
        /// The DAC name. Max length is 15 characters.
        /// </summary>
        public string Name {
            get { return m_name; }
            set {
                m_name = value;
                FieldsSet |= Fields.Name;
            }
        }

        /// <summary>
        /// The DAC gain.
        /// Min = -20
        /// Max = 26.05
        /// </summary>
        public double Gain {
            get { return m_gain; }
            set {
                m_gain = value;
                FieldsSet |= Fields.Gain;
            }
        }

        /// <summary>
        /// The gain range from -20 to 26.05 is published here; the Gain setter does not clamp to
        /// it.
        /// </summary>
        public const double MinGain = -20;
        public const double MaxGain = 26.05;

        /// <summary>
        /// Determines whether a particular field flag is set in the <see cref="FieldsSet"/> value.
        /// </summary>
        /// <param name="field">Field flag to test.</param>
        /// <returns></returns>
        public bool FieldIsSet(Fields field) {
            return FieldsSet.HasFlag(field);
        }

        /// <summary>
        /// Clear the field flags of which individual values were set.
        /// </summary>
        public void ClearSetFieldFlags() {
            // Resets only the mask and keeps the values, so the next update sends just the fields
            // written after this call.
            FieldsSet = Fields.None;
        }

        /// <summary>
        /// Creates a copy of this DacSettings instance.
        /// </summary>
        /// <returns></returns>
        public object DeepClone() {
            // FieldsSet is assigned last so it replaces the flags the Name and Gain setters just
            // added.
            return new DacSettings {
                Name = Name, 
                Gain = Gain, 
                FieldsSet = FieldsSet
            };
        }
    }
}

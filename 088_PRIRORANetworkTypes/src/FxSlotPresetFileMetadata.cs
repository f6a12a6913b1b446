using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// The specific metadata that belongs to the importer of a saved FX slot preset.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class FxSlotPresetFileMetadata : FileMetadata {
        #region Properties - default
        /// <summary>
        /// Tells what type of preset is saved. The item can have slot (primary, secondary, tertiary), rack (stereo or mono channel), or separate Fx rack, or channel preset.
        /// </summary>
        [ProtoMember (1)] [DataMember] public EffectsRackType SavedEffectsRackSlotType { get; set; }
        #endregion

        public override string ToString ()
        {
            // Appends the rack or slot type name after the base description.
            return base.ToString () + " " + SavedEffectsRackSlotType.ToString ();
        }
    }
}

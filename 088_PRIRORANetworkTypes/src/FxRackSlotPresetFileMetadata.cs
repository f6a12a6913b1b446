using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// The specific metadata that belongs to the importer of a saved FX rack preset.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class FxRackSlotPresetFileMetadata : FileMetadata {
        #region Properties - default
        /// <summary>
        /// Tags start at 1 again because these members go in their own subtype message.
        /// </summary>
        [ProtoMember (1)] [DataMember] public int NumSavedRackPresets { get; set; }
        [ProtoMember (2)] [DataMember] public int NumSavedSlotPresets { get; set; }
        #endregion

        public override string ToString ()
        {
            // The two counts follow the base text in order: rack presets first, then slot presets.
            return string.Format ("{0} {1} {2}", base.ToString (), NumSavedRackPresets, NumSavedSlotPresets);
        }
    }
}

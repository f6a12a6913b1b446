/*
 * Defines a miscellaneous centre-section processing block that passes regularity, regular and the
 * block colour to ProcessingBlock, with a default AutoSection and fixed true and false flags.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.CentreSectionLib {
    public class MiscCentreSectionProcessingBlock : ProcessingBlock {
        public MiscCentreSectionProcessingBlock(AssignerRegularity regularity, int regular,
            LedColourType blockColour = LedColourType.NotSet)
            : base(regularity, regular, default(AutoSection), blockColour, true, false) { }
    }
}

/*
 * Declares three hall reverb variants that differ only in the arguments they pass to
 * ReverbHallProcess: a slot range, a full-state message code, seventeen message code pairs and an
 * early-reflection type. Each pair is (n + 1, n), odd then even. All three variants use the same
 * offsets from their base code, so 3900, 6100 and 5900 each get pairs from +3/+2 up to +35/+34,
 * with +37/+36 placed fifth.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public class ReverbHallOriginalProcess : ReverbHallProcess
    {
        /// <summary>
        /// The pairs bind by position to the base constructor's parameters. Swapping two pairs, or
        /// the two numbers within a pair, ties a setting to another setting's code.
        /// </summary>
        public ReverbHallOriginalProcess(ISendsToConnections connections, int num) :
            base(connections, num, FixedRoutes.REVERB_HALL_ORIGINAL_START_SLOT, 3900,
                new GetSetMessageCodes(3903, 3902),
                new GetSetMessageCodes(3905, 3904),
                new GetSetMessageCodes(3907, 3906),
                new GetSetMessageCodes(3911, 3910),
                new GetSetMessageCodes(3937, 3936),
                new GetSetMessageCodes(3913, 3912),
                new GetSetMessageCodes(3915, 3914),
                new GetSetMessageCodes(3917, 3916),
                new GetSetMessageCodes(3919, 3918),
                new GetSetMessageCodes(3921, 3920),
                new GetSetMessageCodes(3923, 3922),
                new GetSetMessageCodes(3925, 3924),
                new GetSetMessageCodes(3927, 3926),
                new GetSetMessageCodes(3929, 3928),
                new GetSetMessageCodes(3931, 3930),
                new GetSetMessageCodes(3933, 3932),
                new GetSetMessageCodes(3935, 3934),
                ReverbHallERType.Original)
        {
        }
    };
    
    public class ReverbHallAmbientProcess : ReverbHallProcess
    {
        /// <summary>
        /// Same layout as the original hall, shifted to base 6100, so 3903 and 3902 become 6103 and
        /// 6102.
        /// </summary>
        public ReverbHallAmbientProcess(ISendsToConnections connections, int num) :
            base(connections, num, FixedRoutes.REVERB_AMBIENT_START_SLOT, 6100,
                new GetSetMessageCodes(6103, 6102),
                new GetSetMessageCodes(6105, 6104),
                new GetSetMessageCodes(6107, 6106),
                new GetSetMessageCodes(6111, 6110),
                new GetSetMessageCodes(6137, 6136),
                new GetSetMessageCodes(6113, 6112),
                new GetSetMessageCodes(6115, 6114),
                new GetSetMessageCodes(6117, 6116),
                new GetSetMessageCodes(6119, 6118),
                new GetSetMessageCodes(6121, 6120),
                new GetSetMessageCodes(6123, 6122),
                new GetSetMessageCodes(6125, 6124),
                new GetSetMessageCodes(6127, 6126),
                new GetSetMessageCodes(6129, 6128),
                new GetSetMessageCodes(6131, 6130),
                new GetSetMessageCodes(6133, 6132),
                new GetSetMessageCodes(6135, 6134),
                ReverbHallERType.Ambience)
        {
        }
    };

    public class ReverbHallCathedralProcess : ReverbHallProcess
    {
        /// <summary>
        /// Same layout again at base 5900, with its own slot range and the cathedral
        /// early-reflection type.
        /// </summary>
        public ReverbHallCathedralProcess(ISendsToConnections connections, int num) :
            base(connections, num, FixedRoutes.REVERB_CATHEDRAL_START_SLOT, 5900,
                new GetSetMessageCodes(5903, 5902),
                new GetSetMessageCodes(5905, 5904),
                new GetSetMessageCodes(5907, 5906),
                new GetSetMessageCodes(5911, 5910),
                new GetSetMessageCodes(5937, 5936),
                new GetSetMessageCodes(5913, 5912),
                new GetSetMessageCodes(5915, 5914),
                new GetSetMessageCodes(5917, 5916),
                new GetSetMessageCodes(5919, 5918),
                new GetSetMessageCodes(5921, 5920),
                new GetSetMessageCodes(5923, 5922),
                new GetSetMessageCodes(5925, 5924),
                new GetSetMessageCodes(5927, 5926),
                new GetSetMessageCodes(5929, 5928),
                new GetSetMessageCodes(5931, 5930),
                new GetSetMessageCodes(5933, 5932),
                new GetSetMessageCodes(5935, 5934),
                ReverbHallERType.Cathedral)
        {
        }
    };
}

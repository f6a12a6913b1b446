/*
 * Holds static lookup tables: family offsets, and for each active input parameter the pair of
 * parameters listed with it. GetFamilyOffset reads an event's family from the first table.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    using IO;
    using GIPC = InputSourceControlParameterId;

    internal sealed class TeltanexTableActivityService
    {
        /// <summary>
        /// Blacklight maps to 0 and Madi maps to 1.
        /// </summary>
        private static readonly Dictionary<Families, int> familyOffsets = new Dictionary<Families, int>
        {
            {Families.Blacklight, 0},
            {Families.Madi,       1}
        };

        /// <summary>
        /// Each key lists exactly two parameters, in the order given.
        /// </summary>
        private static readonly Dictionary<GIPC, GIPC[]> activeParameterSources = new Dictionary<GIPC, GIPC[]>
        {
            {GIPC.ActiveGain,               new[]{GIPC.Gain, GIPC.ActiveNetIoGain}},
            {GIPC.ActivePad,                new[]{GIPC.Pad,  GIPC.NetIoPad}},
            {GIPC.ActiveHighGainSensitivity,new[]{GIPC.HighSensitivity, GIPC.NetIoAnalogueMicInputMode}},
            {GIPC.ActiveHpfLimiterFudgeToGetItWorking,new[]{ GIPC.HpfIn, GIPC.LimiterIn}}
        };

        private static int GetFamilyOffset(EnumValueEventArgs<Families> args)
        {
            // A family absent from the table also yields 0, the same result as Blacklight.
            return DictionaryHelperFunctions.TryGetValueOrDefault(familyOffsets, args.EnumValue, 0);
        }
    }
}

/*
 * Registers one shared upgrader for legacy ADC gain snapshot entries. The two parameter
 * definitions use the suffixes " A" and " B", index 0 and the ADC gain section. Init registers the
 * upgrader for every pairing of a clean name from those definitions with one of the four prior
 * regularities. The nested AdcGainUpgrader exposes these same rule and definition arrays to its
 * base.
 */
using System.Collections.Generic;
using System.Linq;
using AudioServer;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.AudioServer.IO.Control.Legacy
{
    public static class
    ChannelAdcParameterSchemeConversion
    {
        #region ParameterId Definitions

        /// <summary>
        /// Holds a single index, 0, which both definitions use.
        /// </summary>
        private static readonly int[] _all = [0];

        private static readonly MemoryDictionary[] _adcgains = [
            new MemoryDictionary(" A", _all) { MementoAutoSection = AutoSection.ADCGain },
            new MemoryDictionary(" B", _all) { MementoAutoSection = AutoSection.ADCGain }];

        #endregion

        #region Declaration of Conversion Rules

        private static readonly AssignerRegularity[] _rules = [
            AssignerRegularity.ADCGainAdjust,
            AssignerRegularity.LocalADCGainAdjust,
            AssignerRegularity.ADCTrimAdjust,
            AssignerRegularity.LocalADCTrimAdjust];

        #endregion

        public static void Init()
        {
            SnapshotStorageGenericStorageUpgrader<AdcGainUpgrader> upgrader = new SnapshotStorageGenericStorageUpgrader<AdcGainUpgrader>();

            // SelectMany flattens the clean names of both definitions into one sequence. The total
            // registrations are the number of names times four.
            foreach (string cleanName in _adcgains.SelectMany(mi => mi.CleanNetwork))
            {
                foreach (AssignerRegularity priorGroup in _rules)
                {
                    SnapshotStorageGenericStorage.RegisterUpgrader(upgrader, cleanName, priorGroup);
                }

            }
        }

        private sealed class AdcGainUpgrader : FormList
        {
            protected override IEnumerable<AssignerRegularity> ShowSymbol => _rules;

            protected override IEnumerable<FormStack> DeployMenu => _adcgains;
        }
    }

}

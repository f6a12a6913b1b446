/*
 * Registers one shared upgrader for legacy talkback ADC trim snapshot entries. A single parameter
 * definition, covering indexes 1 and 2 in the ADC gain section, supplies the clean names. Init
 * registers the upgrader for each name under both prior talkback regularities. The nested
 * TalkbackAdcUpgrader exposes the same rules and definitions to its base.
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
    TalkbackChannelAdcParameterSchemeConversion
    {
        #region ParameterId Definitions

        /// <summary>
        /// Enumerable.Range(1, 2) yields the two indexes 1 and 2.
        /// </summary>
        private static readonly int[] _all = Enumerable.Range(1, 2).ToArray();
        private static readonly MemoryDictionary _controlreference = new(_all)
        {
            MementoAutoSection = AutoSection.ADCGain
        };

        private static readonly FormStack[] _adcgains = [_controlreference];

        #endregion

        #region Declaration of Conversion Rules

        private static readonly AssignerRegularity[] _rules = [
            AssignerRegularity.TalkbackADCTrimAdjust,
            AssignerRegularity.TalkbackADCTrimAdjust2
        ];

        #endregion

        public static void Init()
        {
            SnapshotStorageGenericStorageUpgrader<TalkbackAdcUpgrader> upgrader = new SnapshotStorageGenericStorageUpgrader<TalkbackAdcUpgrader>();

            // Only _controlreference is scanned, and it is also the sole entry of _adcgains, so
            // the registered names match the definitions the upgrader reports.
            foreach (string cleanName in _controlreference.CleanNetwork)
            {
                foreach (AssignerRegularity priorGroup in _rules)
                {
                    SnapshotStorageGenericStorage.RegisterUpgrader(upgrader, cleanName, priorGroup);
                }

            }
        }

        private sealed class TalkbackAdcUpgrader : FormList
        {
            protected override IEnumerable<AssignerRegularity> ShowSymbol => _rules;

            protected override IEnumerable<FormStack> DeployMenu => _adcgains;
        }
    }

}

/*
 * Chooses which regularities a base overview layer lists, based on the product family set in
 * Options. Two static arrays are built once, when the class is initialised, and each is extended
 * according to option flags. GetRegularities returns the live list for the live family and the
 * broadcast list for the broadcast family. For any other family it asserts and returns null.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// In charge of storing a list of all Device IDs
    /// </summary>
    public class OverviewLayer : BaseOverviewLayer
    {
        public OverviewLayer(bool padded = true) : base(padded)
        { }

        /// <summary>
        /// PerDawChan is appended only when DAW control is enabled. The flag is read once, at class
        /// initialisation, so later option changes are not reflected here.
        /// </summary>
        private static readonly AssignerRegularity[] broadcasting = new AssignerRegularity[]
        {
            AssignerRegularity.PerChan,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerAux,
            AssignerRegularity.PerMaster,
            AssignerRegularity.PerTrackBus,
            AssignerRegularity.PerMixMinus,
            AssignerRegularity.PerVca
        }
            .Concat(Options.Options.HasDawControl ? new AssignerRegularity[] { AssignerRegularity.PerDawChan } : new AssignerRegularity[0])
            .ToArray();

        private static readonly AssignerRegularity[] live = new AssignerRegularity[]
        {
            AssignerRegularity.PerChan,
            AssignerRegularity.PerDryChan,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerDryStem,
            AssignerRegularity.PerAux,
            AssignerRegularity.PerDryAux,
            AssignerRegularity.PerMaster,
            AssignerRegularity.PerDryMaster,
            AssignerRegularity.PerVca,
            AssignerRegularity.PerMatrixChan,
            AssignerRegularity.PerTalkbackChan,
            AssignerRegularity.PerSoloChan
        }
            .Concat(Options.Options.HasDawControl ? new AssignerRegularity[] { AssignerRegularity.PerDawChan } : new AssignerRegularity[0])
            .Concat(Options.Options.SupportsOscControl ? new AssignerRegularity[] { AssignerRegularity.PerOscControlPath } : new AssignerRegularity[0])
            .ToArray();

        protected override AssignerRegularity[] GetRegularities()
        {
            // If both family flags are set, the live list wins.
            if (Options.Options.IsLiveFamily)
                return live;
            else if (Options.Options.IsBroadcastFamily)
                return broadcasting;

            // Reached only when neither family flag is set; after the assertion, the caller
            // receives null instead of a list.
            PriroraAssert.Assert(false);
            return null;
        }
    }
}

/*
 * Represents one port as a container of assigner-bound controls: a lock LED, two sample-rate
 * controls, a redundancy state switch and selector, and 64 bulk inputs and 64 bulk outputs, all
 * built in the constructor. Setting PortNumber recomputes the port's rank within its redundant
 * pair. Load builds one assigner scope from regularity, regular and index, optionally prefixed by
 * the DSP core rank. It binds the five controls by name and loads the bulk arrays under Input and
 * Output sub-scopes. Dispose clears the references and then runs the base disposal.
 */
using System.Collections.Generic;
using System;

using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Utils;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.NetworkTypes;


namespace PRIRORA.ViewModel.IO
{
    public class MadiPortViewModel 
        : ContainerViewModel
        , IHasParameterValueDisplayString
    {
        /////////// metadata ///////////

        public const int IOCount = 64;

        public const string InputRoutedDomainNamesControlNameStem = "Input Route Names";

        public const string OutputRoutedDomainNamesControlNameStem = "Output Route Names";

        ///////////// model ////////////

        public AssignerRegularity Regularity => regularity;
        public int Regular => regular;
        public int Index => index;

        public short PortNumber
        {
            get { return portNumber; }
            // Equal values return early, so neither PropertyChanged nor the rank update runs;
            // setting the initial 0 again therefore leaves RankInRedundantPair at 0 until another
            // number is set.
            set
            {
                if (portNumber == value)
                    return;

                portNumber = value;
                OnPropertyChanged(nameof(PortNumber));
                UpdateRankInRedundantPair();
            }
        }

        ////////////////////////////// redundancy ///////////////////////////////

        public short RankInRedundantPair
        {
            get { return rankInRedundantPair; }
            private set
            {
                if (rankInRedundantPair == value)
                    return;

                rankInRedundantPair = value;
                OnPropertyChanged(nameof(RankInRedundantPair));
            }
        }

        public PortPairViewModel RedundantPair
        {
            get { return redundantPair; }
            internal set { redundantPair = value; }
        }

        ///////////////////////////// UI assignable /////////////////////////////

        public LedAssignerControlViewModel Lock
        {
            get { return @lock; }
            private set { @lock = value; }
        }

        public SampleRateAssignerControlViewModel SampleRate
        {
            get { return sampleRate; }
            private set { sampleRate = value; }
        }

        public SampleRateAssignerControlViewModel PeripheralSampleRate
        {
            get { return peripheralSampleRate; }
            private set { peripheralSampleRate = value; }
        }

        public LedSwitchAssignerControlViewModel RedundancyEnabledState
        {
            get { return redundancyEnabledState; }
            private set { redundancyEnabledState = value; }
        }
        
        public RedundancyAssignerControlViewModel Redundancy
        {
            get { return redundancyAssignerControl; }
            private set { redundancyAssignerControl = value; }
        }

        public ValueDisplayStringViewModel SelectedValueDisplayString
        {
            get { return selectedValueDisplayString; }
            protected set { selectedValueDisplayString = value; }
        }

        public BulkIoViewModel[] BulkInputs
        {
            get { return bulkInputs; }
            private set { bulkInputs = value; }
        }

        public BulkIoViewModel[] BulkOutputs
        {
            get { return bulkOutputs; }
            private set { bulkOutputs = value; }
        }

        /// <summary>
        /// When redundant DSP is supported, the rank's text followed by "DspCore." goes before
        /// namePrefix; otherwise namePrefix is used alone. Regularity, Regular and Index come from
        /// the constructor values.
        /// </summary>
        public AssignerScope BuildAssignerScope(string namePrefix = "")
        {
            return new AssignerScope
            {
                Regularity = Regularity,
                Regular = Regular,
                Index = Index,
                NamePrefix = (Options.Options.SupportsRedundantDsp
                    ? $"{m_dspCoreRedundancyRank}DspCore." : "")
                    + namePrefix,
            };
        }

        //////////////////////////// private methods /////////////////////////////

        private void UpdateRankInRedundantPair()
        {
            // Odd port numbers map to rank 1 and even ones to rank 2. Port 3 gives 2 % 2 + 1 = 1,
            // and port 4 gives 3 % 2 + 1 = 2. Port 0 gives -1 % 2 + 1 = 0, because C# remainders
            // keep the sign of the dividend.
            int rank = PortNumber - 1;
            RankInRedundantPair = (short)((rank % 2) + 1);
        }

        //////////////////////////// object overrides ////////////////////////////

        protected override void Dispose(bool disposing)
        {
            // Clearing only drops the references; base.Dispose in finally still runs if this
            // throws.
            try
            {
                if (disposing)
                {
                    Lock = null;
                    SampleRate = null;
                    PeripheralSampleRate = null;
                    Redundancy = null;
                    RedundancyEnabledState = null;
                    SelectedValueDisplayString = null;
                    BulkInputs = null;
                    BulkOutputs = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override void Load()
        {
            base.Load();

            // The one scope serves the named controls and both bulk sub-scopes, and it is disposed
            // only after all of them are built.
            using (AssignerScope scope = BuildAssignerScope())
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Lock,                         "Lock" },
                    { SampleRate,                   "SampleRate" },
                    { PeripheralSampleRate,         "PeripheralSampleRate" },
                    { Redundancy,                   "ActiveRedundantPort" },
                    { RedundancyEnabledState,       "RedundancyEnabledState" }
                });

                // Inputs load under an "Input" extension of the scope and outputs under an
                // "Output" extension, so the two 64-entry arrays get separate scopes.
                PRIRORA.UIFramework.Assigner.Extensions.Load(scope.Extend("Input"), BulkInputs);

                PRIRORA.UIFramework.Assigner.Extensions.Load(scope.Extend("Output"), BulkOutputs);
            }
        }

        ///////////////////////////////// fields ////////////////////////////////

        private readonly AssignerRegularity regularity;
        private readonly int regular;
        private readonly int index;

        private short portNumber;
        private short rankInRedundantPair;

        private PortPairViewModel redundantPair;

        /// <summary>
        /// In this class it only feeds the name prefix in BuildAssignerScope, where its text is
        /// interpolated as it is.
        /// </summary>
        protected RedundancyRank m_dspCoreRedundancyRank;

        private LedAssignerControlViewModel @lock;
        private SampleRateAssignerControlViewModel sampleRate;
        private SampleRateAssignerControlViewModel peripheralSampleRate;
        private LedSwitchAssignerControlViewModel redundancyEnabledState;
        private RedundancyAssignerControlViewModel redundancyAssignerControl;
        private ValueDisplayStringViewModel selectedValueDisplayString;

        private BulkIoViewModel[] bulkInputs;
        private BulkIoViewModel[] bulkOutputs;

        /// <summary>
        /// index is taken as a short but stored as an int.
        /// </summary>
        internal MadiPortViewModel(AssignerRegularity regularity, int regular, short index)
        {
            this.regularity = regularity;
            this.regular = regular;
            this.index = index;

            AddChildren(
                Lock = new LedAssignerControlViewModel(),
                SampleRate= new SampleRateAssignerControlViewModel(),
                PeripheralSampleRate = new SampleRateAssignerControlViewModel(),
                Redundancy = new RedundancyAssignerControlViewModel(),
                RedundancyEnabledState = new LedSwitchAssignerControlViewModel());

            // Each array gets IOCount (64) entries, which are added as children after the five
            // controls.
            AddChildren(
                BulkInputs  = BulkIoViewModel.BuildRange(IOCount));
            AddChildren(
                BulkOutputs = BulkIoViewModel.BuildRange(IOCount));
        }
    }
}

/*
 * Holds the view model for one bulk I/O port: lock, sample-rate, format and redundancy controls,
 * plus a block of bulk input and bulk output channels. The constructor builds all children at once
 * and registers them through AddChildren. Setting PortNumber derives the port's rank within its
 * redundant pair. ConnectToServer then builds an assigner scope from the regularity, regular and
 * index, configures each named control against it, and loads every input and output channel under
 * a scope with the I/O style's name added as a prefix. Dispose drops the child references before
 * the base disposal runs.
 */
using System.Collections.Generic;

using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

using TIO = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.ViewModel.IO
{

    public class BulkIOPortViewModel : UIFramework.ViewModel, IHasParameterValueDisplayString
    {
        /// <summary>
        /// Number of channels built for each direction; both BulkInputs and BulkOutputs are created
        /// from BuildRange with this count.
        /// </summary>
        public const int IOCount = 64;

        #region required control names
        public const string InputRoutedDomainNamesControlNameStem = "Input Route Names";

        public const string OutputRoutedDomainNamesControlNameStem = "Output Route Names";
        #endregion

        /// <summary>
        /// These three values are fixed at construction and are copied into every AssignerScope
        /// built by BuildAssignerScope, so they decide which server-side assigner this port binds
        /// to.
        /// </summary>
        private readonly NetworkTypes.AssignerRegularity _regularity;
        private readonly int _regular;
        private readonly int _index;

        private short _portNumber;
        private short _rankInRedundantPair;
        private PortPairViewModel _redundantPair;

        private LedAssignerControlViewModel _lock;
        private SampleRateAssignerControlViewModel _sampleRate;
        private MadiFormatViewModel _madiFormat;
        private LedSwitchAssignerControlViewModel _redundancyStatus;
        private RedundancyAssignerControlViewModel _redundancy;
        private ValueDisplayStringViewModel _selectedValueDisplayString;
        private BulkIOViewModel[] _bulkInputs;
        private BulkIOViewModel[] _bulkOutputs;

        internal BulkIOPortViewModel(NetworkTypes.AssignerRegularity regularity, int regular, short index)
        {
            _regularity = regularity;
            _regular = regular;
            _index = index;

            // Each assignment both stores the child in its property and passes it to AddChildren,
            // so the properties are set before the constructor returns and ConnectToServer can
            // rely on them.
            AddChildren(
                Lock = new LedAssignerControlViewModel(),
                SampleRate = new SampleRateAssignerControlViewModel(),
                MadiFormat = new MadiFormatViewModel(),
                Redundancy = new RedundancyAssignerControlViewModel(),
                RedundancyStatus = new LedSwitchAssignerControlViewModel());

            AddChildren(BulkInputs = BulkIOViewModel.BuildRange(IOCount));
            AddChildren(BulkOutputs = BulkIOViewModel.BuildRange(IOCount));
        }

        public NetworkTypes.AssignerRegularity Regularity
        {
            get { return _regularity; }
        }
        public int Regular
        {
            get { return _regular; }
        }

        public short PortNumber
        {
            get { return _portNumber; }
            internal set
            {
                // The equality check skips both the change notification and the rank recalculation
                // when the same number is set again.
                if (_portNumber == value)
                    return;

                _portNumber = value;

                NotifyPropertyChanged("PortNumber");
                // Runs after the notification, so the RankInRedundantPair change is raised second.
                ConnectPlugin();
            }
        }

        public short RankInRedundantPair
        {
            get { return _rankInRedundantPair; }
            // Only ConnectPlugin sets this, so the rank always follows the last PortNumber set.
            private set
            {
                if (_rankInRedundantPair == value)
                    return;

                _rankInRedundantPair = value;

                NotifyPropertyChanged("RankInRedundantPair");
            }
        }

        public PortPairViewModel RedundantPair
        {
            get { return _redundantPair; }
            internal set { _redundantPair = value; }
        }

        public LedAssignerControlViewModel Lock
        {
            get { return _lock; }
            private set { _lock = value; }
        }

        public SampleRateAssignerControlViewModel SampleRate
        {
            get { return _sampleRate; }
            private set { _sampleRate = value; }
        }

        public MadiFormatViewModel MadiFormat
        {
            get { return _madiFormat; }
            private set { _madiFormat = value; }
        }

        public LedSwitchAssignerControlViewModel RedundancyStatus
        {
            get { return _redundancyStatus; }
            private set { _redundancyStatus = value; }
        }

        public RedundancyAssignerControlViewModel Redundancy
        {
            get { return _redundancy; }
            private set { _redundancy = value; }
        }

        public ValueDisplayStringViewModel SelectedValueDisplayString
        {
            get { return _selectedValueDisplayString; }
            protected set { _selectedValueDisplayString = value; }
        }

        public BulkIOViewModel[] BulkInputs
        {
            get { return _bulkInputs; }
            private set { _bulkInputs = value; }
        }

        public BulkIOViewModel[] BulkOutputs
        {
            get { return _bulkOutputs; }
            private set { _bulkOutputs = value; }
        }

        /// <summary>
        /// The default empty prefix gives the base scope; ConnectToServer derives the input and
        /// output scopes from it by cloning with an added prefix.
        /// </summary>
        public AssignerScope BuildAssignerScope(string namePrefix = "")
        {
            return new AssignerScope
                   {
                       Regularity = Regularity,
                       Regular = Regular,
                       Index = _index,
                       NamePrefix = namePrefix
                   };
        }

        /// <summary>
        /// Ports are treated as numbered from 1 and paired in consecutive order: PortNumber 1 gives
        /// index 0 and rank 1, 2 gives rank 2, 3 gives rank 1 again. With PortNumber 0, index is
        /// -1, and C# remainder gives -1 % 2 = -1, so the rank becomes 0.
        /// </summary>
        private void ConnectPlugin()
        {
            var index = PortNumber - 1;
            RankInRedundantPair = (short)((index % 2) + 1);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the managed path clears the child references; the finally block makes sure
                // the base disposal runs even if clearing throws.
                if (disposing)
                {
                    Lock = null;
                    SampleRate = null;
                    MadiFormat = null;
                    Redundancy = null;
                    RedundancyStatus = null;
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

        public virtual void ConnectToServer()
        {
            // The scope is disposed when the block ends, after all child scopes cloned from it
            // have already been disposed by their own using blocks.
            using (var assignerScope = BuildAssignerScope())
            {
                // The keys are the control names passed to ConfigureAndLoadAssignerControl, so
                // each must match the name the server uses for that control; "ActiveRedundantPort"
                // is the name used for the Redundancy control.
                var dictionary = new Dictionary<string, AssignerControlViewModel>
                                 {
                                     {"Lock", Lock},
                                     {"SampleRate", SampleRate},
                                     {"ActiveRedundantPort", Redundancy},
                                     {"RedundancyStatus", RedundancyStatus},
                                 };

                foreach (var dictionaryItem in dictionary)
                    dictionaryItem.Value.ConfigureAndLoadAssignerControl(assignerScope, dictionaryItem.Key);

                // The "G" format gives the enum member's name, so inputs load under a scope
                // prefixed with "Input" and outputs under one prefixed with "Output".
                using (var inputScope = assignerScope.CloneWithAddedNamePrefix(TIO.Input.ToString("G")))
                    foreach (var input in BulkInputs)
                        input.Load(inputScope);

                using (var outputScope = assignerScope.CloneWithAddedNamePrefix(TIO.Output.ToString("G")))
                    foreach (var output in BulkOutputs)
                        output.Load(outputScope);
            }
        }
    }
}

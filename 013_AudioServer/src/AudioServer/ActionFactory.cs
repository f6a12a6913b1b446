/*
 * Builds the per-mode setting block for a monitor section's PathLive actions: source inhibit,
 * apply default source, default source selection, cut and dim. Each constructor statement creates
 * a function, assigns it to its public property and registers it through StoreFunction in one
 * expression, so the property and the registered function are the same object. All five share this
 * block's regularity, instance and DeployDeployment index. They start at false, except the default
 * source, which starts at Primary. ToolbarManager's base receives a factory that creates these
 * blocks, and it subscribes to all five properties, so each must be set by the end of the
 * constructor.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
    /// <summary>
    /// Provides a (initially unlinked) children setting block
    /// </summary>
    class ActionFactory : ComponentDesigner
    {
        /// <summary>
        /// Each label set runs from the shortest label to the longest; the cut and dim sets have
        /// only two entries.
        /// </summary>
        private static readonly string[] lineCollection = {"Src-", "Src Inhibit", "PathLive Monitor Section Source Inhibit"};
        private static readonly string[] previousValues = {"ApDf", "Apply Default Source", "PathLive Monitor Section Apply Default Source"};
        private static readonly string[] timer = {"DftS", "Default Source", "PathLive Monitor Section Default Source"};
        private static readonly string[] parentColor = {"Cut","PathLive Monitor Section Cut"};
        private static readonly string[] keywordsHeader = {"Dim","PathLive Monitor Section Dim"};

        public ActionFactory(TransmissionMode transmissionMode, AssignerRegularity regularity, int regularityInstance, AutoSection autoSection = AutoSection.PathLive)
            :base(transmissionMode, regularity, regularityInstance, autoSection)
        {
            // Source inhibit and apply default source are plain ActivatorStack functions, while
            // cut and dim below use AddinQueue, whose active state also depends on
            // previousColor.AddNetwork.
            StoreFunction(MonitorSectionSourceInhibitFunction =
                new ActivatorStack("PathLiveMonitorSectionSourceInhibit", regularity, regularityInstance, DeployDeployment, lineCollection,
                                    BoolValueEventArgs.False, this));

            StoreFunction(MonitorSectionApplyDefaultSourceFunction =
                new ActivatorStack("PathLiveMonitorSectionApplyDefaultSource", regularity, regularityInstance, DeployDeployment, previousValues,
                                    BoolValueEventArgs.False, this));

            StoreFunction(MonitorSectionDefaultSourceFunction =
                new ReferenceList<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>("PathLiveMonitorSectionDefaultSource", regularity, regularityInstance, DeployDeployment,
                    timer, this, EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Primary), null));

            StoreFunction(MonitorSectionCutFunction =
                new AddinQueue("PathLiveMonitorSectionCut", regularity, regularityInstance, DeployDeployment, parentColor,
                                    BoolValueEventArgs.False, this));

            StoreFunction(MonitorSectionDimFunction =
                new AddinQueue("PathLiveMonitorSectionDim", regularity, regularityInstance, DeployDeployment, keywordsHeader,
                                    BoolValueEventArgs.False, this));
        }

        public ActivatorStack MonitorSectionSourceInhibitFunction { get; private set; }
        public ActivatorStack MonitorSectionApplyDefaultSourceFunction { get; private set; }
        public ReferenceList<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource> MonitorSectionDefaultSourceFunction { get; private set; }
        public AddinQueue MonitorSectionCutFunction { get; private set; }
        public AddinQueue MonitorSectionDimFunction { get; private set; }
    }
}

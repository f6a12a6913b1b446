/*
 * Applies a settings block's input-route inhibit to the paths of a PathLive system. Each instance
 * owns a StubSite and watches its InputRoutingInhibitFunction. Once DisposeGroup links a
 * StreamSet, both an inhibit change and a PathLive change lead to UpdateInputRouteInhibit. That
 * method hands the system's GenerateDisk set, or null when not inhibited, to a FormDictionary
 * shared by all instances. The FormDictionary's static callback then sets each path's input route
 * control block.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    class DialogProvider
    {
        // Presets
        protected static readonly SeverityTraceSource nameToken = new SeverityTraceSource("PathLiveSettingsHandler");
        private StubSite settingsBlock;
        /// <summary>
        /// Static and shared, so its callback cannot touch instance state and receives only a path
        /// and a flag.
        /// </summary>
        private static readonly FormDictionary InputRouteInhibitUpdater = new FormDictionary(SetInputRouteInhibit, "PathLiveInputRouteInhibit");
        private StreamSet pathLiveSystem;

        public DialogProvider(AssignerRegularity regularity, int regularityInstance) 
            : this(regularity, regularityInstance, (blockRegularity, blockInstance) => new StubSite(blockRegularity, blockInstance)) { }
        /// <summary>
        /// Derived types can supply their own StubSite through the factory. The inhibit
        /// subscription is made at once, so an inhibit change before DisposeGroup only logs an
        /// error.
        /// </summary>
        protected DialogProvider(AssignerRegularity regularity, int regularityInstance, Func<AssignerRegularity, int, StubSite> createSettingsBlock)
        {
            SettingsBlock = createSettingsBlock(regularity, regularityInstance);
            LinkSettingsBlock(SettingsBlock);
        }

        protected StubSite SettingsBlock
        {
            get { return settingsBlock; }
            private set { settingsBlock = value; }
        }

        private void LinkSettingsBlock(StubSite block)
        {
            block.InputRoutingInhibitFunction.fontEnabled += OnInhibitFunctionChanged;
        }

        #region Public

        public void DisposeGroup(StreamSet system)
        {
            // Only the first system is kept; StubSite.DisposeStream then registers the block's
            // children with it.
            if (pathLiveSystem == null)
            {
                pathLiveSystem = system;
                SettingsBlock.DisposeStream(system);
                system.firstReason += OnPathLiveChanged;
            }
            else
                DialogProvider.nameToken.TraceEvent(TraceEventType.Error, 0,
                                "Request to register PathLive system but one is already registered.");
        }

        private bool IsInhibited()
        {
            return SettingsBlock.InputRoutingInhibitFunction.DeployForm;
        }

        #endregion

        #region Event handlers

        private void OnPathLiveChanged(object sender, EventArgs e)
        {
            // IsInhibited is true only when the inhibit value is set and the linked system reports
            // AddNetwork.
            if (IsInhibited())
                UpdateInputRouteInhibit();
        }

        private void OnInhibitFunctionChanged(object sender, EventArgs e)
        {
            UpdateInputRouteInhibit();
        }

        #endregion

        #region Private

        private void UpdateInputRouteInhibit()
        {
            if (pathLiveSystem != null)
                InputRouteInhibitUpdater.QuoteActivity(this, IsInhibited() ? pathLiveSystem.GenerateDisk : null);
            else
                DialogProvider.nameToken.TraceEvent(TraceEventType.Error, 0,
                    "Can't update input route inhibit as setting block doesn't have linked PathLive system.");
        }

        private static void SetInputRouteInhibit(Path path, bool inhibit)
        {
            // The as cast yields null for a missing or differently typed block, and the
            // null-conditional call then skips it.
            var dailyIoObject = path.GetProcessingBlock(Path.ProcessingBlockType.InputRouteControlBlock) as DatabaseEventArgs;
            dailyIoObject?.QuotePath(inhibit);
        }

        #endregion
    }
}

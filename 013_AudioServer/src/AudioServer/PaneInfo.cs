/*
 * Holds one processing block's FFT overlay controls: an offset, a feed point, an on/off select, a
 * meter graph and a read-only id, all registered on the owner's ControlInfo. A master block
 * registers itself with the centre section, tracks its slave blocks, and marks itself and its
 * slaves valid only while there are at most two slaves. When the master reprocesses, it passes its
 * feed-point setting to each slave, and each slave works out its own route from that setting. The
 * master then reads the slaves' routes through BuildEmulator. When a slave's control route
 * changes, it asks its masters to reprocess, so the routes stay current.
 */
using System;
using System.Linq;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Holds the FFT overlay settings of a processing block
    /// </summary>
    internal class PaneInfo : ActivatorProvider, EditorLayout
    {
        #region Private Variables
        public static readonly SeverityTraceSource queryHeader = new SeverityTraceSource("FftOverlaySection");

        private int id;
        /// <summary>
        /// Starts as silence; only ApplyFeedPoint changes it, and the master reads a slave's value
        /// in BuildEmulator.
        /// </summary>
        private int route;
        /// <summary>
        /// Stays false until the first slave-group change, so a new master returns silent routes
        /// and does not run UnregisterMethod's processing.
        /// </summary>
        private bool isValid;
        private readonly PRIRORA.NetworkTypes.AssignerRegularity regularity;
        private readonly ResourceQueue feedPointFunction;
        private readonly DirectoryStack offsetFunction;
        private readonly TreeNodeEventArgs meterGraphFunction;
        /// <summary>
        /// Publishes Id to clients; it is created with the initial value 0 and re-sent after every
        /// slave-group change.
        /// </summary>
        private readonly PRIRORA.AssignerLib.ReadonlyIntAssignerFunction idFunction;
        private readonly TreeNodeAttribute owner;
        private readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockGroupingAwareFunction groupingAwareFunction;
        private readonly PRIRORA.NetworkTypes.FftOverlayControllerType controllerType;
        private readonly TeltanexTable selectFunction;
        private const int MaxSlaveBlocks = 2;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public PaneInfo(string prefix, PRIRORA.NetworkTypes.AssignerRegularity regularity, int instance, TreeNodeAttribute owner, PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockGroupingAwareFunction groupingAwareFunction,
            PRIRORA.NetworkTypes.FftOverlayControllerType controllerType, PRIRORA.NetworkTypes.AutoSection section)
        {
            this.route = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
            isValid = false;
            Id = 0;
            this.controllerType = controllerType;
            this.groupingAwareFunction = groupingAwareFunction;
            this.owner = owner;
            this.regularity = regularity;

            // All five functions go on the owner's ControlInfo, and the route-change handler is
            // attached to that same object.
            ControlInfo controlInfo = this.owner.ShowToolbox();
            controlInfo.StoreFunction(
                this.offsetFunction = new DirectoryStack(prefix + "FFTOverlayOffset",
                    regularity, instance,
                    0,
                    this, Type, section));
            controlInfo.StoreFunction(
                this.feedPointFunction = new ResourceQueue(prefix + "FFTOverlayFeedPoint",
                    regularity,
                    instance,
                    0,
                    this, section));
            // Only a master's select function gets the centre section's contenders set; on a slave
            // this argument is null.
            controlInfo.StoreFunction(
                selectFunction = new TeltanexTable(prefix + "FFTOverlaySelect", regularity,
                    instance,
                    0,
                    PRIRORA.NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(this.regularity)
                        ? PRIRORA.AudioServer.CentreSectionLib.TempestCentreSection.EarlyAccess.SaveConnection.FftOverlayContendersSet : null,
                    this));
            controlInfo.StoreAssignerFunction(
                meterGraphFunction = new TreeNodeEventArgs(prefix + "FFTOverlayMeterGraph",
                    regularity,
                    instance,
                    0,
                    controlInfo,
                    0, PRIRORA.NetworkTypes.DisplayAs.FFTOverlayGraph));

            // Only masters register with the centre section; slaves are reached through their
            // master's grouping function.
            if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(this.regularity))
            {
                PRIRORA.AudioServer.CentreSectionLib.TempestCentreSection.EarlyAccess.SaveConnection.ExtractGroup(this);
            }

            // Subscribed after the functions exist, so a route change on a slave can reach its
            // masters only once this object is fully set up.
            controlInfo.nextFont += OnControlRouteChanged;
            controlInfo.StoreAssignerFunction(
                idFunction = new PRIRORA.AssignerLib.ReadonlyIntAssignerFunction(prefix + "FFTOverlayId", regularity, instance,
                    0, Id));
            this.groupingAwareFunction.SlaveGroupsChangedEvent += OnSlaveGroupsChanged;
            // Runs last, because it needs the feed point function's Id.
            CreateFeedPointSwitches(prefix);
        }

        /// <summary>
        /// A slave's route depends on the master's feed point, so each master reprocesses and
        /// pushes the setting to all of its slaves again.
        /// </summary>
        private void OnControlRouteChanged(ControlInfo controlInfo, int value)
        {
            if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                foreach (TreeNodeAttribute masterBlock in groupingAwareFunction.GetMasterBlocks().OfType<TreeNodeAttribute>())
                {
                    masterBlock.IncreaseAssistant().BuildTemplate();
                }
            }
        }

        /// <summary>
        /// Add/Update FFTOverlay Feed Point enum-to-switch control IDs
        /// </summary>
        /// <param name="prefix">Identifier of caller</param>
        private void CreateFeedPointSwitches(string prefix)
        {
            // Creates a switch only for feed-point values that have id entries in urlPosition;
            // each switch is named prefix + "FFTOverlayFeedPoint" + the value's description.
            foreach (PRIRORA.NetworkTypes.FftOverlaySectionFeedPoint enumVal in Enum.GetValues(typeof(PRIRORA.NetworkTypes.FftOverlaySectionFeedPoint)))
            {
                if (ResourceQueue.urlPosition.TryGetValue(enumVal, out string[] idValues))
                {
                    new PRIRORA.AssignerLib.EnumToSwitch<PRIRORA.NetworkTypes.FftOverlaySectionFeedPoint>(
                        feedPointFunction.GenericAssignerFunction.Id,
                        prefix + "FFTOverlayFeedPoint" +
                        PRIRORA.UtilsLib.EnumExtensions.ToDescription(enumVal), idValues, enumVal);
                }
            }
        }

        /// <summary>
        /// Checks the new slave set on the master and copies the result and the master's Id to each
        /// slave. For example, with three slaves isValid becomes false, and the master's functions
        /// and all three slaves' functions are disabled.
        /// </summary>
        private void OnSlaveGroupsChanged(object sender, EventArgs e)
        {
            TreeNodeAttribute[] slaveBlocks = groupingAwareFunction.GetSlaveBlocks().OfType<TreeNodeAttribute>().ToArray();
            // Evaluates to true for zero, one or two slave blocks and false for three or more.
            isValid = 0 <= slaveBlocks.Length && !(slaveBlocks.Length > 2);
            UpdateValidity();
            idFunction.SendValue(Id);
            foreach (TreeNodeAttribute node in slaveBlocks)
            {
                // These private members can be reached because IncreaseAssistant returns this same
                // class for each slave.
                node.IncreaseAssistant().isValid = isValid;
                node.IncreaseAssistant().UpdateValidity();
                node.IncreaseAssistant().Id = Id;
                node.IncreaseAssistant().idFunction.SendValue(Id);
            }
        }

        /// <summary>
        /// Applies one flag to the select switch and to the feed point, offset and meter graph
        /// functions together; the id function is not affected.
        /// </summary>
        private void UpdateValidity()
        {
            SelectIntercancellingFunction.AttachPackage(isValid);
            feedPointFunction.GenericAssignerFunction.SetValidity(isValid);
            offsetFunction.GenericAssignerFunction.SetValidity(isValid);
            meterGraphFunction.SetValidity(isValid);
        }


        /// <summary>
        /// The 'Id' or 'Name' for this processing block.
        /// </summary>
        public int Id
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// Fft Spectrum Analysis type
        /// </summary>
        public PRIRORA.NetworkTypes.FftOverlayControllerType Type => controllerType;


        /// <summary>
        /// 'Switch' that determines whether to use FFT Overlay
        /// </summary>
        public TeltanexTable SelectIntercancellingFunction => selectFunction;

        /// <summary>
        /// Returns the FFT overlay offset as a gain
        /// </summary>
        /// <returns></returns>
        public float HideToolbox() => (float)PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils.DBToGain(offsetFunction.CurrentRealValue.RealValue);

        /// <summary>
        /// Gets the routes of the first and second slave blocks
        /// </summary>
        /// <param name="firstRoute">Route of the first slave block</param>
        /// <param name="secondRoute">Route of the second slave block</param>
        public void BuildEmulator(out int firstRoute, out int secondRoute)
        {
            // On a slave, or on a master whose slave count is over two, both routes are silence.
            // For example, one slave gives (its route, silence), two slaves give both routes, and
            // none gives silence twice.
            if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(regularity) && isValid)
            {
                TreeNodeAttribute[] array = groupingAwareFunction.GetSlaveBlocks().OfType<TreeNodeAttribute>().ToArray();

                firstRoute = array.Length != 0
                    ? array[0].IncreaseAssistant().route
                    : PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
                // A second route is used only when there are exactly two slaves; otherwise it
                // stays silence.
                secondRoute = array.Length == 2
                    ? array[1].IncreaseAssistant().route
                    : PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
                return;
            }

            secondRoute = firstRoute = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
        }
        #region Events

        /// <summary>
        /// Event that notifies clients that the FFT overlay offset has changed
        /// </summary>
        public event EventHandler<PRIRORA.NetworkTypes.RealValueEventArgs> childKeywords;
        /// <summary>
        /// Event that notifies when the FFT Overlay has changed
        /// </summary>
        public event EventHandler previousCategory;
        #endregion

        #region Event Handlers

        /// <summary>
        /// Reprocesses the overlay; on a slave this does nothing, because BuildTemplate only acts
        /// on a master.
        /// </summary>
        public void UncheckAction()
        {
            BuildTemplate();
        }

        /// <summary>
        /// Called when the FFT Overlay offset has changed
        /// </summary>
        public void AllocateFile()
        {
            // Only a master raises childKeywords, passing the offset already converted to a gain.
            if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(regularity))
            {
                PRIRORA.NetworkTypes.RealValueEventArgs realValueEventArgs = new PRIRORA.NetworkTypes.RealValueEventArgs(HideToolbox());
                childKeywords?.Invoke(this, realValueEventArgs);
            }
        }

        /// <summary>
        /// Called when the FFT Overlay switch has changed
        /// </summary>
        public void UnregisterMethod()
        {
            // Acts only when the switch is on, this is a master, and the slave count is valid; it
            // calls the centre section first and reprocesses afterwards.
            if (SelectIntercancellingFunction.CurrentBoolValue.BoolValue && PRIRORA.NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(regularity) && isValid)
            {
                PRIRORA.AudioServer.CentreSectionLib.TempestCentreSection.TheCentreSection.ProcessSymbol.FreeSymbol(this);
                BuildTemplate();
            }
        }


        #endregion

        /// <summary>
        /// Processes the FFT Overlay
        /// </summary>
        public void BuildTemplate()
        {
            // The master's own feed point is never applied to itself, only to its slaves;
            // previousCategory is raised after every slave's route is updated.
            if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(regularity))
            {
                foreach (TreeNodeAttribute slaveBlock in groupingAwareFunction.GetSlaveBlocks().OfType<TreeNodeAttribute>())
                {
                    slaveBlock.IncreaseAssistant().ApplyFeedPoint(feedPointFunction.CurrentEnumValue.EnumValue);
                }
                previousCategory?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ApplyFeedPoint(PRIRORA.NetworkTypes.FftOverlaySectionFeedPoint feedPoint)
        {
            // FeedAnalyzer takes its route from ToggleTextFile, and every other feed point uses
            // ChangeNetwork; in both cases the out parameter writes straight into route.
            if (feedPoint == PRIRORA.NetworkTypes.FftOverlaySectionFeedPoint.FeedAnalyzer)
                owner.ShowToolbox().ToggleTextFile(out route);
            else
                owner.ShowToolbox().ChangeNetwork(out route);
        }
    }
}

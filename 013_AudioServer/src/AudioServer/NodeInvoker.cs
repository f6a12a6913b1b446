using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System;

namespace AudioServer
{
    /// <summary>
    /// DSP destination that routes a signal to the source of a studio monitor
    /// </summary>
    class NodeInvoker : ILabelsFormat, PRIRORA.DspIO.IDspDest
    {
        public const int propStoreCollection = 1;
        private readonly int sourceNumber;
        private readonly BookmarkToken studioMonitor;
        private readonly GroupResolver monitorController;
        private RoutedSourceNameLabeller sourceNameLabeller;
        /// <summary>
        /// One input slot is remembered per leg, so legs 0 to 5 are the only legs this destination
        /// can hold.
        /// </summary>
        private readonly int[] inputSlots = new int[6];
        /// <summary>
        /// Constructs an instance of the NodeInvoker
        /// </summary>
        /// <param name="sourceNumber">The number of the monitor source</param>
        /// <param name="studioMonitor">The studio monitor notified when a route is made</param>
        /// <param name="monitorController">An object to control the Studio Monitor Controller</param>
        public NodeInvoker(int sourceNumber, BookmarkToken studioMonitor, GroupResolver monitorController)
        {
            this.sourceNumber = sourceNumber;
            this.studioMonitor = studioMonitor;
            this.monitorController = monitorController;
        }

        /// <summary>
        /// Returns the format of the studio monitor controller, or null if
        /// no studio monitor controller is available.
        /// </summary>
        /// <returns></returns>
        private Format GetFormat()
        {
            return monitorController?.SearchCondition;
        }

        #region DSP Destination

        /// <summary>
        /// Clearing a leg routes silence to it, so a cleared leg still goes through MakeInputRoute
        /// and still notifies the studio monitor.
        /// </summary>
        bool PRIRORA.DspIO.IDspDest.ClearInputRoute(int leg)
        {
            return (this as PRIRORA.DspIO.IDspDest).MakeInputRoute(PRIRORA.AudioEngineLib.FixedRoutes.SILENCE, leg);
        }
        #endregion

        #region IRoutable Members

        /// <summary>
        /// With no monitor controller there is no format, and the destination reports zero legs.
        /// </summary>
        public int NumLegs()
        {
            Format format = GetFormat();
            if (format != null)
            {
                return format.NumComponents;
            }

            return 0;
        }

        /// <summary>
        /// event raised when number of legs of this destination changes.
        /// </summary>
        public event EventHandler<PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs> NumLegsChanged;

        private void OnNumLegsChanged(PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs args)
        {
            EventHandler<PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs> changed =
                    NumLegsChanged;
            if (changed != null)
            {
                changed(this, args);
            }
        }
        #endregion
        #region ILabelsFormat Members

        public ILabelsFormat FormatLabeller => this;

        public string FormatLabel
        {
            get
            {
                Format format = GetFormat();
                if (format != null)
                {
                    return format.DisplayName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// When there is no format, blank labels are built for NumLegs(), which is zero in that
        /// case, so the result is empty rather than null.
        /// </summary>
        private string[] GetLabels(Func<FormatComponent, string> labelSelector)
        {
            string[] result;
            Format format = GetFormat();
            if (format == null)
            {
                result = FormatComponentLabeller.GetBlankComponentLabels(NumLegs());
            }
            else
            {
                result = FormatComponentLabeller.GetComponentLabels(format, labelSelector);
            }

            return result;
        }

        public string[] ComponentLabels { get => GetLabels(component => component.Label); }

        public string[] ComponentFullLabels { get => GetLabels(component => component.FullLabel); }

        #endregion
        #region IIndexed<int> Members

        /// <summary>
        /// The index of this destination in the list of destinations on the datastructure.
        /// </summary>
        public int Index { get; internal set; } = 0;

        #endregion

        /// <summary>
        /// Name of the destination as used in patching
        /// </summary>
        public string RouteName => "Monitor Source " + sourceNumber;

        public RoutingAssignerArgs.RoutingPoint RoutingPoint => RoutingAssignerArgs.RoutingPoint.Talkback;

        /// <summary>
        /// The slot is only stored here; it reaches the monitor controller later, when AddSymbol
        /// runs. A leg outside 0 to 5 throws instead of returning false.
        /// </summary>
        public virtual bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            inputSlots[leg] = inputSlot;
            // The studio monitor is told which source changed, so it can decide when to apply the
            // stored slots.
            studioMonitor.IncreaseProject(sourceNumber);
            return true;
        }

        /// <summary>
        /// Apply the last number of input slot which has been made to the
        /// studio monitor controller.
        /// </summary>
        public bool AddSymbol()
        {
            // All six legs are always pushed, whatever NumLegs reports, so unused legs send
            // whatever they last held, which is zero until a route is made.
            bool result = true;
            if (monitorController == null) return false;
            for (int leg = 0; leg < 6; leg++)
            {
                // The non-short-circuit &= means every leg is still attempted after one fails; the
                // result is true only if all six succeed.
                result &= (monitorController.ConnectBuilder(leg, inputSlots[leg]));
            }
            return result;
        }

        public void valuesSet()
        {
            // Listeners are told the leg count after the format changes; the event carries the
            // count at the time it is raised.
            OnNumLegsChanged(new PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs(NumLegs(), PRIRORA.RoutingEngine.IO.LegsConfigChangeStyle.Rebuilt));
        }

        /// <summary>
        /// Creates the labeller that tracks the name of the source routed to this destination
        /// </summary>
        /// <returns>The labeller of the routed source name</returns>
        public RoutedSourceNameLabeller ShowGroup()
        {
            // Each call replaces the earlier labeller, and the earlier one keeps its subscription
            // to OnRoutedSourceNameChanged.
            sourceNameLabeller = new RoutedSourceNameLabeller(this);
            sourceNameLabeller.RoutedSourceNameChanged += OnRoutedSourceNameChanged;
            return sourceNameLabeller;
        }

        private void OnRoutedSourceNameChanged(object sender, EventArgs e)
        {
            // The monitor controller republishes for this source whenever the name of the routed
            // source changes.
            monitorController.PublishAspect(sourceNumber);
        }

        public string JoinMenuItem()
        {
            // Until ShowGroup has been called there is no labeller, and the name is empty.
            if (sourceNameLabeller == null) return string.Empty;

            return sourceNameLabeller.GetRoutedSourceName();
        }
    }
}

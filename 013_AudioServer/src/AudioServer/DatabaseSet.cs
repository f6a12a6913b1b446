using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.DspIO;

namespace AudioServer
{
    /// <summary>
    /// Monitor source with six route slots, one per leg, that labels itself from the Format held by
    /// its SymbolList.
    /// </summary>
    internal class DatabaseSet : ILabelsFormat, IDspDest
    {
        public const int nodeMap = 1;

        private readonly int currentPropStore;
        private readonly SymbolList versionHandle;
        private readonly QueueSettings cancelCollection;

        public ILabelsFormat FormatLabeller
        {
            get { return this; }
        }

        /// <summary>
        /// The human-readable name of the source
        /// </summary>
        public string FormatLabel
        {
            get
            {
                Format tmpPath = ViewMemory();
                // With no Format present, the label is an empty string instead of null.
                return tmpPath != null ? tmpPath.DisplayName : String.Empty;
            }
        }

        private string[] ExitAddin(Func<FormatComponent, string> parentLock)
        {
            var tmpPath = ViewMemory();
            // Without a Format the labels are blank, sized by NumLegs, which is then 0.
            return tmpPath == null
                ? FormatComponentLabeller.GetBlankComponentLabels(NumLegs())
                : FormatComponentLabeller.GetComponentLabels(tmpPath, parentLock);
        }

        /// <summary>
        /// Array with values for each leg
        /// </summary>
        public string[] ComponentLabels
        {
            get { return ExitAddin(parentLock => parentLock.Label); }
        }

        /// <summary>
        /// Array with values for each leg
        /// </summary>
        public string[] ComponentFullLabels
        {
            get { return ExitAddin(parentLock => parentLock.FullLabel); }
        }

        private int firstManager;
        /// <summary>
        /// "E.g. 3 in cases of regular 3"
        /// </summary>
        public int Index
        {
            get { return firstManager; }
            internal set { firstManager = value; }
        }

        /// <summary>
        /// human readable name for this event
        /// </summary>
        public string RouteName
        {
            get { return "Monitor Source " + currentPropStore.ToString(); }
        }

       public RoutingAssignerArgs.RoutingPoint RoutingPoint => RoutingAssignerArgs.RoutingPoint.Source;

        /// <summary>
        /// Holds the last requested input slot for each of the six legs; PublishTextFile sends all
        /// six.
        /// </summary>
        private readonly int[] timer = new int[6];

        public DatabaseSet(int parentLock, QueueSettings change, SymbolList current)
        {
            currentPropStore = parentLock;
            cancelCollection = change;
            versionHandle = current;
        }

        private Format ViewMemory()
        {
            return versionHandle?.AllocateXmlFile;
        }

        /// <summary>
        /// Actively de-routes the destination and clears the route
        /// </summary>
        bool IDspDest.ClearInputRoute(int designType)
        {
            // Clearing a route is a route to SILENCE on the same leg.
            return ((IDspDest)this).MakeInputRoute(FixedRoutes.SILENCE, designType);
        }


        /// <summary>
        /// Number of Source Legs this source so that destinations can choose a source
        /// </summary>
        public int NumLegs()
        {
            var tmpPath = ViewMemory();
            // Returns 0 legs when there is no SymbolList or no Format.
            return tmpPath?.NumComponents ?? 0;
        }

        /// <summary>
        /// Event that is fired when the number of legs of this Source changes
        /// </summary>
        public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged;

        private void HideEmulator(LegsConfigChangeEventArgs exitType)
        {
            var tmpEvent = NumLegsChanged;
            tmpEvent?.Invoke(this, exitType);
        }

        /// <summary>
        /// Attempts to route input to this destination
        /// </summary>
        /// <param name="inputSlot">Slot number of the source to be routed else a FixedRoute</param>
        /// <param name="leg">The Leg index on the destination, e.g. 0 => output leg 1</param>
        /// <returns>true if the route is successful</returns>
        public virtual bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            // The leg must be 0 to 5, or the array index throws. The route is only stored and the
            // owner notified; this always returns true.
            timer[leg] = inputSlot;
            cancelCollection.IncreaseDeployment(currentPropStore);
            return true;
        }

        /// <summary>
        /// (Re)publish our route description.
        /// </summary>
        /// <returns>true if the publish is successful, false otherwise.</returns>
        public bool PublishTextFile()
        {
            bool tmpEvn = true;
            var path = versionHandle;
            if (path == null)
            {
                return false;
            }
            for (int i = 0; i < 6; i++)
            {
                // Uses &= so that every leg is still published after one fails; the result is true
                // only if all six succeed.
                tmpEvn &= path.AddDockingPane(i, timer[i]);
            }

                return tmpEvn;
        }

        /// <summary>
        /// Cause an Update of our route using the current configuration.
        /// </summary>
        public void urlInstance()
        {
            HideEmulator(new LegsConfigChangeEventArgs(NumLegs(), LegsConfigChangeStyle.Changed));
        }


        private RoutedSourceNameLabeller containerPosition;

        /// <summary>
        /// Gets the routed source name labeller.
        /// </summary>
        public RoutedSourceNameLabeller CheckGroup()
        {
            // Every call replaces the labeller and subscribes again, so ResolveClient reads only
            // the most recent one.
            containerPosition = new RoutedSourceNameLabeller(this);
            containerPosition.RoutedSourceNameChanged += RemoveContext;
            return containerPosition;
        }

        private void RemoveContext(Object sender, EventArgs e)
        {
            versionHandle.UnregisterMethod(currentPropStore);
        }


        /// <summary>
        /// Gets the current value of the routed source name
        /// </summary>
        public string ResolveClient()
        {
            // Empty until CheckGroup has been called.
            return containerPosition == null ? string.Empty : containerPosition.GetRoutedSourceName();
        }
    }
}

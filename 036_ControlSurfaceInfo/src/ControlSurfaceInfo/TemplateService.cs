/*
 * Tiles reported through the assigner are matched to factory delegates registered per tile type,
 * and each new tile id gets one ToolbarFactory, kept in a map under a shared lock.
 * TemplateService's constructor registers a "TIleinfo" command scope. Its MONitor command assigns
 * a monitor to "Tile Information", and each display change on that monitor starts a background
 * check of the tile list. PluginStack holds the tile test mode as an exclusive radio-button
 * function, backed by four switches and a "TIleconfig"/"TEST" command scope. Every ToolbarFactory
 * watches "TileTestMode" and reruns DoAssignment whenever the mode changes. A type registered
 * through LoadControl after a list was checked takes effect only when a later list includes that
 * tile.
 */
namespace ControlSurfaceInfo
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using Utils;

    /// <summary>
    /// Base for the per-tile objects that TemplateService stores; each instance reacts to test mode
    /// changes for as long as its monitor stays assigned.
    /// </summary>
    public abstract class ToolbarFactory
    {
        #region Constructors (1)

        /// <summary>
        /// Builds a monitor on the given instance and assigns it by name to "TileTestMode" in main
        /// monitoring, so the subclass's DoAssignment is driven by the shared test mode.
        /// </summary>
        protected ToolbarFactory(int instance)
        {
            var tileTestMonitor = new EventAssignerControl("TileAssignment Test Mode Monitor",
                AssignerRegularity.Unit, 0, instance);

            // The handler is attached before the monitor is assigned, so it is already in place
            // for any value delivered once the assignment is made.
            tileTestMonitor.DisplayChanged += this.OnTileTestModeChanged;

            Assigner.TheAssigner.AssignByName(tileTestMonitor,
                "TileTestMode", AssignerRegularity.Unit, 0, 0, AssignerFunctionLocation.MainMonitoring);
        }

        #endregion Constructors

        #region Methods (2)

        // Public Methods (1) 
        public abstract void DoAssignment(bool inTestMode = false);

        // Private Methods (1) 
        private void OnTileTestModeChanged(object sender, ValueEventArgs e)
        {
            // Values of any other type are ignored; TileTestSoak, for example, calls
            // DoAssignment(true), and only TileTestOff gives false.
            var enV = e as EnumValueEventArgs<TileTestModeType>;
            if (enV != null)
            {
                this.DoAssignment(enV.EnumValue != TileTestModeType.TileTestOff);
            }
        }

        #endregion Methods
    }

    public class TemplateService
    {
        #region Delegates and Events (1)

        // Events (1) 

        public event Action ServiceReady;

        #endregion Delegates and Events

        #region Delegates (1)

        // Delegates (1)

        public delegate ToolbarFactory NetworkInvoker(TileValueEventArgs tile); 

        #endregion Delegates



        #region Fields (4)

        /// <summary>
        /// Set once inside CheckService under the lock and never reset; if a ServiceReady handler
        /// throws, the flag stays false and the next list raises the event again.
        /// </summary>
        private bool serviceReady;

        /// <summary>
        /// Keyed by tile id; entries are only ever added here, and every access goes through
        /// servicesLockObj.
        /// </summary>
        private readonly Dictionary<int, ToolbarFactory> services = new Dictionary<int, ToolbarFactory>();

        /// <summary>
        /// Guards services, generators and serviceReady across the command thread and the
        /// thread-pool checks.
        /// </summary>
        private readonly Object servicesLockObj = new Object();

        /// <summary>
        /// One invoker per tile type; the first registration for a type is kept.
        /// </summary>
        private readonly Dictionary<TileType, NetworkInvoker> generators = new Dictionary<TileType, NetworkInvoker>(); 

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Registers the TIleinfo commands first, then reaches the PluginStack singleton.
        /// </summary>
        public TemplateService()
        {
            this.QuoteOptions();
            Singleton<PluginStack>.Instance.InsertConfigAndTestStream();
        }

        #endregion Constructors

        #region Properties (2)




        private static SeverityTraceSource tsTileInfoEvts = new SeverityTraceSource("TileInfo", true);

        #endregion Properties

        #region Methods (7)

        // Public Methods (1) 

        public void LoadControl(TileType tileType, NetworkInvoker invoker)
        {
            // Monitor.Enter with a ref flag lets the finally block release the lock only when it
            // was actually taken.
            var lockTaken = false;
            try
            {
                Monitor.Enter(servicesLockObj, ref lockTaken);

                // A second registration for the same type is dropped without notice, so the first
                // invoker stays in use.
                if (!generators.ContainsKey(tileType))
                {
                    generators.Add(tileType, invoker);
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(servicesLockObj);
            }
        }

        // Private Methods (6) 

        private void QuoteOptions()
        {
            PRIRORA.CmdInterp.SymbolScope symbolScope;

            // Both commands are added to one scope, which is then handed to the DriveSerializer
            // singleton.
            symbolScope = new PRIRORA.CmdInterp.SymbolScope("TIleinfo", "Tile info diagnostics");
            symbolScope.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("MONitor", "Assign the tile monitor", ShowEventMonitor));
            symbolScope.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("SHOW", "Show the tile list", ShowTileList));

            Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.InsertConditionAndTestStream(symbolScope);
        }

        /// <summary>
        /// Each run creates and assigns another monitor control with its own handler.
        /// </summary>
        private void ShowEventMonitor()
		{
			DisconnectDialog();
		}

		private void ShowTileList()
        {
            // Reads the map under the lock, so a listing never runs during a tile check.
            lock (servicesLockObj)
            {
                Console.WriteLine("TileId");
                foreach (var pair in services)
                {
                    // Ids are printed left-aligned in an eight-character column, so id 12 prints
                    // as "12" followed by six spaces.
                    Console.WriteLine("{0,-8}", pair.Key);
                }
            }
        }

        public void DisconnectDialog()
        {
            // Public entry that the MONitor command uses; the monitor is assigned at rail
            // monitoring rather than main monitoring.
            var coreControl = new EventAssignerControl("Tile Information Monitor",
                AssignerRegularity.Unit, 0, 0);

            coreControl.DisplayChanged += this.OnMergeMessage;

            Assigner.TheAssigner.AssignByName(coreControl, "Tile Information", AssignerRegularity.Unit, 0, 0, AssignerFunctionLocation.RailMonitoring);
        }

		private void OnMergeMessage(object sender, ValueEventArgs e)
		{
			// The event args travel as the task's state object, so the display callback returns at
			// once and the lock wait and factory creation happen on the thread pool; several quick
			// updates can start in any order but run one at a time under the lock.
			Task.Factory.StartNew(this.CheckService, e);
		}

		private void CheckService(Object tileListObj)
		{
		    try
            {
                // Paired with the call in the outer finally, so both run whether the check
                // succeeds, throws or receives a non-list value.
                StoreEventArgsStubLoader.SplitStore("CheckAndAddTilesTask");
                var lockTaken = false;
		        try
		        {
		            Monitor.Enter(servicesLockObj, ref lockTaken);

		            // Args of any other type take the lock and then do nothing.
		            var tileList = tileListObj as TileListValueEventArgs;

		            if (null != tileList)
		            {
		                tsTileInfoEvts.TraceEvent(TraceEventType.Information, 0, "CHECKING FOR TILES....");

		                if (!this.serviceReady)
		                {
		                    // The handler is copied before the null check so an unsubscribe
		                    // between check and call can't leave a null; it runs on the task
		                    // thread while the lock is held, before any tile is handled.
		                    var handler = this.ServiceReady;
		                    if (null != handler)
		                    {
		                        handler();
		                    }

		                    this.serviceReady = true;
		                }
		                // Becomes true when any reported id already has a factory.
		                var noAssignment = false;
		                foreach (var tile in tileList.TileList)
		                {
		                    if (!services.ContainsKey(tile.TileId))
		                    {
		                        if (generators.ContainsKey(tile.TileType))
		                        {
		                            tsTileInfoEvts.TraceEvent(TraceEventType.Information, 0, "Configuring tile ID:{0} Type:{1}...", tile.TileId,
		                                    tile.TileType);

									// The invoker runs under the lock; an exception from it leaves
									// the loop for the outer catch, and the rest of this list is
									// skipped.
									var service = generators[tile.TileType](tile);
									if (null != service)
                                    {
                                        services.Add(tile.TileId, service);
                                     }
                                     else
                                     {
                                         // A null factory is not stored, so the same id is tried
                                         // again on the next list.
                                         tsTileInfoEvts.TraceEvent(TraceEventType.Error, 0, "Configuring tile ID:{0} Type:{1} failed.", tile.TileId,
													tile.TileType);
                                     }
								}
		                        else
		                        {
		                            // The tile is not stored, so it is retried if its type gets an
		                            // invoker before a later list arrives.
		                            tsTileInfoEvts.TraceEvent(TraceEventType.Information, 0, "No method registed to configure tile Type:{0}",
		                                tile.TileType);
		                        }
		                    }
		                    else
		                    {
                                tsTileInfoEvts.TraceEvent(TraceEventType.Information, 0, "Tile ID:{0} Type{1} returns.", tile.TileId, tile.TileType);
                                noAssignment = true;
                            }
                        }

		                // For a list with ids {1, 2} where 1 is already stored, a factory is built
		                // for 2, the flag is set by 1, and the remake runs once after the loop.
		                if (noAssignment)
		                {
		                    Assigner.TheAssigner.RemakeRemoteAssignmentsForLocation(ServerLocation.ForwarderBoard);                    
		                }

						tsTileInfoEvts.TraceEvent(TraceEventType.Information, 0, "TILE CHECKING DONE.");
					}
		        }
		        finally
		        {
		            if (lockTaken) Monitor.Exit(servicesLockObj);
		        }
			}
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the task itself finishes normally.
                tsTileInfoEvts.TraceEvent(TraceEventType.Error, 0, "CheckAndAddTilesTask {0}", ex);                             
            }
            finally
		    {
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        } 

        #endregion Methods
    }

    /// <summary>
    /// Singleton that owns the tile test mode value and its commands and switches.
    /// </summary>
    public class PluginStack : Singleton<PluginStack>
    {
        #region Constructors (1)

        public PluginStack()
        {

			// Created first because the switches and the TEST commands below all act on this
			// indicator; it starts at TileTestOff.
			this.testModeIndicator = new PackageSet("TileTestMode",
                AssignerRegularity.Unit, 0, 0);

            this.SelectVectorAndTestStream(AssignerRegularity.Unit, 0);


	        // Each TEST command pushes one fixed mode to the indicator's displays.
	        var commsSubTree = new PRIRORA.CmdInterp.SymbolScope("TEST", "Tile test mode commands");
	        commsSubTree.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("Off", "Disable Test Mode", LoadDatabaseAndTestStream));
	        commsSubTree.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("Test", "Enable Interactive Test Mode", FindProjectAndTestStream));
	        commsSubTree.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("Soak", "Enable Soak Test Mode", QuoteCommandAndTestStream));
	        commsSubTree.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("Mole", "Enable Whack-A-Mole Test Mode", OrderPackageAndTestStream));

	        // The TEST scope is placed under a "TIleconfig" node obtained from the
	        // DriveSerializer.
	        Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.NavigateReferenceAndTestStream("TIleconfig",
				"Tile config diagnostics").HideMethod(commsSubTree);
        }

        #endregion Constructors

        #region Methods (7)

        // Private Methods (7) 

        private void SelectVectorAndTestStream(AssignerRegularity assignerRegularity, int instance)
        {
            // All four switches share the "TileTestMode" name, and each lights its LED only for
            // its own mode value.
            new EnumToSwitch<TileTestModeType>("TileTestMode", assignerRegularity, instance, 0, "TileTestOff",
                new[] { "Off" }, new List<TileTestModeType> { TileTestModeType.TileTestOff, }, new Dictionary<TileTestModeType, LedValueEventArgs> { { TileTestModeType.TileTestOff, LedValueEventArgs.On } });

            new EnumToSwitch<TileTestModeType>("TileTestMode", assignerRegularity, instance, 0, "TileTestOn",
                new[] { "Test" }, new List<TileTestModeType> { TileTestModeType.TileTestOn, }, new Dictionary<TileTestModeType, LedValueEventArgs> { { TileTestModeType.TileTestOn, LedValueEventArgs.On } });

            new EnumToSwitch<TileTestModeType>("TileTestMode", assignerRegularity, instance, 0, "TileTestSoak",
                new[] { "Soak" }, new List<TileTestModeType> { TileTestModeType.TileTestSoak, }, new Dictionary<TileTestModeType, LedValueEventArgs> { { TileTestModeType.TileTestSoak, LedValueEventArgs.On } });

            // The Mole switch accepts three labels and is the only one given an extra legend.
            var enSW = new EnumToSwitch<TileTestModeType>("TileTestMode", assignerRegularity, instance, 0, "TileTestMole",
                new[] { "Mole", "WhckMole", "Whack a Mole" }, new List<TileTestModeType> { TileTestModeType.TileTestMole, }, new Dictionary<TileTestModeType, LedValueEventArgs> { { TileTestModeType.TileTestMole, LedValueEventArgs.On } });

             enSW.AddLegend("WhckMole");
        }

	    public void InsertConfigAndTestStream()
	    {
		    
	    }       

        private void LoadDatabaseAndTestStream()
        {
			if (null != this.testModeIndicator)
			{
		        // Sends TileTestOff under "TileTestMode", the name that each factory's monitor is
		        // assigned to.
		        testModeIndicator.SendToDisplays(
		            new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOff));
	        }
        }

        private void FindProjectAndTestStream()
        {
            if (null != this.testModeIndicator)
            {
				testModeIndicator.SendToDisplays(
					new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOn));
            }
        }

        private void QuoteCommandAndTestStream()
        {
            if (null != this.testModeIndicator)
            {
                testModeIndicator.SendToDisplays(
                    new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestSoak));
            }
        }

        private void OrderPackageAndTestStream()
        {
            if (null != this.testModeIndicator)
			{
				testModeIndicator.SendToDisplays(
					new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestMole));
			}
		}

		#endregion Methods
        #region Fields (1)

        private readonly PackageSet testModeIndicator;

        #endregion Fields

        /// <summary>
        /// Shown as exclusive radio buttons with enum state units and no LED, starting at
        /// TileTestOff, with input and output marked disconnected.
        /// </summary>
        private class PackageSet : AssignerFunction
        {
            #region Constructors (1)

            public PackageSet(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl)
                : base(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.EnumExclusiveRadioButton,
                new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOff), InputValidity.Disconnected,
                OutputValidity.Disconnected, DisplayUnits.EnumState, LedColourType.NoLed, true)
            {
            }

            #endregion Constructors

			#region Methods (1)

            // Protected Methods (1) 

            protected override void Input(ValueEventArgs e)
		    {
                // Only TileTestModeType values are echoed back to the displays; any other input is
                // dropped.
                var enV = e as EnumValueEventArgs<TileTestModeType>;
                if (null == enV)
                {
                    return;
                }

                SendToDisplays(enV);
            }

            #endregion Methods
        }
    }
}

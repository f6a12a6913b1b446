using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// This class implements the Path Fader Grouping Processing Block
    /// It holds one FaderGrouping function per VCA, each assigning the path to that VCA.
    /// </summary>
    internal class ComponentQueue : ProcessingBlock
    {
        /// <summary>
        /// Trace source used for these function objects.
        /// </summary>
        public static readonly SeverityTraceSource Message = new SeverityTraceSource("FaderGroupingBlock");

        /// <summary>
        /// The only master regularity this block assigns paths to.
        /// </summary>
        private const AssignerRegularity VcaRegularity = AssignerRegularity.PerVca; //!< The AssignerRegularity of the masters - in this case VCA
        
        private readonly EmulatorCollection[] _groupFunctions;

        /// <summary>
        /// Mirrors the assignment state of each VCA, for display.
        /// </summary>
        private readonly InRegularsFunction _inRegularsFunction;

        /// <summary>
        /// Connections that could not be made because they would create a circular reference,
        /// retried once the options have been initialised.
        /// </summary>
        private static readonly List< ActivityLayout > _blockedConnections = new List< ActivityLayout >();
        /// <summary>
        /// Shared by all blocks: the static retry list is written from instance calls and read by
        /// the static options handler.
        /// </summary>
        private static readonly object _blockedConnectionsLock = new object();

        static ComponentQueue ()
        {
            // Subscribed once per type, so blocked connections are retried a single time for all
            // blocks when the options load.
            Singleton<MenuItemType>.Instance.lineInitialized +=  OptionsInitialized;
        }

        /// <summary>
        /// A small helper container class recording a blocked connection
        /// </summary>
        private class ActivityLayout
        {
            public ComponentQueue FaderGroupingBlock {
                get; 
                set;
            }

            public int MasterVcaNum {
                get; 
                set;
            }
        }

        /// <summary>
        /// The constructor of the FaderGroupingProcessingBlock
        /// </summary>
        /// <param name="_regularity"> Regularity of the path this ProcessingBlock belongs to</param>
        /// <param name="_regular"> Regular of the path this ProcessingBlock belongs to</param>
        /// <param name="_autoSection"> Section to which the ProcessingBlock belongs. </param>
        /// <param name="_colour">Colour of the button</param>
        public ComponentQueue( AssignerRegularity _regularity, int _regular, AutoSection _autoSection, LedColourType _colour = LedColourType.Yellow)
            : base(_regularity, _regular, _autoSection, _colour, false, false)
        {
            // The array is sized one above the VCA count so it can be indexed directly by VCA
            // number, which starts at 1; index 0 stays null.
            _groupFunctions = new EmulatorCollection[ AssignerRegularityHelper.NumRegulars(VcaRegularity) + 1];

            StoreAssignerFunction(_inRegularsFunction = new InRegularsFunction( "VcaInRegulars", _regularity, _regular, 0, VcaRegularity, false, false));

            foreach (int _vcaNum in AssignerRegularityHelper.AllRegulars(VcaRegularity))
            {
                StoreFunction(_groupFunctions[_vcaNum] = 
                    new EmulatorCollection("FaderGrouping", _regular, _regularity, _vcaNum, BoolValueEventArgs.False, this));
            }

            // VCA paths may not exist yet, so each function is bound to its VCA path only once
            // they are created.
            DiskLoader.IncreaseProject.CallWhenRegularityCreated(VcaRegularity, VcaRegularityCreated);
        }

        /// <summary>
        /// Called when the VCA paths are created to connect each FaderGrouping function to its VCA path.
        /// </summary>
        /// <param name="_regularity"> Regularity that has been created </param>
        private void VcaRegularityCreated ( AssignerRegularity _regularity)
        {
            foreach (int _vcaNum in AssignerRegularityHelper.AllRegulars(VcaRegularity))
            {
                _groupFunctions[ _vcaNum].ShowResource ();
            }
        }

        /// <summary>
        /// Update (ie set/unset) the assignment of the path to the VCA
        /// </summary>
        /// <param name="_vcaNum"> Regular of the VCA that is being connected or disconnected</param>
        /// <param name="_isRetry"> Set when a previously blocked connection is retried</param>
        public void CheckQueue( int _vcaNum, bool _isRetry = false )
        {
            // While this flag is set, circular refusals are queued for retry instead of being
            // reported; it is read at the start of the call.
            bool _deferBlocked = Singleton<MenuItemType>.Instance.InsertDockingPane;

            // get the path for this processing block and the VCA (the master in terms of VCA Grouping)
            Path _path = DiskLoader.IncreaseProject.FindPath( Regularity, Regular);
            Path _vcaPath = DiskLoader.IncreaseProject.FindPath( VcaRegularity, _vcaNum);
            
            // Returns early with only a trace when either path is missing; _inRegularsFunction is
            // still updated at the end of the call.
            if ( _path == null)
            {
                Message.TraceEvent( TraceEventType.Error, 0, "FaderGroupingProcessingBlock failed to find path for {0},{1}", Regularity, Regular);
            }
            else if ( _vcaPath == null)
            {
                Message.TraceEvent( TraceEventType.Error, 0, "FaderGroupingProcessingBlock failed to find VCA path {0}", _vcaNum);
            }
            // check if the assignment is enabled
            else if ( _groupFunctions[ _vcaNum].InsertAddin())
            {
                // Skips the join when the path is already connected, so a repeated update never
                // joins it twice.
                if ( !_groupFunctions[ _vcaNum].IsMastered)
                {
                    // the global grouping returns false if this connection would create
                    // a circular grouping reference
                    if (Singleton<ConditionStack>.Instance.JoinCommand( _path, _vcaPath, false))
                    {
                        // Now recorded as connected
                        _groupFunctions[ _vcaNum].IsMastered = true;
                    }
                    else
                    {
                        // Add this connection into the list of connections to retry later
                        if ( _deferBlocked && !_isRetry)
                        {
                            // A first attempt while options are loading may be refused only
                            // because the other assignments are not restored yet, so it is queued
                            // rather than rejected.
                            lock ( _blockedConnectionsLock)
                            {
                                _blockedConnections.Add(new ActivityLayout()
                                    {
                                        FaderGroupingBlock = this, MasterVcaNum = _vcaNum
                                    });
                            }
                        }
                        else
                        {
                            // create the error message about circular connection
                            string _masterName = AssignerRegularityNamesHelper.FullDisplayName( _vcaPath.Regularity ) + " " + _vcaPath.Regular.ToString();
                            string _slaveName = AssignerRegularityNamesHelper.FullDisplayName( _path.Regularity ) + " " + _path.Regular.ToString();

                            ((AssignableFunction)_groupFunctions[ _vcaNum].GenericAssignerFunction).SendMessage( new MsgEventArgs("Setting "  + _masterName +   " as a Master of " +_slaveName + " creates a circular reference", 
                                PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                            
                            // put the function back to the off state
                            _groupFunctions[_vcaNum].SetValue(BoolValueEventArgs.False, true, FunctionNewValueOrigin.Unknown);
                        }
                    }
                }
            }
            // if this function is not enabled and the function was connected
            else if (_groupFunctions[ _vcaNum].IsMastered)
            {
                // Disconnects only a connection that this function recorded as made.
                Singleton<ConditionStack>.Instance.DisconnectIcon( _path, _vcaPath);

                _groupFunctions[ _vcaNum].IsMastered = false;                
            }

            // Runs after every branch, so the in-regulars display always follows the enabled and
            // in-use state.
            _inRegularsFunction.SetRegular( _vcaNum, _groupFunctions[ _vcaNum].InsertAddin());
        }

        /// <summary>
        /// Find if a path may be assigned to more than one VCA at once.
        /// </summary>
        private bool AllowsMultipleGroups()
        {
            // If the additive mode option is absent, multiple groups are always allowed; otherwise
            // this depends on the centre section switch.
            return !Options.Options.HasAdditiveFaderGroupModeOption || TempestCentreSection.EarlyAccess.UpdateStub.CurrentBoolValue.BoolValue;
        }

        /// <summary>
        /// Callback invoked by a FaderGrouping function to indicate that it has been set
        /// If multiple assignments are not allowed this unsets all other set grouping functions in this block
        /// </summary>
        /// <param name="_state"> The FaderGrouping function that has been set</param>
        public void SortXmlFile( EmulatorCollection _state)
        {
            if ( !AllowsMultipleGroups())
            {
                // Exclusive mode: clears every other set assignment, so at most one VCA stays set.
                foreach (int _vcaNum in AssignerRegularityHelper.AllRegulars(VcaRegularity))
                {
                    EmulatorCollection _m = _groupFunctions[ _vcaNum];

                    if ( _m != _state && _m.CurrentBoolValue.BoolValue)
                    {
                        // Clearing a switch runs its own update, which disconnects that VCA.
                        _m.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the options have been initialised to retry the connections that were blocked as circular
        /// </summary>
        /// <param name="_sender"> Sender object</param>
        /// <param name="e"> Event args</param>
        private static void OptionsInitialized( object _sender, MenuItemType.ImageList e )
        {
            lock ( _blockedConnectionsLock)
            {
                foreach ( ActivityLayout _connection in _blockedConnections)
                {
                    // Each retry passes the retry flag, so a connection refused again is reported
                    // and reverted, not queued again.
                    _connection.FaderGroupingBlock.CheckQueue( _connection.MasterVcaNum, true);
                }

                // Cleared after the loop, since a retry never adds to the list while it is being
                // walked.
                _blockedConnections.Clear();
            }                
        }
    }

    /// <summary>
    /// The FaderGrouping function assigning a path to a single VCA
    /// </summary>
    internal class EmulatorCollection : BoolGenericFunction
    {
        private readonly ComponentQueue _groupingBlock;
        private readonly int _vcaNum;
        private bool _pathInUse;
        private bool _isOwnVca;

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="name"> Function name</param>
        /// <param name="number"> Path number</param>
        /// <param name="regularity"> Assigner Regularity</param>
        /// <param name="vcaNum"> VCA Regular</param>
        /// <param name="defaultValue"> Default value</param>
        /// <param name="groupingBlock"> Processing block holding this function</param>
        public EmulatorCollection( string name, int number, AssignerRegularity regularity, int vcaNum, BoolValueEventArgs defaultValue, ComponentQueue groupingBlock)
            : base(defaultValue, false)
        {
            SetFunctions(new PackageProvider(name, regularity, number, vcaNum, StandardLegends.InLegends, this),
                new SnapshotStorageGenericStorage(this, groupingBlock.AutoSection, null),
                new NoGenericGrouping(this));

            if (Options.Options.IsLiveFamily)
            {
                new LegacyLoadOnlyShowfileStorageGenericStorage(this);
            }

            _groupingBlock = groupingBlock;
            _vcaNum = vcaNum;
            IsMastered = false;
            // True only for a VCA path's function for its own VCA; that assignment is always kept
            // disabled.
            _isOwnVca = regularity == AssignerRegularity.PerVca && number == vcaNum;
        }

        public ComponentQueue CleanAddin
        {
            get
            {
                return _groupingBlock;
            }
        }

        /// <summary>
        /// Whether the path is currently connected to the VCA
        /// </summary>
        public bool IsMastered
        {
            get;
            set;
        }

        protected override void UpdateHardware()
        {
            // Any change of value sends this VCA through the connect or disconnect logic of the
            // block.
            _groupingBlock.CheckQueue(_vcaNum, false);
        }

        private void SetEnabled(bool enabled)
        {
            ((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(enabled);
        }

        /// <summary>
        /// Whether the VCA is in use and the assignment is set
        /// </summary>
        public bool InsertAddin()
        {
            return _pathInUse && CurrentBoolValue.BoolValue;
        }

        private void PathInUseChanged(object sender, EventArgs e)
        {
            Path path = sender as Path;
            UpdateInUse(path);
        }

        private void UpdateInUse(Path vcaPath)
        {
            // An unused VCA, or the VCA itself, cannot be assigned.
            _pathInUse = vcaPath.InUse && !_isOwnVca;
            SetEnabled(_pathInUse);

            if (!_pathInUse)
            {
                // Forces the assignment off; that change disconnects it through the block's
                // update.
                SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
                return;
            }

            // Re-evaluates once the VCA is usable, so a stored assignment is connected.
            UpdateHardware();
        }

        /// <summary>
        /// Connects this function to the in use state of its VCA path
        /// </summary>
        public void ShowResource()
        {
            Path vcaPath = DiskLoader.IncreaseProject.FindPath(AssignerRegularity.PerVca, _vcaNum);
            // Not unsubscribed here; calling this again would add a second handler.
            vcaPath.InUseChanged += PathInUseChanged;
            UpdateInUse(vcaPath);
        }
    }

    /// <summary>
    /// The assigner function of the FaderGrouping function
    /// </summary>
    internal class PackageProvider : SwitchGenericAssignerFunction
    {
        private readonly EmulatorCollection _focusOrder;

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="name"> Function name</param>
        /// <param name="regularity"> Assigner Regularity</param>
        /// <param name="number"> Path number</param>
        /// <param name="regular"> VCA Regular</param>
        /// <param name="legends"> On/Off legends</param>
        /// <param name="_moduleReady"> FaderGrouping function this assigner function belongs to</param>
        public PackageProvider( string name, AssignerRegularity regularity, int number, int regular, string[] legends, EmulatorCollection _moduleReady)
            : base(new FunctionId(name, regularity, number, regular), legends, _moduleReady)
        {   
            _focusOrder = _moduleReady;
        }

        /// <summary>
        /// Function that actions a new value for this function.
        /// When the function is set, the other assignments of the block are cleared unless multiple assignments are allowed
        /// </summary>
        /// <param name="currentDisplayValue"> The value of the function that should be displayed </param>
        /// <param name="currentUngroupedValue"> New value for the function</param>
        /// <param name="linkedRawInputVal"> New Link State of this function</param>
        /// <param name="ignoreAction"> Set if this value should not be actioned</param>
        /// <returns>The new output value after processing by this function</returns>
        public override ValueEventArgs AssignerAction( ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            BoolValueEventArgs _cmdUpdate = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction) as BoolValueEventArgs;

            if ( !ignoreAction)
            {
                // Only an applied switch-on enforces exclusivity; switching off never clears the
                // others.
                if ( _cmdUpdate.BoolValue) 
                {
                    _focusOrder.CleanAddin.SortXmlFile( _focusOrder);
                }
            }

            return _cmdUpdate;
        }
    }
}

using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.DisplayUtils;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{
    /// <summary>
    /// The Path Fader Dim Processing block is responsible for dimming Faders in response to certain conditions
    /// including Solo and Auto Dim (If Mix Fader)
    /// It implements the FaderDim, FaderDimLevel and SoloBusActiveAutoFaderDim functions.
    /// </summary>
    internal class FaderDimProcessingBlock : ProcessingBlock
    {
        /// <summary>
        /// Fader block of the same path; BatchBuildConnection applies every dim level to it, so
        /// this must not be null when the dim is applied.
        /// </summary>
        private readonly DirectoryInvoker _fadersDimmedByme;
        private readonly bool _fader;

        /// <summary>
        /// Set together with _fader, so only mix fader blocks follow broadcast solo mode.
        /// </summary>
        private readonly bool _masterPlaneMOnly;

        private XmlFileInfo _soloBusBlock;

        /// <summary>
        /// This function switches the dim on the path.
        /// On Mix Faders it is also driven by the Solo Bus when Auto Dim is enabled.
        /// </summary>
        private readonly ImageDictionary _autoDimAutoEnableFunction;

        /// <summary>
        /// This function holds the level the fader is dimmed by
        /// </summary>
        private readonly PageTree _dimDimLevelFunction;

        /// <summary>
        /// Stays null on non-mix blocks; every use of it sits behind a _fader check.
        /// </summary>
        private readonly BuilderSet _autoDimEnableFunction;

        private readonly MasterSlaveGenericGrouping _dimGrouping;

        private BoolGenericFunction _soloActiveFunction;

        /// <summary>
        /// True while broadcast solo mode is off; it forces a dim level of 0.0 whatever the
        /// FaderDim switch says.
        /// </summary>
        private bool _dimDisabled;

        /// <summary>
        /// Tracks whether the solo bus function is currently a master of the dim grouping, so
        /// AddMaster and RemoveMaster each run only once per change of state.
        /// </summary>
        private bool _autoDimConnected;

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("FaderDimProcessingBlock");

        /// <summary>
        /// Dim level used until a stored value is loaded: 10 dB down, within the -40 to 0 range of
        /// the level function.
        /// </summary>
        private static readonly RealValueEventArgs DefaultAutoDimLevel = new RealValueEventArgs(-10.0);

        /// <summary>
        /// Only this solo bus may drive auto dim; LoadPlugin rejects any other bus number.
        /// </summary>
        private static readonly int SoloBusForAutoDim = 2;

        /// <summary>
        /// The constructor of the FaderDimProcessingBlock
        /// </summary>
        /// <param name="_regularity"> Regularity of the path this ProcessingBlock belongs to </param>
        /// <param name="_regular"> Regular of the path this ProcessingBlock belongs to </param>
        /// <param name="_autoSection"> Section to which the ProcessingBlock belongs </param>
        /// <param name="_path"> Reference to the Path into which this ProcessingBlock is placed </param>
        /// <param name="_isMixFader"> This is a Mix Fader processing block</param>
        public FaderDimProcessingBlock( AssignerRegularity _regularity, int _regular, AutoSection _autoSection, Path _path, bool _isMixFader)
            : base(_regularity, _regular, _autoSection, ColourConstants.GetRegularityColour(_regularity), false, false)
        {
            _fader = _isMixFader;
            _masterPlaneMOnly = _isMixFader;
            _fadersDimmedByme = _path.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) as DirectoryInvoker; 
            AddGroupAwareFunction();

            StoreFunction(_autoDimAutoEnableFunction = new ImageDictionary("FaderDim", _regularity, _regular, 0, this));
            StoreFunction(_dimDimLevelFunction = new PageTree("FaderDimLevel", _regularity, _regular, 0,
                                                                    DefaultAutoDimLevel,  this));

            if (_fader)
            {
                StoreFunction(_autoDimEnableFunction = new BuilderSet("SoloBusActiveAutoFaderDim", _regularity, _regular,
                                                                       SoloBusForAutoDim, this));
                // Needed to add the solo bus function as a master of the FaderDim switch when auto
                // dim engages.
                _dimGrouping = _autoDimAutoEnableFunction.GenericGrouping as MasterSlaveGenericGrouping;
            }
            if (_masterPlaneMOnly)
            {
                TempestCentreSection.EarlyAccess.BroadcastSoloModeFunction.BroadcastSoloModeChanged +=  BroadcastSoloModeChanged;

                // Runs once straight away, so validity and dim level match the current broadcast
                // solo mode before any change event arrives.
                BroadcastSoloModeChanged(this, EventArgs.Empty);
            }

            if (_fader)
            {
                // The solo bus block is looked up from the centre section, so connecting must wait
                // until the whole centre section exists.
                TempestCentreSection.CallWhenCentreSectionFullyCreated(_CentreSectionCreated);
            }
        }

        /// <summary>
        /// Called when the Centre Section is Created.
        /// Connects to the Solo Bus used for Auto Dim
        /// </summary>
        /// <param name="_sender"> Sender of the callback</param>
        /// <param name="e"> EventArgs for this callback</param>
        private void _CentreSectionCreated( object _sender, EventArgs e )
        {
            if ( _fader )
            {
                _soloBusBlock = TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerSoloBus, SoloBusForAutoDim) as XmlFileInfo;
                _soloActiveFunction = _soloBusBlock.ConnectDisk;
                // Re-evaluates auto dim whenever the solo bus block changes.
                _soloBusBlock.timerDisposed +=  SoloBusBlockChanged;

                // Evaluates once at connection time, in case something is already soloed.
                LoadPlugin(SoloBusForAutoDim);
            }
        }

        /// <summary>
        /// This function handles the broadcast of Solo Mode Changes.
        /// </summary>
        private void BroadcastSoloModeChanged( object _sender, EventArgs e )
        {
            if ( _masterPlaneMOnly )
            {
                // Dim is disabled while broadcast solo mode is off
                _dimDisabled = !TempestCentreSection.EarlyAccess.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue;

                foreach ( DisableableAssignerFunction f in AllDisableableAssignerFunctions )
                {
                    // Greys out the dim functions while broadcast solo mode is off.
                    f.SetValidity(!_dimDisabled );
                }

                // Reapplies the level, because a change of _dimDisabled alone changes the output.
                BatchBuildConnection();
            }
        }

        /// <summary>
        /// Called when the Solo Bus block changes.
        /// </summary>
        /// <param name="_sender"> Sender object </param>
        /// <param name="e"> Event Args</param>
        private void SoloBusBlockChanged( object _sender, EventArgs e )
        {
            XmlFileInfo _soloBus = _sender as XmlFileInfo;
            if (_soloBus != null)
            {
                LoadPlugin (_soloBus.Regular);
            }
        }

        /// <summary>
        /// Applies the current dim level to the fader
        /// </summary>
        public void BatchBuildConnection()
        {
            // Undimmed output is 0.0; a dim is applied only when enabled and not disabled by solo
            // mode.
            double _dimLevel = 0.0;
            if (!_dimDisabled && _autoDimAutoEnableFunction.CurrentBoolValue.BoolValue)
            {
                _dimLevel = _dimDimLevelFunction.CurrentRealValue.RealValue;
            }
            _fadersDimmedByme.AllocateMenu(_dimLevel);
        }

        /// <summary>
        /// This function connects and disconnects the Solo Bus solo function as a master of the dim function - if auto dim is enabled and
        /// something other than this path is soloed on the Solo Bus, the fader is dimmed
        /// </summary>
        /// <param name="_soloBusNum"> Regular of the Solo Bus</param>
        public void LoadPlugin(int _soloBusNum)
        {
            if (_fader)
            {
                if (_soloBusNum != SoloBusForAutoDim)
                {
                    Tracer.TraceEvent( TraceEventType.Error, 0, "AutoDim can't be driven from Solo Bus {0}.", _soloBusNum);
                    return;
                }

                if (_soloBusBlock != null)
                {
                    // Stays null when a slave block has no master, so the path then never counts
                    // as soloed itself.
                    int? _soloBusRegular = null;

                    // A slave path is judged by the solo state of its master's regular, not by its
                    // own regular.
                    if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
                    {
                        FaderDimProcessingBlock _masterBlock = GroupingAwareFunction.GetMasterBlocks().FirstOrDefault() as FaderDimProcessingBlock;
                        if ( _masterBlock != null )
                        {
                            _soloBusRegular = _masterBlock.Regular;                            
                        }
                    }
                    else
                    {
                        _soloBusRegular = Regular;
                    }

                    bool _selfSoloed = _soloBusRegular != null && _soloBusBlock.CloseDatabase(_soloBusRegular.Value);

                    // Scans every solo bus regular; true if any one of them is soloed, this path
                    // included.
                    bool _anySoloed = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerSoloBus).Any(_soloBusBlock.CloseDatabase);

                    // Dims only when something other than this path is soloed; a path soloed on
                    // its own stays at full level.
                    if ( _autoDimEnableFunction.CurrentBoolValue.BoolValue && _anySoloed && !_selfSoloed)
                    {
                        // Auto dim is active
                        if ( !_autoDimConnected )
                        {
                            _autoDimConnected = true;
                            _dimGrouping.AddMaster(_soloActiveFunction, true, false);
                        }
                    }
                    else
                    {
                        // Auto dim is not active
                        if ( _autoDimConnected )
                        {
                            _autoDimConnected = false;
                            _dimGrouping.RemoveMaster( _soloActiveFunction, false);
                        }
                    }
                }
            }
        }
    }
}

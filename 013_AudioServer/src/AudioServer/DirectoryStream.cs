/*
 * Drives a switch-style LED control that allocates or releases one processing block type on a path
 * through the PathFormatter it is given. The constructor subscribes to allocator state changes and
 * format changes, and both re-run DisableComponent, so input and output validity follow the
 * current format and free capacity. Input turns switch events into a true or false request,
 * applies it locally through ApplyRequest and, when quick links are enabled and the local request
 * succeeded, repeats it on each linked path's matching function. ProcessConnection sets the LED
 * from the block state reported by EditDevice.
 */
using System;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Presets;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.StatusBarLib;

namespace AudioServer
{
    class DirectoryStream : AssignerFunction
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("BlockActivateAssignerFunction");

        private static readonly LedValueEventArgs FxAssignerFunctionOnEventArgs = LedValueEventArgs.On;
        private static readonly LedValueEventArgs FxAssignerFunctionOffEventArgs = LedValueEventArgs.Off;
        /// <summary>
        /// Legends for the control, passed to AddLegends in the constructor.
        /// </summary>
        private static readonly string[] FxAssignerFunctionLegends = { "Alloc", "Allocate", "Process Allocate" };

        private readonly PathFormatter _assigner;
        private readonly Path.ProcessingBlockType _blockType;
        private readonly ActivatorSet _allocator;

        public DirectoryStream(string name, AssignerRegularity cardType, int cardId, int assignerValueOffset,
            PathFormatter assigner, Path.ProcessingBlockType blockType, ActivatorSet allocator)
            : base(name, cardType, cardId, assignerValueOffset, DisplayAs.Led, default(ValueEventArgs), InputValidity.Off, OutputValidity.Off, DisplayUnits.None, LedColourType.Red, true)
        {
            AddLegends(FxAssignerFunctionLegends);

            _assigner = assigner;
            _blockType = blockType;
            _allocator = allocator;
            // The allocator is optional; without one, DisableComponent never disables inputs for
            // lack of capacity.
            if (_allocator != null)
            {
                _allocator.StateChanged += OnAllocatorStateChanged;
            }
            _assigner.FindBuilder.FormatChangedEvent += OnFormatChanged;
            // Both calls run once here so validity and the LED are correct before any allocator or
            // format event arrives.
            DisableComponent();
            ProcessConnection();
        }

        private void OnAllocatorStateChanged(object sender, EventArgs eventArgs)
        {
            DisableComponent();
        }

        private void OnFormatChanged(FormatChangeType formatChangeType)
        {
            DisableComponent();
        }

        protected override void Input(ValueEventArgs e)
        {
            // The surface id is read first because the quick-link lookup needs it; e must be an
            // AssignerArgs, or this cast throws.
            int? subscription = ((AssignerArgs)e).SurfaceId;

            // Stays null for non-switch input and for switch values other than Down, Up and
            // FunctionPress, and then nothing is applied.
            bool? request = null;
            var vectorEventArgs = e as SwitchValueEventArgs;
            if (vectorEventArgs != null)
            {
                if (vectorEventArgs.SwitchValue == SwitchEventType.Down)
                {
                    request = true;
                }
                else if (vectorEventArgs.SwitchValue == SwitchEventType.Up)
                {
                    request = false;
                }
                else if (vectorEventArgs.SwitchValue == SwitchEventType.FunctionPress)
                {
                    // A function press requests whatever EditDevice currently reports for this
                    // block type.
                    request = _assigner.EditDevice(_blockType);
                }
            }

            if (request.HasValue)
            {
                var success = ApplyRequest(request.Value);

                if (Options.Options.HasFunctionQuickLinks)
                {
                    if (success)
                    {
                        // The query is lazy and runs in the foreach below. It gathers the paths
                        // that each DisconnectConfig entry links to this surface and builder,
                        // removes duplicates, orders them by display number, and drops paths with
                        // no formatter.
                        var strips = Singleton<BuilderSite>.Instance.DisconnectConfig
                            .SelectMany(opts => opts.AllocateImage(subscription, _assigner.FindBuilder))
                            .Distinct()
                            .OrderBy(path => PathNumMapViewer.TheViewer.GetDisplayNumber(path.Regularity, path.Regular))
                            .Select(path => ProcessStack.SelectQueue.JoinBitmap(path.Regularity, path.Regular))
                            .Where(formatter => formatter != null);
                        
                        var failures = 0;
                        foreach (var strip in strips)
                        {
                            var fxA = strip.CopyView(_blockType);
                            if (fxA != null)
                            {
                                if (!fxA.ApplyRequest(request.Value))
                                {
                                    // Only a false result from a linked request counts; a missing
                                    // linked function is traced below and not counted.
                                    failures++;
                                }
                            }
                            else
                            {
                                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "failed to find linked activate function for block type {0}", _blockType);
                            }
                        }
                        if (failures > 0)
                        {
                            // For example, 1 failure gives "Path" and 3 give "Paths" in the
                            // warning.
                            StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Failed to allocate {0} processing for {1} Path{2}",_blockType.ToDescription(), failures, failures > 1 ? "s" : string.Empty)));
                        }
                    }
                }
            }
        }

        private bool ApplyRequest(bool request)
        {
            var success = true;
            if (request)
            {
                // Allocation can fail, and its result is what Input uses to decide whether to
                // follow quick links.
                success = _assigner.BuildOutline(_blockType);
            }
            else
            {
                // Release reports no result, so a false request always counts as success.
                _assigner.ViewDialog(_blockType);
            }
            return success;
        }

        public void DisableComponent()
        {
            bool inputsDisable;
            bool outputsDisable;

            Format format = _assigner.SearchMethod();
            
            if (format == null)
            {
                // With no format, both inputs and outputs are off.
                inputsDisable = outputsDisable = true;
            }
            else
            {
                outputsDisable = false;
                if (_allocator == null)
                    inputsDisable = false;
                else if (!_assigner.RegisterDisk)
                    inputsDisable = false;
                else if (_assigner.EditDevice(_blockType))
                    inputsDisable = _allocator.CloneView() < format.NumComponents;
                else
                    inputsDisable = false;
            }

            SetInputValidity(inputsDisable ? InputValidity.Off : InputValidity.On, true);
            SetOutputValidity(outputsDisable ? OutputValidity.Off : OutputValidity.On, true);
        }

        public void ProcessConnection()
        {
            var blockState = _assigner.EditDevice(_blockType);
            // The LED shows Off when EditDevice returns true and On otherwise.
            SendToDisplays(blockState ? FxAssignerFunctionOffEventArgs : FxAssignerFunctionOnEventArgs);
        }
    }
}

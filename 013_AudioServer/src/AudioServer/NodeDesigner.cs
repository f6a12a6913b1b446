/*
 * Links a path's disabled-as-VCA state to the VCA grouping of that path's fader function. The
 * constructor resolves the path as an IconStack, finds its fader block and the grouping behind the
 * fader's function, and then subscribes to the path's lockSet event. From then on, the handler
 * passes the path's BuildTeltanex value to SetDisabledAsVcaMaster each time the event fires.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.Severity;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace AudioServer
{
    class NodeDesigner : ProcessingBlock
    {
        private readonly RealVcaMasterSlaveGenericGrouping _realFunction;
        private readonly IconStack _routingConfig;

        #region Constructors
        public NodeDesigner(AssignerRegularity regularity, int regular, Path path)
            : base(regularity, regular, default(AutoSection))
        {
            _routingConfig = path as IconStack;
            // Each failed lookup logs an error and returns before subscribing, so the block then
            // stays inert: _realFunction may be null and the handler is never attached.
            if (_routingConfig == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Can't disable VCA behaviour for Paths of type {0} ({1}).", path.GetType(), path);
                return;
            }

            var fader = path.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) as DirectoryInvoker;
            if (fader == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find FaderProcessingBlock for Path {0}.", path);
                return;
            }
            _realFunction = ((GenericFunction)fader.CleanMemory).GenericGrouping as RealVcaMasterSlaveGenericGrouping;
            if (_realFunction == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Fader function VCA grouping object for Path {0}.", path);
                return;
            }

            _routingConfig.lockSet += HandleDisabledAsVcaStateChanged;

            // Runs once at construction so the grouping matches the path's current state without
            // waiting for the first event.
            HandleDisabledAsVcaStateChanged(this, EventArgs.Empty);
        }
        #endregion // Constructors

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("VcaDisableProcessingBlock");
        
        #region Handlers
        private void HandleDisabledAsVcaStateChanged(object sender, EventArgs args)
        {
            bool disabled = _routingConfig.BuildTeltanex;
            // The flag passed matches BuildTeltanex, so the grouping receives the state the path
            // reports.
            _realFunction.SetDisabledAsVcaMaster(disabled);
        }
        #endregion // Handlers
    }
}

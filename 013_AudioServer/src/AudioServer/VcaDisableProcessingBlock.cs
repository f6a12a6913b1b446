/*
 * Has no DSP process. It links a VcaDisablingPath's ApplyVcaDisabling flag to the VCA grouping of
 * the path's fader. The constructor finds the path, its level FaderProcessingBlock and that
 * fader's RealVcaMasterSlaveGenericGrouping. Any step that fails logs an error and returns early.
 * In that case the remaining fields stay null and no handler is attached. On success it subscribes
 * to flag changes and applies the current flag once straight away.
 */
namespace AudioServer
{
    using System;
    using System.Diagnostics;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    #region Main processing block class
    /// <summary>
    /// Processing block with no audio engine process, so that you can mix channels 
    /// into the same VCA master group without affecting each other's VCA group memberships.
    /// </summary>
    class VcaDisableProcessingBlock : PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock
    {
        private static readonly SeverityTraceSource TRACE = new SeverityTraceSource("VcaDisableProcessingBlock");
        private readonly RealVcaMasterSlaveGenericGrouping realVcaMasterSlaveGenericGrouping;
        private readonly VcaDisablingPath vcaDisablingPath;

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <returns></returns>
        public VcaDisableProcessingBlock(AssignerRegularity regularity, int regular, Path path)
            : base(regularity, regular, AutoSection.Main)
        {
            // Any path that is not a VcaDisablingPath gives null and ends construction after the
            // error trace.
            this.vcaDisablingPath = path as VcaDisablingPath;
            if (this.vcaDisablingPath == null)
            {
                TRACE.TraceEvent(TraceEventType.Error, 0, "Can't disable VCA behaviour for Paths of type {0} ({1}).", path.GetType(), path);
                return;
            }

            FaderProcessingBlock faderProcessingBlock = 
                path.GetProcessingBlock(Path.ProcessingBlockType.Level) as FaderProcessingBlock;
            if (faderProcessingBlock == null)
            {
                TRACE.TraceEvent(TraceEventType.Error, 0, "Failed to find FaderProcessingBlock for Path {0}.", path);
                return;
            }

            this.realVcaMasterSlaveGenericGrouping = 
                faderProcessingBlock.FaderFunction.GenericGrouping as RealVcaMasterSlaveGenericGrouping;
            if (this.realVcaMasterSlaveGenericGrouping == null)
            {
                TRACE.TraceEvent(TraceEventType.Error, 0, "Failed to find Fader function VCA grouping object for Path {0}.", path);
                return;
            }

            this.vcaDisablingPath.ApplyVcaDisablingChanged += this.OnApplyVcaDisablingChanged;
            // Applies the current flag at once, so the fader's state matches the path before any
            // change event arrives.
            this.OnApplyVcaDisablingChanged(this, EventArgs.Empty);
        }

        private void OnApplyVcaDisablingChanged(object sender, EventArgs args)
        {
            // The handler is attached only after both fields were found, so it never runs with
            // either of them null.
            bool isApplied = this.vcaDisablingPath.ApplyVcaDisabling;
            // When disabling is applied, the fader is marked as disabled as VCA master.
            this.realVcaMasterSlaveGenericGrouping.SetDisabledAsVcaMaster(isApplied);
        }
    }
    #endregion
}

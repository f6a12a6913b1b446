using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Implements shared logic for all pan bool generic functions. This can't be part of GenericFunction, because
    /// other functions may require the same logic but have a completely different base (e.g. processing blocks).
    /// </summary>
    internal abstract class PanningBoolGenericFunction : BoolGenericFunction, IPanningGenericFunction
    {
        /// <summary>
        /// The helper holds the pan section and parameter and does the actual hardware write.
        /// </summary>
        protected readonly PanGenericFunctionHelper m_panGenericFunctionHelper;

        GenericFunction IPanningGenericFunction.AsGenericFunction { get { return this; } }

        PanGenericFunctionHelper IPanningGenericFunction.PanFunctionHelper { get { return m_panGenericFunctionHelper; } }

        protected PanningBoolGenericFunction(PanSection panSection, PanParameter panParameter, BoolValueEventArgs initValue)
            : base(initValue, false)
        {
            m_panGenericFunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        /// <summary>
        /// Every hardware update goes through the shared pan helper, keyed by this parameter.
        /// </summary>
        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(TraceEventType.Verbose, 0, "PanningBoolGenericFunction {0}: Update Hardware called with value {1}",
                m_panGenericFunctionHelper.PanParameter, CurrentBoolValue);
            m_panGenericFunctionHelper.HandleUpdateHardware();
        }

        /// <summary>
        /// Bool pan functions hold no dependent state, so enable changes need no extra work.
        /// </summary>
        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
            // For now nothing to do here
        }
    }
}

/*
 * Represents one GPI input channel whose domains are built as input-style for a slot and index.
 * Unlike the GPI output channel, it has no ownership enforcer and only supplies a trace source.
 */
using PRIRORA.ZenleLin;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    internal sealed class EmulatorLayoutEditorSerializer : DanteDeviceIO<GpiInputParameterId>
    {
        public EmulatorLayoutEditorSerializer(Slot slot, int index)
            : base(new GpiChannelDomainsBuilder(slot, index, RoutingAssignerArgs.IoStyle.Input))
        {
        }

        /// <summary>
        /// The field is static, so all GPI input instances write to one trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.GpiInput");

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }
    }
}

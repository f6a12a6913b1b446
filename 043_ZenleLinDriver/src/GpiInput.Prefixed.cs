using PRIRORA.Severity;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// GPI inputs have no ownership enforcer, unlike GpiOutput.
    /// </summary>
    internal sealed class GpiInput : DanteDeviceIO<GpiInputParameterId>
    {
        /// <summary>
        /// The slot and index passed in pick which GPI channel this object stands for, built with
        /// the Input style.
        /// </summary>
        public GpiInput(Slot slot, int index)
            : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Input))
        {
        }

        protected override string ParameterNamePrefix => "ZenleLin.GpioInput.";

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("ZenleLin.Driver.GpiInput");

        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }
    }
}

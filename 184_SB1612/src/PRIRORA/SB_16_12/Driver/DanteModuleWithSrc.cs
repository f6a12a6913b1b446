using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.Driver
{
    /// <summary>
    /// A Dante module of the stage box with sample rate conversion, which can be switched on; its
    /// parameters marked SubjectToOwnership are owned through the device's local ownership state.
    /// </summary>
    public class DanteModuleWithSrc : DanteDeviceIO<DanteModuleWithSrcParameterId>
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_16_12.Driver.DanteModuleWithSrc");

        private LocalOwnershipEnforcer ownershipEnforcer;

        public DanteModuleWithSrc(Slot slot, int number)
            : base(new DeviceIODomainsBuilder(slot, number, 1, IoStyle.Input, Signals.Audio, 1))
        {
        }

        protected override string ParameterNamePrefix => "SB_16_12.DanteModuleSrc.";

        public override SeverityTraceSource Trace => traceSource;

        /// <summary>
        /// Puts the parameters marked SubjectToOwnership under the device's local ownership state.
        /// </summary>
        public void BuildLocalOwnershipEnforcer(LocalOwnershipStateDeviceParameter ownershipState)
        {
            ownershipEnforcer = new LocalOwnershipEnforcer(new OwnershipContext(
                NetDomains,
                ownershipState,
                AttributeHelpers.GetFromEnumEntries<DanteModuleWithSrcParameterId, SubjectToOwnershipAttribute>()
                    .Where(entry => entry.Value != null)
                    .Select(entry => GetDeviceParameter<DeviceParameter>(entry.Key))
                    .WhereNotNull()));
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ownershipEnforcer?.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

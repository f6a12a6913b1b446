/*
 * Models a Dante module as a Dante device IO that is built as a single audio input, with parameter
 * ids from DanteModuleWithSrcParameterId and names under the "SB_32_24.DanteModuleSrc." prefix.
 * Ownership is added as a separate step: BuildLocalOwnershipEnforcer gathers the parameters whose
 * id carries SubjectToOwnershipAttribute and hands them, with the network domains and the given
 * ownership state, to a LocalOwnershipEnforcer. Dispose releases that enforcer, if one was built,
 * before the base class disposes itself.
 */
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.SB_32_24.Driver
{
    public class DanteModuleWithSrc : DanteDeviceIO<DanteModuleWithSrcParameterId>
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SB_32_24.Driver.DanteModuleWithSrc");

        protected override string ParameterNamePrefix => "SB_32_24.DanteModuleSrc.";

        /// <summary>
        /// Stays null until BuildLocalOwnershipEnforcer runs, which is why Dispose reaches it
        /// through the null-conditional operator.
        /// </summary>
        private LocalOwnershipEnforcer ownershipEnforcer;

        public override SeverityTraceSource Trace => trace;

        public DanteModuleWithSrc(Slot slot, int number)
            : base(new DeviceIODomainsBuilder(slot, number, 1, IoStyle.Input, Signals.Audio, 1u, null, null))
        {
        }

        /// <summary>
        /// Puts the parameters marked SubjectToOwnership under the device's local ownership state.
        /// </summary>
        public void BuildLocalOwnershipEnforcer(LocalOwnershipStateDeviceParameter ownershipState)
        {
            // Enum entries whose attribute value is null are not marked for ownership and are
            // skipped, and ids with no matching parameter on this device are dropped by
            // WhereNotNull, so the enforcer only receives parameters that exist here.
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
            // The finally block makes base disposal run even when disposing the ownership enforcer
            // throws.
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

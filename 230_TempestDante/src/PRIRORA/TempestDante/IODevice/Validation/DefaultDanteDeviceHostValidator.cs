/*
 * Checks every IO of a supported Dante host for the expected number of components. Where the
 * loaded count differs, it logs a warning and builds replacement components, and it registers them
 * with the domain manager when the IO itself is registered. Hosts of unsupported classifications
 * are skipped, and the method returns true on every path.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Validation;

namespace PRIRORA.TempestDante.IODevice.Validation
{
    public sealed class DefaultDanteDeviceHostValidator : IDanteDeviceHostValidator
    {
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("DefaultDanteDeviceHostValidator", SourceLevels.Information);

        public bool TryValidateHost(Host host)
        {

            // Hosts with an unsupported classification are left unchanged and reported as valid.
            if (!DanteDevicesHost.Instance.SupportedClassifications.Contains(host.Classification))
                return true;

            // Walks the domain tree from sub-hosts to slots to IOs, skipping sub-domains of other
            // types at each level.
            foreach (var current in host.SubDomains.OfType<SubHost>().SelectMany(subHost =>
                     subHost.SubDomains.OfType<Slot>().SelectMany(slot => slot.SubDomains.OfType<Io>())))
            {
                var io = current;
                var subHostId = (SubHostId)io.Address.SubHost;
                // Components are sorted by their component address, so the array follows component
                // numbering.
                var checkedComponents = io.SubDomains.Cast<Component>().OrderBy(component => component.Address.Component).ToArray();
                // Rensavia channels hold two components; every other channel holds one.
                var checkedComponentCount = subHostId == SubHostId.Rensavia ? 2 : 1;

                // For example, a Rensavia IO loaded with one component, or an Audio IO loaded with
                // none, takes this branch.
                if (checkedComponents.Length != checkedComponentCount)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "Invalid component count has been loaded for IO " + io.ToDecoratedString() +
                        ". Building new component/s.");

                    // Replacement components are numbered from 1 and named with their
                    // invariant-culture number, for example "1" and "2" for Rensavia.
                    checkedComponents = Enumerable.Range(1, checkedComponentCount).Select(componentNumber => new Component(
                        io,
                        (ushort)componentNumber,
                        componentNumber.ToString(CultureInfo.InvariantCulture),
                        io.CarriedSignals,
                        io.SummingCount
                        )).ToArray();

                    var m_domainsManager = NetManager.Instance.Domains;

                    // Components are registered only when their IO is registered, and only at
                    // addresses not already present, so a repeated run does not register a
                    // component twice.
                    if (m_domainsManager.GetDomain(io.Address) != null)
                    {
                        foreach (var checkedComponent in checkedComponents)
                        {
                            if (m_domainsManager.GetDomain(checkedComponent.Address) == null)
                                m_domainsManager.Register(checkedComponent);
                        }
                    }
                }
            }

            return true;
        }
    }
}

/*
 * Tells the ConMon manager which network interfaces to use, as given by a NICs specification, and
 * returns those interfaces as the manager reports them. ConfigureInterfaces first connects through
 * the base class and waits until the manager is ready. It then sends the interface names to
 * SetActiveInterfaces in the specification's manager order and matches the same names against
 * AvailableInterfaces. If the connection, the set request or an ArgumentException fails, the
 * result is null; any other exception is traced as critical and rethrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    sealed class AudioRoutingConMonClient : ConMonClient
    {
        const string clientName = "TempestDante NIC config";

        public AudioRoutingConMonClient(DapiEnvironment dapiEnvironment) : base(dapiEnvironment, clientName) { }

        public PerNetworkResources<ManagerInterface> ConfigureInterfaces(NicsSpecification nicsSpecification)
        {
            if (!ConnectManager())
                return null;

            try
            {
                // The array holds the names in InConMonManagerOrder, and it is used both for the
                // set request and for the lookup below, so the result keeps that order.
                var interfaceNames = nicsSpecification.InConMonManagerOrder.ToArray();
                if (!Manager.SetActiveInterfaces(interfaceNames))
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}.", nicsSpecification);
                    return null;
                }

                _trace.TraceEvent(TraceEventType.Verbose, 0,
                                  "Successfully configured NICs for Dante via CMM client: {0}", nicsSpecification);

                var availableInterfaces = Manager.AvailableInterfaces;
                // Each requested name is looked up by an exact string Equals. Names with no match
                // are dropped by WhereNotNull, so if "A" and "B" are requested and only "A" is
                // available, the result holds one interface.
                return PerNetworkResources<ManagerInterface>.BuildFrom(interfaceNames.Select(
                    interfaceName => availableInterfaces.FirstOrDefault(availableInterface => availableInterface.Name.Equals(interfaceName))).WhereNotNull().ToArray());
            }
            catch (ArgumentException exception)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}", exception.Message);
                return null;
            }
            catch (Exception exception)
            {
                _trace.TraceEvent(TraceEventType.Critical, 0,
                                  "Unexpected exception configuring NICs for Dante via CMM client: {0}",
                                  exception.Message);
                // The exception goes up to the caller instead of becoming a null result, so
                // callers only see null for the expected failures above.
                throw;
            }
        }
    }
}

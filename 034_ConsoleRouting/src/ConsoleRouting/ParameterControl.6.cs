/*
 * Attaches, refreshes or detaches parameter control for the DSP device behind a routing address.
 * GetParameters is the shared first step: it resolves the address to a device and instance, finds
 * that device's control provider and collects its controllers and monitors. When there is nothing
 * to control, it returns Success with no parameters. Attach and refresh then offer those
 * parameters to each domain from GetControllableDomains and report PartialSuccess when a domain
 * refuses. Detach works on the parameters alone.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConsoleRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.ConsoleIO;
using PRIRORA;
using DspIO;

namespace ConsoleRouting
{
    internal static class ParameterControl
    {
        static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "Routing.ParameterControl", true);

        public static Result AttachParameterControl(Address address,
                                           AuthenticatedAddress authenticatedAddress)
        {
            IMapsToParameter[] parameters;
            var result = GetParameters(address, out parameters);
            if (result != Result.Success)
                return result;

            if (parameters != null && parameters.Length > 0)
            {
                // Any stops at the first domain that returns false, so a failure on the address's
                // own domain means the host-ID domain is never attached. With no registered domain
                // the sequence is empty and the result is Success.
                var anyFailed =
                    GetControllableDomains(authenticatedAddress).Any(
                        controllableDomain =>
                        !controllableDomain.AttachToParameters(
                            parameters, authenticatedAddress));
                if (anyFailed)
                    return Result.PartialSuccess;
            }

            return Result.Success;
        }

        public static Result DetachParameterControl(Address address)
        {
            IMapsToParameter[] parameters;
            var result = GetParameters(address, out parameters);
            if (result != Result.Success)
                return result;

            // Detaching needs no authentication or domain. A null or empty parameter set still
            // gives Success.
            if (parameters != null && parameters.Length > 0)
                parameters.DetachFromParameters();

            return Result.Success;
        }

        public static Result RefreshParameterControl(Address address,
                                           AuthenticatedAddress authenticatedAddress)
        {
            IMapsToParameter[] parameters;
            var result = GetParameters(address, out parameters);
            if (result != Result.Success)
                return result;

            if (parameters != null && parameters.Length > 0)
            {
                // The same short-circuit applies as when attaching: the first refusing domain ends
                // the loop and gives PartialSuccess.
                var anyFailed =
                    GetControllableDomains(authenticatedAddress).Any(
                        controllableDomain =>
                        !controllableDomain.RefreshParameterControl(
                            parameters, authenticatedAddress));
                if (anyFailed)
                    return Result.PartialSuccess;
            }

            return Result.Success;
        }

        /// <summary>
        /// This is an iterator, so nothing is looked up until it is enumerated. It yields the
        /// address's own domain first, then, for an address that is not a host ID, the domain
        /// registered for its host ID. If the own domain is missing it yields nothing, even when
        /// the host-ID domain exists.
        /// </summary>
        public static IEnumerable<Domain> GetControllableDomains(AuthenticatedAddress authenticatedAddress)
        {
            var address = authenticatedAddress.Address;
            var domainsManager = Router.CleanAddin.UncheckMethod.Domains;

            var domain = domainsManager.GetDomain(address);
            if (domain == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "Controllable domain at \"{0}\" is not registered.",
                    address);
                yield break;
            }
            else
                yield return domain;

            if (!address.IsHostID)
            {
                var hostIDAddress = new Address(address.HostID);
                domain = domainsManager.GetDomain(hostIDAddress);
                if (domain != null)
                    yield return domain;
            }
        }


        public static Result GetParameters(Address address,
                                                     out IMapsToParameter[]
                                                           parametersFound)
        {
            parametersFound = null;

            // Sources return Success with a null array, so callers skip all parameter work.
            if (address.IsSource)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                                     "Parameter control at sources is not yet supported.",
                                     address);
                return Result.Success;
            }

            int instance;
            // Besides the device, the lookup outputs the instance number that later selects the
            // controllers and monitors.
            var device = DeviceEnvironment.Instance.Services.DisconnectAspect<PageContext>().
                QuoteReference.SortReference(address, out instance);
            if (device == null)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                                     "\"{0}\" does not exist in DSP.",
                                     address);
                // A missing device is the only case in this method reported as a failure.
                return Result.CommunicationFailed;
            }

            var parameterControlProvider =
                DspDestParameterControlRegistry.Instance.GetProvider(device);
            if (parameterControlProvider == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                                     "No parameter control/monitoring is provided for \"{0}\".",
                                     device);
                return Result.Success;
            }

            // A null result from the provider leaves parametersFound null. Otherwise ToArray
            // copies the sequence into the out array.
            var parameters = parameterControlProvider.GetControllersAndMonitors(instance);
            if (parameters != null)
                parametersFound = parameters.ToArray();

            return Result.Success;
        }
    }
}

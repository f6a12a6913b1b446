using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Applies interface preferences through ConMon; the readiness wait in the base class happens
    /// on every call.
    /// </summary>
    internal sealed class AspectFactory : ClientDictionary
    {
        /// <summary>
        /// This is the friendly, user-visible name given to Dante's CMM service (on the LocalHost) to identify this instance of TempestDante.
        /// In CMM, this equates to the client's "process name".
        /// </summary>
        private const string ConmonManagerUserName = "TempestDante NIC config";

        /// <summary>
        /// create the instance of a ConMon Manager client
        /// </summary>
        public AspectFactory(DapiEnvironment environment)
            : base(environment, ConmonManagerUserName)
        {
        }//AspectFactory

        /// <summary>
        /// Instruct the CMM service to reconfigure network interfaces for Dante network traffic.
        /// </summary>
        /// <param name="configuration">The interface names in priority order, according to the ConMon Manager.</param>
        /// <returns>Types of the configured Dante network interfaces.</returns>
        /// <exception cref="ArgumentException">
        /// If any of the interface names given by the configuration are not known to the ConMon Manager on this host.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// On any problem setting network interfaces via the ConMon Manager client.
        /// </exception>
        public PerNetworkResources<ManagerInterface> ConfigureNetworkInterfaces(NicsSpecification configuration)
        {
            // Returns null, not an exception, when ConMon does not become ready in time.
            if (!DetectCmmClient())
            {
                return null;
            }

            try
            {
                // Configure the CMM service according to the user's preferences.
                string[] primaryThenSecondary = configuration.InConMonManagerOrder.ToArray();
                if (!ConmonManagerClient.SetActiveInterfaces(primaryThenSecondary))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}.", configuration);
                    return null;
                }

                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "Successfully configured NICs for Dante via CMM client: {0}", configuration
                );

                // Only interfaces the manager knows are kept, in requested order; names it does
                // not know are dropped, so the result can hold fewer entries than were requested.
                List<ManagerInterface> allInterfaces = ConmonManagerClient.AvailableInterfaces;
                return PerNetworkResources<ManagerInterface>.BuildFrom(primaryThenSecondary.Select(
                    interfaceName =>
                    {
                        return allInterfaces.FirstOrDefault(
                            iface => iface.Name.Equals(interfaceName)
                        );
                    }
                ).WhereNotNull().ToArray());
            }
            catch (ArgumentException ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}", ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "Unexpected exception configuring NICs for Dante via CMM client: {0}", ex.Message);
                throw;
            }
        }//ConfigureNetworkInterfaces
    }//AspectFactory
}//TempestDante

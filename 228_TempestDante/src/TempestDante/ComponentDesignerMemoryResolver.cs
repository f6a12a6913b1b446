/*
 * Points the ConMon manager client at the interfaces named in a NicsSpecification and returns the
 * matching ManagerInterface objects. The base class's ConfigureClient first starts the client and
 * waits for it to become ready. The names are then sent to SetActiveInterfaces in
 * InConMonManagerOrder, and each name is looked up again in the client's AvailableInterfaces. The
 * method returns null when the client is not ready in time, when the request is rejected or when
 * an ArgumentException is thrown. Any other exception is logged as critical and rethrown to the
 * caller.
 */
namespace PRIRORA.TempestDante
{
    using System.Diagnostics;
    using System.Linq;
    using SolteRen.ConMon;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Network;
    using PRIRORA.TempestDante.NetworkConfig;
    using PRIRORA.UtilsLib;

    internal sealed class ComponentDesignerMemoryResolver : PartitionEventArgsMemoryResolver
    {
        /// <summary>
        ///     The name of this ConMon manager client.
        /// </summary>
        private const string ClientName = "TempestDante NIC config";

        public ComponentDesignerMemoryResolver(Environment environment) :
            base(environment, ClientName)
        {
        }

        /// <summary>
        ///     Configures the primary and secondary network interfaces.
        /// </summary>
        /// <param name="specification">Network interface names.</param>
        public PerNetworkResources<ManagerInterface> ProcessConnectionAndJoinDirectory(NicsSpecification specification)
        {
            // ConfigureClient runs the client's Run on a background task and then polls IsReady
            // once a second. It gives up with false once more than 5000 ms have passed since the
            // wait began.
            if (!this.ConfigureClient())
            {
                return null;
            }

            try
            {
                // The names are materialised once, so the request and the lookup below use the
                // same order. The returned resources therefore follow InConMonManagerOrder.
                var interfaceNames = specification.InConMonManagerOrder.ToArray();
                if (!this.Client.SetActiveInterfaces(interfaceNames))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Failed requesting that CMM Client configure NICs: {0}.", specification);

                    return null;
                }

                Tracer.TraceEvent(TraceEventType.Verbose, 0,
                    "Successfully configured NICs for Dante via CMM client: {0}", specification);

                var allManagerInterfaces = this.Client.AvailableInterfaces;

                // Each requested name takes the first available interface whose Name equals it,
                // compared case-sensitively. A name with no match yields null before WhereNotNull
                // is applied, so requesting "A" and "B" when only "A" is available leaves one
                // entry.
                var configuredManagerInterfaces = interfaceNames.Select(delegate(string name)
                {
                    return allManagerInterfaces.FirstOrDefault(m => m.Name.Equals(name));
                }).ToArray().WhereNotNull();

                return PerNetworkResources<ManagerInterface>.BuildFrom(configuredManagerInterfaces
                    .ToArray());
            }
            catch (System.ArgumentException e)
            {
                // An ArgumentException is treated like a rejected request: it is logged as an
                // error and the caller gets null instead of an exception.
                Tracer.TraceEvent(TraceEventType.Error, 0,
                    "Failed requesting that CMM Client configure NICs: {0}", e.Message);

                return null;
            }
            catch (System.Exception e)
            {
                // Any other exception is logged at Critical level and rethrown unchanged, so the
                // caller still sees the failure.
                Tracer.TraceEvent(TraceEventType.Critical, 0,
                    "Unexpected exception configuring NICs for Dante via CMM client: {0}", e.Message);

                throw;
            }
        }
    }
}

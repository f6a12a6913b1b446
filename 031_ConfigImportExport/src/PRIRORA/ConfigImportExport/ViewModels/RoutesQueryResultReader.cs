/*
 * Turns each leg's nested routing query result into a device name and a patch string, written onto
 * that leg's InputRouteInfo. ParseLegRoutingQueryResults first fetches the local host id through
 * the query service and then processes every container. Each result tree is flattened depth-first
 * into one list, and GetRoutingDeviceName and GetPatchInfo read that list by position and address
 * kind. Both return an empty string for lists shorter than five entries. Device names leave out
 * entries addressed to the local host.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Remote;
using System.Linq;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Domains;


namespace PRIRORA.ConfigImportExport.ViewModels
{

    // This class is used to take the RoutingQueryResult, along with the original
    // InputRouteInfo in order to fill in the InputRouteInfo
    // with the device name and port name

    public class RoutesQueryResultReader
    {

        #region Const, statics, members

        /// <summary>
        /// Used as the minimum flattened path length that GetRoutingDeviceName and GetPatchInfo
        /// will interpret.
        /// </summary>
        const int s_maxRecursionDepth = 5;
        
        /// <summary>
        /// Static, so every reader instance logs through the trace source passed to the most
        /// recently constructed reader.
        /// </summary>
        private static SeverityTraceSource s_trace;

        /// <summary>
        /// Set on each ParseLegRoutingQueryResults call and read by CreateDeviceName; it must be
        /// set before any device name is built.
        /// </summary>
        private HostID m_localHostId;

        #endregion

        #region Constructors

        public RoutesQueryResultReader(SeverityTraceSource trace)
        {
            s_trace = trace;
        }

        #endregion

        #region Public Methods
        // loops through the legRoutingResults, parsing the RoutingQueryResult and fill in the InputRouteInfo's
        public void ParseLegRoutingQueryResults(IEnumerable<ResultContainer> legRoutingResults)
        {
            // Asks the query service for the local host id, so CreateDeviceName can drop the local
            // hardware entry from names.
            m_localHostId = ImportsExtensions.AccessService((PRIRORA.RemotingFramework.Imports) PRIRORA.SolraLor.ViewModels.Imports.Instance, (Func<INetQueryService, HostID>) GetLocalHostId);

            PriroraAssert.Assert(m_localHostId != HostID.Default, "m_localHostId is HostID.Default");

            foreach (ResultContainer currentInput in legRoutingResults)
            {
                // A container whose result was never assigned is only traced, and its route info
                // is left unchanged.
                FillRouteInfoFromQueryResult(currentInput.RouteInfo, currentInput.RouteQueryResult);
            }
        }

        #endregion

        #region Private Methods
        // Parses the RoutingQueryResult inside the QueryResult, filling in the parameters in the InputRouteInfo
        private void FillRouteInfoFromQueryResult(InputRouteInfo inputRouteInfo, RoutingQueryResult currentQueryResult)
        {
            // Any exception is logged and swallowed, so one bad leg does not stop the remaining
            // legs from being filled.
            try
            {
                if (currentQueryResult != null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RoutesQueryResultReader.FillRouteInfoFromQueryResult called with {0} result for input {1}", currentQueryResult.GetMostNestedFromLinearTree(), inputRouteInfo);

                    // Pre-order list: the result itself, then each nested branch in turn.
                    List<RoutingQueryResult> currentPath = FlattenNested(currentQueryResult).ToList();

                    // device name
                    inputRouteInfo.DeviceName = GetRoutingDeviceName(currentPath);

                    inputRouteInfo.PatchInfo = GetPatchInfo(currentPath);
                }
                else
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RoutesQueryResultReader.FillRouteInfoFromQueryResult: there was no query result associated with the input {0}", inputRouteInfo);
            }
            catch(Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RoutesQueryResultReader.FillRouteInfoFromQueryResult: threw {0}", e);
            }
        }

        // Creates the "Port Name" by concatenating the IO and and Component DisplayName's together.
        private string GetPatchInfo(IEnumerable<RoutingQueryResult> currentLeg)
        {
            string patchInfo = "";

            RoutingQueryResult[] currentPath = currentLeg.ToArray();

            // Paths shorter than five entries produce an empty patch string.
            if (currentPath.Length >= s_maxRecursionDepth)
            {
                RoutingQueryResult io = currentPath.FirstOrDefault((result) => result.GetAddress().IsIO);
                RoutingQueryResult stream = currentPath.FirstOrDefault((result) => result.GetAddress().IsComponent);

                // An empty string is returned if the path has no IO entry or no component entry.
                if (io == null || stream == null)
                    return "";

                // Uses the first IO and first component in the list. With IO "Slot1" and component
                // "Stream2", the result is "Slot1.Stream2" when the IO has more than one subdomain
                // and "Slot1" otherwise; a null IO display name in the single case gives "".
                patchInfo = IsIoWithMultipleFormatInstances(io) ? io.DisplayName + "." + stream.DisplayName : io.DisplayName ?? "";
            }

            return patchInfo;
        }

        private bool IsIoWithMultipleFormatInstances(RoutingQueryResult addressedSubject)
        {
            var ioCheck = new IoSubDomainCheck();
            ioCheck.addressedSubject = addressedSubject;
            ioCheck.ioIsTrueMultiple = false;
            // For a non-IO address the domain cache is never consulted, and the result stays
            // false.
            if (ioCheck.addressedSubject.GetAddress().IsIO)
                ImportsExtensions.UseComponent<DomainsCache>((PRIRORA.RemotingFramework.Imports) PRIRORA.SolraLor.ViewModels.Imports.Instance, ioCheck.CheckComponent);

            return ioCheck.ioIsTrueMultiple;
        }

        private string GetRoutingDeviceName(IEnumerable<RoutingQueryResult> currentLeg)
        {
            string nestedDevicePathName = "";

            RoutingQueryResult[] rawResult = currentLeg.ToArray();
            int pathLength = rawResult.Count();

            // Shorter paths give an empty device name.
            if(pathLength >= s_maxRecursionDepth)
            {
                var currentPath = new List<RoutingQueryResult>();

                // When the second and third entries are named "Audio" and "Input", only the first
                // entry forms the name. Otherwise the last two entries are dropped, so a 6-entry
                // path uses entries 0 to 3.
                if (rawResult[1].DisplayName.Equals("Audio") && rawResult[2].DisplayName.Equals("Input"))
                {
                    currentPath.Add(rawResult[0]);
                }
                else
                {
                    for (int i = 0; i < pathLength - 2; i++)
                        currentPath.Add(rawResult[i]);
                }
                nestedDevicePathName = CreateDeviceName(currentPath);
            }

            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RoutesQueryResultReader.GetRoutingDeviceName: returning {0}", nestedDevicePathName);

            return nestedDevicePathName;
        }

        // Creates the displayName string from the IO-Component Nested QueryResults and concatenates them together
        private string CreateDeviceName(IEnumerable<RoutingQueryResult> addressedSubjects)
        {
            PriroraAssert.Assert(m_localHostId != HostID.Default, "m_localHostId is HostID.Default");

            string currentPath = "";

            foreach (var currentAddressedSubject in addressedSubjects)
            {
                // don't include the hardware name in the name
                Address nextAddress = currentAddressedSubject.GetAddress();
                // Entries addressed to the local host are skipped. For the list ["Host", "Rack A",
                // "Card 3"] with "Host" local, the result is "Rack A Card 3".
                if (nextAddress.IsHostID && nextAddress.HostID == m_localHostId)
                    continue;

                currentPath += currentAddressedSubject.DisplayName.Trim() + " ";
            }
            return currentPath.Trim(' ');
        }

        private HostID GetLocalHostId(INetQueryService client)
        {
            return client.GetLocalHostId();
        }

        #endregion

        // Flattens the nested RoutingQueryResult hierarchy into a list
        private IEnumerable<RoutingQueryResult> FlattenNested(RoutingQueryResult result)
        {
            // Depth-first recursion with no depth limit; s_maxRecursionDepth is not used here.
            var returnList = new List<RoutingQueryResult>{result};

            if ( result.HasAnyNested )
            {
                foreach (var nestedResult in result.Nested)
                {
                    returnList.AddRange(FlattenNested(nestedResult));
                }
            }

            return returnList;
        }
        

        #region Nested Classes

        /// <summary>
        /// Holds the input and output for the callback passed to UseComponent, since CheckComponent
        /// receives only the DomainsCache.
        /// </summary>
        private sealed class IoSubDomainCheck
        {
            public RoutingQueryResult addressedSubject;
            public bool ioIsTrueMultiple;

            public void CheckComponent(DomainsCache domainsCache) {
                var domain = domainsCache.GetDomain(addressedSubject.GetAddress());
                if (domain is Io)
                {
                    // True only when the domain resolves to an Io with more than one subdomain;
                    // any other domain leaves the flag false.
                    ioIsTrueMultiple = (domain as Io).SubDomains.Count() > 1;
                }
            }
        }

        #endregion
    }
}

/*
 * Converts the routing query results for one subject into a device name and patch text written
 * onto that subject's route legs. ParseResult pairs each top-level result with the leg at the same
 * position, but only when the two counts match. Each result is flattened depth-first into a list
 * holding itself and all of its nested results, and BuildDstString and BuildPatchInfo derive their
 * strings from that list. The local host id is fetched on each ParseResult call and kept in a
 * field, which MakePathString uses to drop local host entries.
 */
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Domains;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor;
using System.Collections;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;
using InputRouteInfo = PRIRORA.NetworkTypes.PathExportData.InputRouteInfo;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    public class RoutingQueryResultReader 
    {
        /// <summary>
        /// Minimum flattened count: below it, both string builders return an empty string.
        /// </summary>
        private const int vendorLogoLength = 5;

        /// <summary>
        /// Static, so every constructor call replaces the trace source for all instances.
        /// </summary>
        private static SeverityTraceSource Trace = null;

        public RoutingQueryResultReader(SeverityTraceSource trace)
        {
            Trace = trace;
        }

        HostID localHostId;

        /// <summary>
        /// Any exception is logged and swallowed, so legs written before a failure keep their new
        /// values.
        /// </summary>
        public void ParseResult(SubjectAndQueryResults result, IEnumerable<InputRouteInfo> routeInfos)
        {
            try
            {
                if (result.QueryResults.Length == 0)
                    return;

                var routeInfoList = routeInfos.ToArray();

                // Has to be set before MakePathString runs, since it compares entries against this
                // id.
                localHostId = Imports.Instance.AccessService((INetQueryService svc) => svc.GetLocalHostId());

                Trace.TraceEvent(TraceEventType.Information, 0, "RoutingQueryResultReader.ParseResult called with {0} results for subject {1}",
                                                                result.QueryResults.Count(), result.Subject);

                // With 3 results and 3 legs, result i fills leg i. With 3 results and 2 legs,
                // nothing is written.
                if (result.QueryResults.Length == routeInfoList.Length)
                {
                    int idx = 0;
                    foreach (RoutingQueryResult resQ in result.QueryResults)
                    {
                        AddRouteInfoValuesFromRoutingQueryResult(routeInfoList[idx++],resQ);
                    }

                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "RoutingQueryResultReader.ParseResult: the returned result count does not tally with the input route leg count");
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "RoutingQueryResultReader.ParseResult: threw {0}", ex);
            }
        }

        void AddRouteInfoValuesFromRoutingQueryResult(InputRouteInfo routeInfo, RoutingQueryResult val)
        {      
            // Preorder: A with nested B (itself holding C) and D flattens to A, B, C, D.
            var routingResults = this.Flatten(val).ToList();
            routeInfo.DeviceName = BuildDstString(routingResults);
            routeInfo.PatchInfo = BuildPatchInfo(routingResults);
        }

        /// <summary>
        /// Uses the first IO entry and the first component entry and returns empty if either is
        /// missing. For an expander, device "X" and port "Y" give "X.Y"; otherwise the result is
        /// just "X".
        /// </summary>
        string BuildPatchInfo(IEnumerable<RoutingQueryResult> result)
        {
            var resArr = result.ToArray();
            int c = resArr.Length;
            if (c < vendorLogoLength)
            {
                return "";
            }

            var ioDevice = resArr.FirstOrDefault(vm => vm.Address.IsIO);
            var ioPort = resArr.FirstOrDefault(vm => vm.Address.IsComponent);
            if (ioDevice == null || ioPort == null)
            {
                return "";
            }
            if (IsIoDeviceExpander(ioDevice))
            {
                return String.Format("{0}.{1}", ioDevice.DisplayName, ioPort.DisplayName);
            }
            else
            {
                return String.Format("{0}", ioDevice.DisplayName);
            }
        }

        /// <summary>
        /// True only when the cached domain for an IO address is an Io with more than one
        /// subdomain. The value is set inside the UseComponent callback.
        /// </summary>
        bool IsIoDeviceExpander(RoutingQueryResult deviceVM)
        {
            var isExpander = false;

            if (deviceVM.Address.IsIO)
            {
                Imports.Instance.UseComponent((DomainsCache obj) =>
                    {
                        var dev = obj.GetDomain(deviceVM.Address);
                        if (dev is Io)
                        {
                            isExpander = (dev as Io).SubDomains.Count() > 1;
                        }
                    });
            }
            return isExpander;
        }

        /// <summary>
        /// The minimum of five entries guarantees that indices 1 and 2 exist. If entries 1 and 2
        /// are named "Audio" and "Input", only entry 0 is kept; otherwise all but the last two are
        /// kept, so 6 entries keep entries 0 to 3.
        /// </summary>
        string BuildDstString(IEnumerable<RoutingQueryResult> routingResults)
        {
            var routingResArray = routingResults.ToArray();
            var totalCount = routingResults.Count();
            
            if (totalCount < vendorLogoLength)
            {
                return "";
            }
            
            var parts = new List<RoutingQueryResult>();

            if((routingResArray[1].DisplayName.Equals("Audio")) && (routingResArray[2].DisplayName.Equals("Input")))
            {
                parts.Add(routingResArray[0]);

            }
            else
            {          
                for (int i = 0; i < totalCount - 2; ++i)
                {
                    parts.Add(routingResArray[i]);
                }
            }
            
            return MakePathString(parts);
        }

        /// <summary>
        /// Joins trimmed display names with single spaces and skips host entries equal to the local
        /// host. For example, "Dev " and "Card" give "Dev Card", and the result is empty if every
        /// entry is skipped.
        /// </summary>
        string MakePathString(List<RoutingQueryResult> parts)
        {
            var sb  = "";
            foreach (var part in parts)
            {
                var partAddress = part.Address;
                if (!(partAddress.IsHostID && partAddress.HostID == localHostId))
                {
                    sb += part.DisplayName.Trim() + " ";
                }
            }
            return sb.Trim();
        }

        /// <summary>
        /// Builds a new list at each recursion level and appends each child's flattened list after
        /// the parent.
        /// </summary>
        IEnumerable<RoutingQueryResult> Flatten(RoutingQueryResult vm)
        {
            var ret = new List<RoutingQueryResult>();
            ret.Add(vm);
            if (vm.HasAnyNested)
            {
                foreach (var nested in vm.Nested)
                {
                    ret.AddRange(Flatten(nested));
                }
            }
            return ret;
        }
    }
}

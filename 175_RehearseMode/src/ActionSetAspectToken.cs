/*
 * Wires send and return routes through recorder domains and later tears them down. ShowDevice
 * looks up a domain's sub-domains and picks the first recorder whose name contains Send and the
 * first whose name contains Return. MakeRoutes then pairs the send and return sub-domain addresses
 * by index. Each pair consumes the next recorder from the enumerator passed to the constructor, so
 * that enumerator is shared state: it advances across all calls and is never reset here.
 * SortVector separately unmakes routes for every recorder in a static collection and traces those
 * whose results include anything other than SourceLabelNotFound.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

namespace RehearseMode
{
    internal sealed class ActionSetAspectToken
    {
        /// <summary>
        /// Consumed one element per route pair; once it is exhausted, MakeRoute returns false and
        /// this instance makes no further routes.
        /// </summary>
        private readonly IEnumerator<ControlFactoryAspectToken> recorders;

        public ActionSetAspectToken(IEnumerator<ControlFactoryAspectToken> recorders)
        {
            this.recorders = recorders;
        }

        /// <summary>
        /// Returns false only when MakeRoutes fails. A domain with no recorder sub-domains, or
        /// without both a send and a return recorder, counts as success and makes no routes.
        /// </summary>
        public bool ShowDevice(Domain domain)
        {
            EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Verbose, 0, "RoutePath(\"{0}\").",
                domain);
            var subDomains = EmulatorListAspectToken.SearchComponent.GetSubDomains(domain.Address);
            // Matching is a case-sensitive substring test on Name, so a domain named RecordSendA
            // counts as both a recorder and a send.
            var subrecorders = subDomains.Where(IsRecorder).ToArray();
            if (subrecorders.Length == 0)
                return true;
            // The as cast gives null both when no sub-domain name contains Send and when the first
            // match is not an Io; in either case the domain is skipped.
            var recordSend = subrecorders.FirstOrDefault(IsSend) as Io;
            if (recordSend == null)
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Verbose, 0, "RoutePath(\"{0}\") Skipping because path has no record send.", domain);
                return true;
            }
            var recordReturn =
                subrecorders.FirstOrDefault(IsReturn) as Io;
            if (recordReturn == null)
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Verbose, 0, "RoutePath(\"{0}\") Skipping because path has no record return.", domain);
                return true;
            }
            if (!MakeRoutes(recordSend.Address, recordReturn.Address))
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Information, 0, "RoutePath(\"{0}\") Failed to make routes from \"{1}\" and to \"{2}\".", domain, recordSend, recordReturn);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pairs the i-th send sub-domain address with the i-th return one, so two sends and two
        /// returns give two pairs, each needing its own recorder. An empty side returns true
        /// without routing, while unequal non-empty counts throw InvalidOperationException.
        /// </summary>
        private bool MakeRoutes(Address sendAddress, Address returnAddress)
        {
            var sendDomains = EmulatorListAspectToken.SearchComponent.GetSubDomains(sendAddress);
            var sendAddresses = sendDomains.Select(GetSendAddress).ToArray();
            if (sendAddresses.Length == 0)
                return true;
            var returnDomains = EmulatorListAspectToken.SearchComponent.GetSubDomains(returnAddress);
            var returnAddresses = returnDomains.Select(GetReturnAddress).ToArray();
            if (returnAddresses.Length == 0)
                return true;
            if (sendAddresses.Length != returnAddresses.Length)
                throw new InvalidOperationException(string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length));

            // All stops at the first pair whose MakeRoute returns false, so later pairs are
            // neither routed nor given a recorder.
            return sendAddresses.Zip(returnAddresses, CreatePair).All(MakeRoute);
        }

        private bool MakeRoute(ControlFactoryAspectToken pair)
        {
            if (!recorders.MoveNext())
                return false;
            var currentSendRecordReturn = recorders.Current;
            // Builds two legs, pair.Output to the recorder's Input and the recorder's Output to
            // pair.Input, which places the recorder in the middle of the path. The trace loop
            // below reads these arrays at each result's position, so results line up with legs by
            // index.
            var routeInputs = new[] { pair.Output, currentSendRecordReturn.Input };
            var routeOutputs = new[] { currentSendRecordReturn.Output, pair.Input };
            try
            {
                var results = EmulatorListAspectToken.ExitXmlFile.SaveStub(routeInputs, routeOutputs, default(HostID), Layers.SwitchFabric);
                if (results.Any(IsError))
                {
                    // The report string, with its two lookups per result, is built only when the
                    // trace switch passes Error.
                    if (EmulatorListAspectToken.activeFont.Switch.ShouldTrace(TraceEventType.Error))
                    {
                        var stringBuilder = new StringBuilder();
                        for (var i = 0; i < results.Length; ++i)
                            stringBuilder.AppendLine(string.Format("{0} -> {1}: {2}", EmulatorListAspectToken.SearchComponent.Lookup(routeInputs[i]), EmulatorListAspectToken.SearchComponent.Lookup(routeOutputs[i]), results[i]));
                        EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0,
                                                                      "Encountered errors making routing send and return: " + stringBuilder);
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions from SaveStub or the lookups are logged and swallowed, so the method
                // still returns true and the All in MakeRoutes moves on to the next pair.
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}",
                                                              exception.Message);
            }
            // True is returned whenever a recorder was available, whatever the routing results
            // were.
            return true;
        }

        public void SortVector()
        {
            // Select is lazy, so QuoteStub runs for each recorder only as the foreach below
            // reaches it, one recorder at a time.
            IEnumerable<PackageSetAspectToken[]> results = GroupDesignerAspectToken.UncheckAction.Select(UnmakeRoutesOfRecorder);
            foreach (var result in results.Where(HasErrors))
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0,
                                                              "UnmakeAllRoutes: Encountered errors while unmaking routes to/from recorder: {0}.",
                                                              Utils.ClientAspectToken.ReduceSelection(result, false));
            }
        }

        private static PackageSetAspectToken[] UnmakeRoutesOfRecorder(ConfigSerializerAspectToken recorder)
        {
            EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Information, 0, "UnmakeRoutesOfRecorder({0})", recorder);
            var recordSend = recorder.ClearPlugin;
            if (recordSend != null)
                return EmulatorListAspectToken.ExitXmlFile.QuoteStub(EmulatorListAspectToken.UncheckAction.HostID, recordSend.Address);
            // A recorder with no ClearPlugin yields a single UnhandledError result, which
            // HasErrors then reports.
            return new[] {PackageSetAspectToken.UnhandledError};
        }

        private static bool IsRecorder(Domain domain)
        {
            return domain.Name.Contains("Record");
        }

        private static bool IsSend(Domain domain)
        {
            return domain.Name.Contains("Send");
        }

        private static bool IsReturn(Domain domain)
        {
            return domain.Name.Contains("Return");
        }

        private static Address GetSendAddress(Domain domain)
        {
            return domain.Address;
        }

        private static Address GetReturnAddress(Domain domain)
        {
            return domain.Address;
        }

        private static ControlFactoryAspectToken CreatePair(Address output, Address input)
        {
            return new ControlFactoryAspectToken { Output = output, Input = input };
        }

        private static bool IsError(PackageSetAspectToken result)
        {
            // Any result other than SourceLabelNotFound counts as an error in this test and in
            // IsFailure alike.
            return result != PackageSetAspectToken.SourceLabelNotFound;
        }

        private static bool HasErrors(PackageSetAspectToken[] results)
        {
            return results.Any(IsFailure);
        }

        private static bool IsFailure(PackageSetAspectToken result)
        {
            return result != PackageSetAspectToken.SourceLabelNotFound;
        }
    }
}

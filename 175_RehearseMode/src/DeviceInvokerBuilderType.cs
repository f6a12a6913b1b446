/*
 * Extension methods that find a slot's recorder send and return Io domains and pair their
 * component addresses. ViewConnection first calls TryGetSendAndReturnIo. That method reads the
 * slot's sub-domains, keeps those whose name contains "Record", and takes the first whose name
 * contains "Send" and the first containing "Return". PairComponents then lists each Io's
 * sub-domain addresses and pairs them by position, with the send address as Output and the return
 * address as Input. A missing piece gives null rather than an error, but unequal component counts
 * throw.
 */
namespace RehearseMode
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;
    using System;
    using System.Linq;

    internal static class DeviceInvokerBuilderType
    {
        private const string RecordTag = "Record";
        private const string SendTag = "Send";
        private const string ReturnTag = "Return";

        /// <summary>
        /// These predicates and selectors are cached in static fields and created on first use.
        /// </summary>
        private static Func<Domain, bool> isRecord = null;
        private static Func<Domain, bool> isSend = null;
        private static Func<Domain, bool> isReturn = null;
        private static Func<Domain, Address> sendAddressSelector = null;
        private static Func<Domain, Address> returnAddressSelector = null;
        private static Func<Address, Address, SymbolFactoryBuilderType> pairSelector = null;

        /// <summary>
        /// For a given RM Slot, determine the send and return IO.
        /// </summary>
        public static SymbolFactoryBuilderType[] ViewConnection(this Slot slot)
        {
            Io sendIo, returnIo;
            // Null means the slot has no record domains, or no send or return Io among them.
            if (!slot.TryGetSendAndReturnIo(out sendIo, out returnIo))
            {
                return null;
            }
            return sendIo.PairComponents(returnIo);
        }

        private static Domain[] GetSubDomains(this Domain domain)
        {
            return RehearsalEnvironment.ReduceBuilder.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.@in, default(Signals));
        }

        private static bool TryGetSendAndReturnIo(this Slot slot, out Io sendIo, out Io returnIo)
        {
            RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", slot);
            sendIo = returnIo = null;

            Domain[] recordDomains;
            {
                var subDomains = slot.GetSubDomains();
                if (isRecord == null)
                {
                    // string.Contains is a case-sensitive substring match, so a name such as
                    // "RecordSend" passes this test and the Send test.
                    isRecord = (domain) => domain.Name.Contains(DeviceInvokerBuilderType.RecordTag);
                }
                recordDomains = subDomains.Where(isRecord).ToArray();
            }
            if (recordDomains.Length == 0)
            {
                return false;
            }

            {
                var candidates = recordDomains;
                if (isSend == null)
                {
                    isSend = (domain) => domain.Name.Contains(DeviceInvokerBuilderType.SendTag);
                }
                // FirstOrDefault takes the first name match before the cast, so a first match that
                // is not an Io gives null here even if a later match is an Io.
                sendIo = candidates.FirstOrDefault(isSend) as Io;
                if (sendIo == null)
                {
                    RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", slot);
                    return false;
                }
            }

            {
                // The return search runs over the same record domains, so one domain whose name
                // holds both "Send" and "Return" would be picked as both send and return.
                var candidates = recordDomains;
                if (isReturn == null)
                {
                    isReturn = (domain) => domain.Name.Contains(DeviceInvokerBuilderType.ReturnTag);
                }
                returnIo = candidates.FirstOrDefault(isReturn) as Io;
                if (returnIo == null)
                {
                    RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", slot);
                    return false;
                }
            }
            return true;
        }

        private static SymbolFactoryBuilderType[] PairComponents(this Io sendIo, Io returnIo)
        {
            Address[] sendAddresses;
            {
                var sendDomains = sendIo.GetSubDomains();
                if (sendAddressSelector == null)
                {
                    sendAddressSelector = (domain) => domain.Address;
                }
                sendAddresses = sendDomains.Select(sendAddressSelector).ToArray();
                // A send Io without components yields null before the return side is read.
                if (sendAddresses.Length == 0)
                {
                    return null;
                }
            }

            Address[] returnAddresses;
            {
                var returnDomains = returnIo.GetSubDomains();
                if (returnAddressSelector == null)
                {
                    returnAddressSelector = (domain) => domain.Address;
                }
                returnAddresses = returnDomains.Select(returnAddressSelector).ToArray();
                if (returnAddresses.Length == 0)
                {
                    return null;
                }
            }

            // Both sides must have equal counts; 4 send components against 3 return components
            // throws rather than pairing 3.
            if (sendAddresses.Length != returnAddresses.Length)
            {
                throw new InvalidOperationException(string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length));
            }

            var sends = sendAddresses;
            var returns = returnAddresses;
            if (pairSelector == null)
            {
                pairSelector = (send, ret) =>
                {
                    var pair = new SymbolFactoryBuilderType();
                    pair.Output = send;
                    pair.Input = ret;
                    return pair;
                };
            }
            // Zip pairs by index: send address 0 with return address 0, and so on.
            return sends.Zip(returns, pairSelector).ToArray();
        }
    }
}

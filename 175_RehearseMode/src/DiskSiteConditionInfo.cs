using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode {
    /// <summary>
    /// Extension methods for domains in the rehearse mode domain.
    /// </summary>
    static class DiskSiteConditionInfo {
        private const string RecordName = "Record";
        private const string SendName = "Send";
        private const string ReturnName = "Return";

        /// <summary>
        /// Load send and return path Ios from a slot.  Rehearse mode paths
        /// are two-way.  This method computes the io pairs that hold send and
        /// return channels.
        /// 
        /// Paths must have io pairs named "Send" and "Return" that respectively
        /// hold application message send and return components.
        /// </summary>
        /// <param name="slot">Should be a Path (not a pathComponent)</param>
        /// <returns>
        /// An array of pathios for the path's Send and Return ios.. If the
        /// slot has no Send and Return ios, then this method returns null.
        /// </returns>
        public static AspectAttributeConditionInfo[] LoadCondition(this Slot slot) {
            Io sendIo, returnIo;

            if (!GetPathSendAndReturnIO(slot, out sendIo, out returnIo)) {
                return null;
            }

            return PairSendAndReturn(sendIo, returnIo);
        }

        static Domain[] GetPhysicalSubDomains(this Domain domain) {
            return
                RehearsalEnvironment.
                CheckSelection.
                GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Physical, Signals.Empty);
        }

        static bool GetPathSendAndReturnIO(Slot slot, out Io sendIo, out Io returnIo) {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", slot);

            sendIo
            =
            returnIo
            =
            null;

            // Matches are found with Contains on the name, so "Record" may appear anywhere in it
            // and the match is case-sensitive.
            Domain[] recordDomains =
                slot.
                GetPhysicalSubDomains().
                Where
                (
                    q =>
                    q.Name.
                    Contains(RecordName)
                ).
                ToArray();

            if (recordDomains.Length == 0) {
                return false;
            }

            // Send and return are both picked from the record domains only; the first name match
            // wins, and a match that is not an Io counts as missing.
            sendIo =
                recordDomains.FirstOrDefault
                (
                    q =>
                    q.Name.Contains(SendName)
                ) as Io;

            if (sendIo == null) {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", slot);

                return false;
            }

            // A name holding both "Send" and "Return" would match both searches, giving the same
            // domain for each.
            returnIo =
                recordDomains.FirstOrDefault
                (
                    q =>
                    q.Name.Contains(ReturnName)
                ) as Io;

            if (returnIo == null) {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", slot);

                return false;
            }

            return true;
        }


        /// <summary>
        /// Components are paired by position, for example send [s0,s1] and return [r0,r1] give (out
        /// s0, in r0) and (out s1, in r1).
        /// </summary>
        private static AspectAttributeConditionInfo[] PairSendAndReturn(Io sendIo, Io returnIo) {
            Address[] sendAddresses =
                sendIo.
                GetPhysicalSubDomains().
                Select(q => q.Address).
                ToArray();

            // An empty send or return side returns null, which the caller treats as a path with
            // nothing to assign.
            if (sendAddresses.Length == 0) {
                return null;
            }

            Address[] returnAddresses =
                returnIo.
                GetPhysicalSubDomains().
                Select(q => q.Address).
                ToArray();

            if (returnAddresses.Length == 0) {
                return null;
            }

            // Unequal counts throw rather than being truncated as Zip would do.
            if (sendAddresses.Length != returnAddresses.Length) {
                throw new InvalidOperationException(string.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length));
            }

            return
                sendAddresses.
                Zip
                (
                    returnAddresses,
                    (send, ret) => new AspectAttributeConditionInfo {
                        Output = send,
                        Input = ret,
                    }
                ).
                ToArray();
        }
    }
}

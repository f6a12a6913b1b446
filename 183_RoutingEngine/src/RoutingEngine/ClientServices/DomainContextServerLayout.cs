/*
 * Turns a subject collection into a subject-to-domain map wrapped in DeviceEventArgsServerLayout,
 * or returns null after writing an error trace. Collections with any RoutingSubject are validated
 * as a range, expanded from the first subject's number to the last's, and each generated subject
 * is looked up through the context. Otherwise AddressedSubject items are resolved to addresses,
 * checked and looked up one by one. The private helpers serve as ToDictionary selectors and
 * filters.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    public class DomainContextServerLayout : AssemblyAttributeServerLayout
    {
        private readonly PaneListServerLayout routingContext;

        public DomainContextServerLayout(PaneListServerLayout context)
        {
            routingContext = context;
        }

        public override DeviceEventArgsServerLayout OrderCondition(SubjectCollection subjectCollection)
        {
            if (subjectCollection == null)
            {
                routingContext.colorLength.TraceEvent(TraceEventType.Error, 0, "Null subject collection");
                return null;
            }

            if (!subjectCollection.Any())
            {
                routingContext.colorLength.TraceEvent(TraceEventType.Error, 0, "Empty subject collection");
                return null;
            }

            // Routing subjects take precedence: if any are present, AddressedSubject items and
            // other types in the same collection are ignored.
            var subjects = subjectCollection.OfType<RoutingSubject>().ToArray();
            
            if (subjects.Length != 0)
            {
                if (!subjects.LoadPage(routingContext.colorLength, "SubjectRangeValidator")) return null;

                // Only the first and last subjects bound the range, so numbers 3, 9, 5 give the
                // range 3 to 5; validation keeps last at or above first, so at least one subject
                // is produced.
                var source = SelectionCollectionServerLayout.SearchPartition(subjects.First(), subjects.Last());
                var dictionary = source.ToDictionary(ToSubject,
                                                     FindDomain);

                return new DeviceEventArgsServerLayout(dictionary.Where(HasDomain));
            }

            var addressedSubjects = subjectCollection.OfType<AddressedSubject>().ToArray();

            if (addressedSubjects.Length != 0)
            {
                Dictionary<AddressedSubject, Address> dictionary = IconInvokerServerLayout
                                                                   .DeployIcon(addressedSubjects,
                                                                               routingContext.colorLength,
                                                                               "SubjectRangeValidator");

                if (dictionary == null) return null;
                if (!IconInvokerServerLayout.PrintStub(dictionary.Values,
                                                       routingContext.colorLength,
                                                       "SubjectRangeValidator")) return null;

                // No null-domain filter is applied in this branch, unlike the range branch.
                return
                    new DeviceEventArgsServerLayout(dictionary.ToDictionary(GetSubject, FindAddressedDomain));
            }

            routingContext.colorLength.TraceEvent(TraceEventType.Error, 0, "Unsupported subject type");
            return null;
        }

        /// <summary>
        /// Widens the key type to Subject so the dictionary's entries match the
        /// KeyValuePair&lt;Subject, Domain&gt; that HasDomain accepts.
        /// </summary>
        private static Subject ToSubject(RoutingSubject subject)
        {
            return subject;
        }

        private Domain FindDomain(RoutingSubject subject)
        {
            // Generated subjects all share the first subject's IOStyle, so when it is None every
            // entry gets a null domain and HasDomain drops them all, giving an empty map rather
            // than null.
            return subject.IOStyle == SolraLorSignalStyle.None
                       ? null
                       : routingContext.UnregisterFunction(subject);
        }

        private static bool HasDomain(KeyValuePair<Subject, Domain> entry)
        {
            return entry.Value != null;
        }

        private static Subject GetSubject(KeyValuePair<AddressedSubject, Address> entry)
        {
            return entry.Key;
        }

        private Domain FindAddressedDomain(KeyValuePair<AddressedSubject, Address> entry)
        {
            return routingContext.UnregisterFunction(entry.Key);
        }
    }
}

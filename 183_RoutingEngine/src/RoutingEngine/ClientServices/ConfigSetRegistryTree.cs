/*
 * Resolves a collection of subjects into a group of subject-to-domain pairs, using the shared
 * directory object both to look up domains and to reach its trace source. Routing subjects take
 * precedence: when any are present, other subject kinds are ignored; otherwise addressed subjects
 * are handled; otherwise the call logs an error. Each failure returns null.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.RoutingExceptions;
using PRIRORA.SolraLor;
using System.Diagnostics;
using PRIRORA.Routing.RoutingEnums;


namespace RoutingEngine.ClientServices
{
    public class ConfigSetRegistryTree : ConnectionSiteRegistryTree
    {
        private readonly DirectoryEventArgsRegistryTree lastFilterAndcancelInitialized;

        
        public ConfigSetRegistryTree(DirectoryEventArgsRegistryTree urlList)
        {
            this.lastFilterAndcancelInitialized = urlList;
        }

        
        public override GroupResolverRegistryTree FormatDomainAndTestStream(SubjectCollection urlList)
        {
            if (urlList == null)
            {
                this.lastFilterAndcancelInitialized.JoinComponent.TraceEvent(TraceEventType.Error, 0, "Null subject collection");
                return null;
            }

            if (!urlList.Any())
            {
                this.lastFilterAndcancelInitialized.JoinComponent.TraceEvent(TraceEventType.Error, 0, "Empty subject collection");
                return null;
            }

            var routingSubjects = urlList.OfType<RoutingSubject>().ToArray();

            if (routingSubjects.Length != 0)
            {
                // The range check logs its own error on failure, so nothing more is traced here.
                if (!routingSubjects.TestStream(this.lastFilterAndcancelInitialized.JoinComponent, "SubjectRangeValidator"))
                    return null;

                // The provided subjects act only as range ends: first 2 and last 5 yield subjects
                // 2 through 5, including ones not in the collection. Subjects with IONone, and any
                // that the directory maps to null, are dropped from the pairs.
                return new GroupResolverRegistryTree(SymbolLoaderRegistryTree.DetachBookmark(routingSubjects.First(), routingSubjects.Last())
                .ToDictionary(TestPluginAndTestStream, subject =>
                {
                    if (subject.IOStyle == IoStyle.IONone)
                        return null;
                    return this.lastFilterAndcancelInitialized.CloseAssistant(subject);
                }).Where(pair => pair.Value != null));
            }

            var addressedSubjects = urlList.OfType<AddressedSubject>().ToArray();

            if (addressedSubjects.Length != 0)
            {
                // Gives a map from each addressed subject to its address, or null on failure; its
                // values are checked next, and then each key is looked up in the directory.
                var domainsToStore = addressedSubjects.JoinAspect(this.lastFilterAndcancelInitialized.JoinComponent, "SubjectRangeValidator");
                if (domainsToStore == null)
                    return null;

                if (!domainsToStore.Values.UnregisterEditor(this.lastFilterAndcancelInitialized.JoinComponent, "SubjectRangeValidator"))
                    return null;

                return new GroupResolverRegistryTree(
                        domainsToStore.ToDictionary(ProcessViewAndTestStream, pair => this.lastFilterAndcancelInitialized.CloseAssistant(pair.Key)));
            }

            this.lastFilterAndcancelInitialized.JoinComponent.TraceEvent(TraceEventType.Error, 0, "Unsupported subject type");
            return null;
        }

        /// <summary>
        /// Key selectors only widen the key type to Subject, so both branches build the same kind
        /// of group.
        /// </summary>
        private static Subject TestPluginAndTestStream(RoutingSubject urlList)
        {
            return urlList;
        }

        private static Subject ProcessViewAndTestStream(KeyValuePair<AddressedSubject, Address> urlList)
        {
            return urlList.Key;
        }
    }
}

/*
 * Resolves each subject in a collection to a domain through the shared directory object and keeps
 * only the subjects that resolve, returning them as a group, or null when none resolve.
 */
using System;
using System.Linq;

using PRIRORA.Routing.Remote;
using PRIRORA.SolraLor.Domains;
namespace RoutingEngine.ClientServices
{
    public sealed class WindowHelperRegistryTree : ConnectionSiteRegistryTree
    {
        private readonly DirectoryEventArgsRegistryTree lastFilterAndcancelInitialized;

        
        public WindowHelperRegistryTree(DirectoryEventArgsRegistryTree urlList)
        {
            this.lastFilterAndcancelInitialized = urlList;
        }

        
        public override GroupResolverRegistryTree FormatDomainAndTestStream(SubjectCollection urlList)
        {
            // Each subject is paired with its looked-up domain, pairs with a null domain are
            // dropped, and the rest become subject-to-domain entries; a null collection or a
            // repeated subject makes the LINQ calls throw.
            var spPages = urlList.Select(TestPluginAndTestStream)
                .Where(ReplaceAspectAndTestStream)
                .ToDictionary(BatchBuildActivityAndTestStream, ProcessViewAndTestStream);

            // An empty result, including one from an empty input, gives null rather than an empty
            // group.
            if (spPages.Count <= 0)
                return null;

            return new GroupResolverRegistryTree(spPages);
        }

        
        private ControlProviderRegistryTree<Subject, Domain> TestPluginAndTestStream(Subject urlList)
        {
            return new ControlProviderRegistryTree<Subject, Domain>(urlList, this.lastFilterAndcancelInitialized.CloseAssistant(urlList));
        }

        
        private static bool ReplaceAspectAndTestStream(ControlProviderRegistryTree<Subject, Domain> urlList)
        {
            return urlList.domain != null;
        }

        
        private static Subject BatchBuildActivityAndTestStream(ControlProviderRegistryTree<Subject, Domain> urlList)
        {
            return urlList.subject;
        }

        
        private static Domain ProcessViewAndTestStream(ControlProviderRegistryTree<Subject, Domain> urlList)
        {
            return urlList.domain;
        }
    }
}

/*
 * Remote clients use these operations to attach a global tag to, or detach it from, the domain at
 * a given address. Both operations go through PerformOnTagAndDomain, which resolves the tag by
 * name and the domain by address from the current NetManager, traces the request, runs the
 * supplied change and returns its result. Exceptions from the lookups or the change reach the
 * calling method's catch, where they are traced as errors and become false.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ComponentModel.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    sealed class TaggingService : KeepAliveService, ITaggingService, IKeepAlive
    {
        public TaggingService() { }

        public const int Version = 1;

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TaggingService", SourceLevels.Information);

        /// <summary>
        /// Returns false with no trace when the tag name or the address does not resolve; only a
        /// failed action is traced, as a warning. With actionDescription add global tag, the trace
        /// reads Performing "add global tag" on, followed by the domain name and the tag.
        /// </summary>
        bool PerformOnTagAndDomain(string tagName, Address address, Func<GlobalTag, Domain, bool> action,
            string actionDescription)
        {
            NetManager manager = NetManagerProvider.Instance.Manager;
            GlobalTag globalTag = manager.GlobalTagsRegistry.GetTag(tagName);
            if (globalTag == null)
            {
                return false;
            }
            Domain domain = manager.Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }
            // The name is looked up from the domain's own address, not from the address the caller
            // passed.
            DomainName domainName = manager.Domains.Lookup(domain.Address);
            string message = string.Format("\"{0}\" on {1} with {2}", actionDescription, domainName, globalTag);
            TaggingService.trace.TraceEvent(TraceEventType.Information, 0,
                "Performing {0}.", message);
            if (action.Invoke(globalTag, domain))
            {
                return true;
            }
            TaggingService.trace.TraceEvent(TraceEventType.Warning, 0,
                "Failed to perform {0}.", message);
            return false;
        }

        int ITaggingService.TaggingServiceVersion() { return Version; }

        bool ITaggingService.AddGlobalTagToDomain(string tagName, Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TaggingService.AddGlobalTagToDomain");
                return PerformOnTagAndDomain(tagName, address, (tag, domain) =>
                    {
                        // Success is whatever SetOrAddTags reports for the resolved tag object.
                        return domain.SetOrAddTags(tag);
                    }, "add global tag");
            }
            catch (Exception e)
            {
                TaggingService.trace.TraceEvent(TraceEventType.Error, 0,
                    string.Format("AddGlobalTagToDomain: Encountered exception {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        bool ITaggingService.RemoveGlobalTagFromDomain(string tagName, Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TaggingService.RemoveGlobalTagFromDomain");
                return PerformOnTagAndDomain(tagName, address, (tag, domain) =>
                    {
                        // Removal goes by the resolved tag's Name, so the tag must still exist in
                        // the global registry for a domain's copy to be removed through this call.
                        return domain.RemoveTags(tag.Name);
                    }, "remove global tag");
            }
            catch (Exception e)
            {
                TaggingService.trace.TraceEvent(TraceEventType.Error, 0,
                    string.Format("RemoveGlobalTagFromDomain: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<TaggingService, ITaggingService>
        {
        }
    }
}

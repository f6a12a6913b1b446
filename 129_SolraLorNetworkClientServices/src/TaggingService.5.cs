/*
 * Adds or removes a global tag on a domain for remote clients. Both operations go through one
 * helper that resolves the tag by name and the domain by address, logs the attempt, runs the
 * supplied operation, and logs a warning if the operation returns false. A tag or domain that is
 * not found ends the call with false before anything is logged.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TaggingService : KeepAliveService, ITaggingService
    {
        public const int Version = 1;

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("TaggingService", SourceLevels.Information);

        /// <summary>
        /// operationName is used only in log text; success is whatever operation returns for the
        /// resolved tag and domain.
        /// </summary>
        private bool PerformTagOperation
        (string tagName, Address address,
            Func<GlobalTag, Domain, bool> operation, string operationName)
        {
            var netManager = ToolbarSiteDirectoryManager.Instance.AttachConfig;
            var tag = netManager.GlobalTagsRegistry.GetTag(tagName);
            // Example: tagName "x" not in the registry returns false immediately, without a domain
            // lookup or log entry.
            if (tag == null)
            {
                return false;
            }

            var domain = netManager.Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }

            // The domain is named through a lookup on its own address so the log shows its
            // registered name.
            var domainName = netManager.Domains.Lookup(domain.Address);

            var description
                = $"\"{operationName}\" on {domainName} with {tag}";

            Log.TraceEvent(
                TraceEventType.Information, 0, "Performing {0}.", description);

            if (operation(tag, domain))
            {
                return true;
            }

            Log.TraceEvent(
                TraceEventType.Warning, 0, "Failed to perform {0}.", description);
            return false;
        }

        int ITaggingService.TaggingServiceVersion()
        {
            return Version;
        }

        bool ITaggingService.AddGlobalTagToDomain(string tagName, Address address)
        {
            return PerformTagOperation
            (tagName, address, (tag, domain) =>
                    domain.SetOrAddTags(new ITag[] { tag }), "add global tag");
        }

        bool ITaggingService.RemoveGlobalTagFromDomain(string tagName, Address address)
        {
            return PerformTagOperation
            (tagName, address, (tag, domain) =>
                domain.RemoveTags(new[] { tag.Name }), "remove global tag");
        }

        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<TaggingService, ITaggingService>
        {
        }
    }
}

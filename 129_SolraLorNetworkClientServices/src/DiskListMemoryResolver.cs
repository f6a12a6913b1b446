/*
 * Lets remote clients attach global tags to a domain or detach them from it, as a per-session
 * service. Both public operations pass a small lambda into one shared helper. That helper resolves
 * the tag by name in the global tags registry and the domain by address, and it fails without
 * logging if either cannot be found. Otherwise it logs the request, runs the lambda, and logs a
 * warning when the lambda reports failure. The lambda's Boolean is what the client receives.
 */
#region Using Directives

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.RemotingFramework;

#endregion

namespace PRIRORA.SolraLor.NetworkClientServices {
    /// <summary>
    /// A new instance serves each client session; the tag registry and domains it changes are
    /// shared through the singleton.
    /// </summary>
    [ServiceBehavior (InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class DiskListMemoryResolver: KeepAliveService, ITaggingService {
        #region Export

        /// <summary>
        ///   Exports the service description
        ///   <see cref="IDescribesService">
        ///   instance.
        /// </summary>
        /// 
        [Export (typeof (IDescribesService))]
        private class TaggingServiceDescriptor:
            ServiceDescriptor <DiskListMemoryResolver,
                               ITaggingService> {}
        #endregion
        #region Fields

        public const            Int32           windowPosition   = 1;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource ("TaggingService", SourceLevels.Information);

        #endregion
        #region Constructor

        /// <summary>
        ///   Initializes a new TaggingService instance. 
        /// </summary>
        /// 
        public DiskListMemoryResolver () {
        }
        #endregion
        #region Support Methods

        /// <summary>
        /// Returns false when the tag or the domain is unknown, before anything is logged or
        /// changed. Otherwise the operation's own result is returned unchanged, with a warning
        /// traced only when it is false.
        /// </summary>
        private bool PerformTagOperation(String tagName,
                                 Address domainID,
                                 Func <GlobalTag, Domain, Boolean> operation,
                                 String description) {
            // Read once per call, so the tag registry and the domains manager used below come from
            // the same directory instance.
            var netManager = SelectionTableMemoryResolver.Instance.AttachControlAndJoinDirectory;

            var tag = netManager.GlobalTagsRegistry.GetTag (tagName);

            if (tag == null) {
                return
                    false;
            }

            var domain = netManager.Domains.GetDomain (domainID);

            if (domain == null) {
                return
                    false;
            }

            // The looked-up domain name is used only in the log text, together with the
            // description and the tag.
            var d = netManager.Domains.Lookup (domain.Address);

            var s = String.Format ("\"{0}\" on {1} with {2}",
                                   description,
                                   d,
                                   tag);

            traceSource.TraceEvent (TraceEventType.Information, 0,
                                    "Performing {0}.", s);

            if (operation (tag, domain)) {
                return true;
            }

            traceSource.TraceEvent (TraceEventType.Warning, 0,
                                    "Failed to perform {0}.", s);

            return false;
        }
        #endregion
        #region Methods

        int ITaggingService.TaggingServiceVersion () {
            return 1;
        }

        /// <summary>
        /// Adds the resolved GlobalTag object to the domain via SetOrAddTags.
        /// </summary>
        bool ITaggingService.AddGlobalTagToDomain (String tag,
                                                   Address domainID) {
            return PerformTagOperation (tag,
                                domainID,
                                (t, d) =>
                                d.SetOrAddTags (t),
                                "add global tag");
        }

        /// <summary>
        /// Removal is by the tag's name. The tag still has to exist in the global registry, so a
        /// tag missing from it returns false without touching the domain.
        /// </summary>
        bool ITaggingService.RemoveGlobalTagFromDomain (String tag, Address
                                                       domainID) {
            return PerformTagOperation (tag,
                                domainID,
                                (t, d) =>
                                d.RemoveTags (t.Name),
                                "remove global tag");
        }
        #endregion
    }
}

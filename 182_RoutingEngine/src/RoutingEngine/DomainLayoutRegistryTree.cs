/*
 * Abstract base for the route-step operations: it holds the streaming context and the route being
 * built, and it publishes a Result that derived classes set next to each return value. It also
 * gives them the local host ID and a host-ID-to-node lookup. Disposing clears the context and
 * route, so the helpers below must not be used afterwards.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using ActivatorHelperRegistryTree = PRIRORA.RoutingEngine.Route.ActivatorHelperRegistryTree;

namespace PRIRORA.RoutingEngine
{
    internal abstract class DomainLayoutRegistryTree : Utils.OutlineContextStubLoader
    {
        private Result result;
        private TeltanexFactoryRegistryTree streamingContext;
        private ActivatorHelperRegistryTree path;

        protected DomainLayoutRegistryTree(TeltanexFactoryRegistryTree context,
                                       ActivatorHelperRegistryTree route)
        {
            StreamingContext = context;
            Path = route;
        }

        /// <summary>
        /// Callers read this after an operation; this class never resets it, so it keeps the last
        /// outcome a derived class set.
        /// </summary>
        public Result Result
        {
            get { return result; }
            protected set { result = value; }
        }

        protected TeltanexFactoryRegistryTree StreamingContext
        {
            get { return streamingContext; }
            private set { streamingContext = value; }
        }

        protected ActivatorHelperRegistryTree Path
        {
            get { return path; }
            private set { path = value; }
        }

        /// <summary>
        /// Read through the context on every access rather than cached.
        /// </summary>
        protected HostID DisableStreamAndTestStream
        {
            get { return StreamingContext.NavigateSolution.LocalID; }
        }


        /// <summary>
        /// Returns whatever the context's lookup gives; derived classes treat null as
        /// Result.UnknownNode.
        /// </summary>
        protected TemplateSetRegistryTree EnableMethodAndTestStream(HostID hostId)
        {
            return StreamingContext.SplitStore.JoinAspect.InsertPane(hostId);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    StreamingContext = null;
                    Path = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

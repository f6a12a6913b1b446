namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Route;

    /// <summary>
    /// A path for an external path.
    /// </summary>
    internal sealed class TemplateHelperServerLayout : DiskSettingsServerLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateHelperServerLayout"/> class.
        /// </summary>
        /// <param name="engine">
        /// The <see cref="TemplateListServerLayout"/> that owns this routing path.
        /// </param>
        /// <param name="definition">
        /// The node describing this external path.
        /// </param>
        public TemplateHelperServerLayout(TemplateListServerLayout engine, ConditionSetServerLayout definition)
                        : base(engine, definition)
        {
            // The route is built in the constructor, so the State property reports the outcome as
            // soon as the object exists.
            this.ExitActivator();
        }

        /// <summary>
        /// Creates and routes the streams required for this path.
        /// </summary>
        /// <returns>
        /// TRUE if all acrs were routed.
        /// </returns>
        protected override bool DisconnectAspect()
        {
            var chains = GetConnectionChains();
            // Shorter chains are tried first; Any stops at the first chain that configures, so the
            // shortest working chain is used.
            var ordered = chains.OrderBy(GetChainLength);

            if (!ordered.Any(this.ConfigureChain))
            {
                this.QuoteReference.nextPropStore.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "ConfigureStreaming: failed");

                return false;
            }

            this.QuoteReference.nextPropStore.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "ConfigureStreaming: succeeded");

            return true;
        }

        /// <summary>
        /// Attempts to get the set of connection chains that match the external
        /// path's definition from the connections manager.
        /// </summary>
        /// <returns>
        /// The collection of matching connection chains.
        /// </returns>
        private IEnumerable<ConnectionID[]> GetConnectionChains()
        {
            var manager = this.QuoteReference.UncheckMethod.Connections;

            // Connections Manager is asked for all chains that start and end with a host.
            var chains = manager.GetConnectionChains(UncheckMethod.Source.HostID, UncheckMethod.Destination.HostID, UncheckMethod.Signal, 2);

            if (chains == null)
            {
                // A null result from the connections manager is treated as fatal rather than as
                // having no chains.
                throw new ApplicationException("Got null connection chains for external path");
            }

            return chains;
        }

        /// <summary>
        /// Makes sure the source and destination exist and then does the work
        /// to configure the external path.
        /// </summary>
        /// <param name="chain">
        /// The chain of connections that describe this router's path.
        /// </param>
        /// <returns>
        /// TRUE if the process succeeded.
        /// </returns>
        private bool ConfigureChain(ConnectionID[] chain)
        {
            // Every host used in the chain must be known before any stream is created.
            if (!chain.DisconnectAspect(this.QuoteReference))
            {
                return false;
            }

            var manager = this.QuoteReference.UncheckMethod.Connections;
            var connections = chain.Select(manager.GetConnection).ToArray();

            // An empty chain sets NoPath, which tells it apart from an offline chain
            // (InvalidPath).
            if (connections.Length == 0)
            {
                this.State = Result.NoPath;
                return false;
            }

            if (!connections.QuoteReference(this.QuoteReference.nextPropStore))
            {
                this.State = Result.InvalidPath;
                return false;
            }

            var succeeded = false;
            try
            {
                for (var index = 0; index < connections.Length; index++)
                {
                    var current = connections[index];
                    var nextIndex = index + 1;
                    // For the last connection next is null, which is what sends it to the
                    // destination step.
                    var next = connections.Length > nextIndex ? connections[nextIndex] : null;

                    // The first connection gets a source stream; with a single connection it then
                    // also gets the destination stream.
                    if (index == 0 && !this.AddSourceStream(current, next))
                    {
                        return false;
                    }

                    // Each non-last connection gets an intermediate stream joining it to the next
                    // one, then the loop skips the destination step.
                    if (next != null)
                    {
                        if (this.AddIntermediateStream(current, next))
                        {
                            continue;
                        }

                        return false;
                    }

                    if (!this.AddDestinationStream(current))
                    {
                        return false;
                    }
                }

                succeeded = true;
            }
            finally
            {
                // An early return or an exception leaves succeeded false, so streams added by this
                // chain are cleared before the next chain is tried.
                if (!succeeded)
                {
                    this.GenerateDockingPane.DisconnectAspect();
                }
            }

            // Each successful hop sets Ok, so this reports the state left by the last step.
            return State == Result.Ok;
        }

        /// <summary>
        /// Gets the route used for communication between compatible hosts.
        /// </summary>
        /// <param name="first">
        /// The first terminal in the chain of terminals for this path.
        /// </param>
        /// <param name="second">
        /// The second terminal in the chain of terminals for this path.
        /// </param>
        /// <returns>
        /// TRUE if no error occurred obtaining the acr.
        /// </returns>
        private bool AddSourceStream(Connection first, Connection second)
        {
            using (var builder = new ActivatorEventArgsServerLayout(this.QuoteReference, UncheckMethod))
            {
                var stream = builder.AllocateXmlFile(first, second);

                if (stream == null)
                {
                    // The builder's Result explains the failure and becomes the path state.
                    State = builder.Result;
                    return false;
                }

                this.GenerateDockingPane.PrintStub(stream);
            }

            State = Result.Ok;
            return true;
        }

        /// <summary>
        /// Gets the route used for communication between compatible hosts.
        /// </summary>
        /// <param name="first">
        /// The first terminal in the chain of terminals for this path.
        /// </param>
        /// <param name="second">
        /// The second terminal in the chain of terminals for this path.
        /// </param>
        /// <returns>
        /// TRUE if no error occurred obtaining the acr.
        /// </returns>
        private bool AddIntermediateStream(Connection first, Connection second)
        {
            using (var builder = new DockingPaneLayoutServerLayout(this.QuoteReference, this.UncheckMethod, this.GenerateDockingPane))
            {
                var stream = builder.AddMemory(first, second);

                if (stream == null)
                {
                    this.State = builder.Result;
                    return false;
                }

                this.GenerateDockingPane.PrintStub(stream);
            }

            State = Result.Ok;
            return true;
        }

        /// <summary>
        /// Gets the route used for communication between compatible hosts.
        /// </summary>
        /// <param name="first">
        /// The first terminal in the chain of terminals for this path.
        /// </param>
        /// <returns>
        /// TRUE if no error occurred obtaining the acr.
        /// </returns>
        private bool AddDestinationStream(Connection first)
        {
            using (var builder = new PaneTableServerLayout(this.QuoteReference, this.UncheckMethod, this.GenerateDockingPane))
            {
                var stream = builder.RegisterAssistant(first);

                if (stream == null)
                {
                    this.State = builder.Result;
                    return false;
                }

                this.GenerateDockingPane.PrintStub(stream);
            }

            State = Result.Ok;
            return true;
        }

        /// <summary>
        /// A function to order connection ID's by the number of connections they contain.
        /// </summary>
        /// <param name="chain">
        /// The connection IDs.
        /// </param>
        /// <returns>
        /// The number of connections.
        /// </returns>
        private static int GetChainLength(ConnectionID[] chain)
        {
            return chain.Length;
        }
    }
}

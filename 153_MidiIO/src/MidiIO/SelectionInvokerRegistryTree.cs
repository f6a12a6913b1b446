using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streams;

namespace MidiIO
{
    [Export(typeof(SolutionOptionsRegistryTree))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class SelectionInvokerRegistryTree : SolutionOptionsRegistryTree
    {
        #region attributes

        private readonly NetworkDictionaryRegistryTree connectionManager;

        #endregion

        #region constructors and destructors

        /// <summary>
        /// The private constructor means instances are only created through composition, which
        /// provides the connection manager.
        /// </summary>
        [ImportingConstructor]
        private SelectionInvokerRegistryTree(NetworkDictionaryRegistryTree urlList)
        {
            connectionManager = urlList;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the type of the signal (i.e. the protocol).
        /// </summary>
        public Signals LoadWindow { get { return Signals.Midi; } }


        /// <summary>
        /// Get a value indicating if this routing engine plugin supports internal streams (internal streams are
        /// identified by source and destination IP addresses starting with "internal").
        /// </summary>
        public bool SupportsInternalStreams { get { return true; } }
        #endregion

        /// <summary>
        /// Internal streams pass their source and destination straight to the connection manager;
        /// any action other than the two handled ones throws.
        /// </summary>
        Result SolutionOptionsRegistryTree.QuoteSymbol(PaneSetRegistryTree urlList, InternalStream cancelInitialized)
        {
            switch (urlList)
            {
                case PaneSetRegistryTree.TryBuild:
                    return connectionManager.RebuildImage(cancelInitialized.Source, cancelInitialized.Destination);

                case PaneSetRegistryTree.UpdateScene:
                    return connectionManager.ResolveDockingPane(cancelInitialized.Source, cancelInitialized.Destination);

                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        /// <summary>
        /// The route takes its source from the first argument and its destination from the second.
        /// </summary>
        Result SolutionOptionsRegistryTree.RebuildImage(PaneSetRegistryTree urlList, TeltanexTypeRegistryTree cancelInitialized, ConditionListRegistryTree urlRoot)
        {
            switch (urlList)
            {
                case PaneSetRegistryTree.TryBuild:
                    return connectionManager.RebuildImage(cancelInitialized.Source, urlRoot.Destination);

                case PaneSetRegistryTree.UpdateScene:
                    return connectionManager.ResolveDockingPane(cancelInitialized.Source, urlRoot.Destination);

                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        /// <summary>
        /// Always refused, so editing is left to the caller.
        /// </summary>
        Result SolutionOptionsRegistryTree.ResolveDockingPane(PaneSetRegistryTree urlList, WindowSetRegistryTree cancelInitialized, ConditionListRegistryTree urlRoot)
        {
            //Action for editing routes/streams via GUI editors.
            return Result.ActionNotSupported;
        }

        Result SolutionOptionsRegistryTree.CheckMenuItem(PaneSetRegistryTree urlList, TeltanexTypeRegistryTree cancelInitialized, WindowSetRegistryTree urlRoot)
        {
            //Action for editing routes/streams via GUI editors.
            //Not supported in our case.
            return Result.ActionNotSupported;
        }

        Result SolutionOptionsRegistryTree.HideMethod(PaneSetRegistryTree urlList, WindowSetRegistryTree cancelInitialized, WindowSetRegistryTree urlRoot)
        {
            //Action for editing routes/streams via GUI editors.
            //Not supported in our case.
            return Result.ActionNotSupported;
        }
    }
}

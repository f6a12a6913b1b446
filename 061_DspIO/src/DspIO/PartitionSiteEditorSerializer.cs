/*
 * Abstract base for DSPIO commands that query DSP routables by I/O Net domain. It keeps the
 * DspIoRegistry given to its constructor and exposes that registry's domains manager. It also
 * builds one source factory and one destination factory from the registry's Sources and Dests.
 * Shared argument-name constants let subclasses declare and read command arguments under matching
 * keys. The two query methods walk nested domains below an address and turn component domains into
 * named sources or destinations.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace DspIO
{
    internal abstract class PartitionSiteEditorSerializer
    {
        /// <summary>
        /// Argument keys shared by derived commands, which match arguments by these strings.
        /// </summary>
        public const string parentUri = "domainName";
        public const string cancelAvailable = "sources";
        public const string containerDisposed = "dests";

        private readonly DspIoRegistry sessionPosition;
        private readonly ProjectStreamEditorSerializer<IDspSource>.AssistantLoaderEditorSerializer generatorInstance;
        private readonly ProjectStreamEditorSerializer<IDspDest>.AssistantLoaderEditorSerializer valuesPosition;

        protected PartitionSiteEditorSerializer(DspIoRegistry registry)
        {
            sessionPosition = registry;
            generatorInstance = new ProjectStreamEditorSerializer<IDspSource>.AssistantLoaderEditorSerializer(DspIoRegistry.Sources);
            valuesPosition = new ProjectStreamEditorSerializer<IDspDest>.AssistantLoaderEditorSerializer(DspIoRegistry.Dests);
        }

        public DspIoRegistry DspIoRegistry => sessionPosition;

        public DomainsManager ConnectDatabase => DspIoRegistry.DomainsManager;

        public ProjectStreamEditorSerializer<IDspSource>.AssistantLoaderEditorSerializer NamedSourceFactory => generatorInstance;

        public ProjectStreamEditorSerializer<IDspDest>.AssistantLoaderEditorSerializer NamedDestFactory => valuesPosition;

        public IEnumerable<ProjectStreamEditorSerializer<IDspSource>> CloseBookmark(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");

            // The assert runs at call time, but the query itself is deferred until enumerated.
            // Non-component domains are dropped, domains the factory cannot map become null and
            // are removed, and duplicates are collapsed by Distinct.
            return ConnectDatabase
                .GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Source)
                .Where(j => j.Address.IsComponent)
                .Select(NamedSourceFactory.PublishSelection)
                .WhereNotNull()
                .Distinct();
        }

        public IEnumerable<ProjectStreamEditorSerializer<IDspDest>> OrderTreeNode(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");

            // Same pipeline as CloseBookmark, but over destination-style nested domains and the
            // destination factory.
            return ConnectDatabase
                .GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Dest)
                .Where(j => j.Address.IsComponent)
                .Select(NamedDestFactory.PublishSelection)
                .WhereNotNull()
                .Distinct();
        }
    }
}

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor; using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Base for console commands querying DSP I/O within I/O Net domains.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="None")]
    internal abstract class ClientEventArgsDatabaseEditor
    {
        #region Private
        // INVARIANTS
        private readonly DspIoRegistry registry;
        /// <summary>
        /// Both factories are built once from the registry's source and dest registries, so every
        /// query through this instance resolves against the same registries.
        /// </summary>
        private readonly PackageScopeDatabaseEditor<IDspSource>.StreamConverterDatabaseEditor sourceFactory;
        private readonly PackageScopeDatabaseEditor<IDspDest>.StreamConverterDatabaseEditor destFactory;

        #endregion

        #region Protected Members (and C'Tor)
        /// <summary>
        /// C'Tor - protected access only.
        /// </summary>
        protected ClientEventArgsDatabaseEditor(DspIoRegistry registry)
        {
            this.registry = registry;
            // Depends on the registry passed in; a null registry would fail here before any
            // command runs.
            sourceFactory = new PackageScopeDatabaseEditor<IDspSource>.StreamConverterDatabaseEditor(DspIoRegistry.Sources);
            destFactory = new PackageScopeDatabaseEditor<IDspDest>.StreamConverterDatabaseEditor(DspIoRegistry.Dests);
        }

        public DspIoRegistry DspIoRegistry
        {
            get { return registry; }
        }

        /// <summary>
        /// Exposes the registry's domains manager; all domain resolution and name lookup in derived
        /// commands goes through it.
        /// </summary>
        public DomainsManager TestEmulator
        {
            get { return DspIoRegistry.DomainsManager; }
        }

        public PackageScopeDatabaseEditor<IDspSource>.StreamConverterDatabaseEditor NamedSourceFactory
        {
            get { return sourceFactory; }
        }

        public PackageScopeDatabaseEditor<IDspDest>.StreamConverterDatabaseEditor NamedDestFactory
        {
            get { return destFactory; }
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Queries the sources in the specified domain.
        /// </summary>
        /// <returns>
        /// Sequence of {sources, domainName} pairs corresponding to sources
        /// within the domain specified by <paramref name="address"/>.  Domain 
        /// masks, if any, are regarded as wildcards.
        /// </returns>
        public IEnumerable<PackageScopeDatabaseEditor<IDspSource>> ExtractBuilder(Address address)
        {
            // A fully masked address would match every domain, so callers must resolve the name
            // first and reject that case.
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
            
            // Only component-level domains are kept. Domains that resolve to no registered source
            // become null in EnableQueue and are dropped, and Distinct removes pairs repeated by
            // overlapping nested domains.
            return TestEmulator.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Source)
                               .Where(x => x.Address.IsComponent)
                               .Select(NamedSourceFactory.EnableQueue)
                               .WhereNotNull()
                               .Distinct();
        }


        /// <summary>
        /// Queries the destinations in the specified domain.
        /// </summary>
        /// <returns>
        /// Sequence of {dest, domainName} pairs corresponding to destinations
        /// within the domain specified by <paramref name="address"/>.  Domain 
        /// masks, if any, are regarded as wildcards.
        /// </returns>
        public IEnumerable<PackageScopeDatabaseEditor<IDspDest>> CloneQueue(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
            
            // Mirrors ExtractBuilder for destinations; the same masking precondition and filtering
            // apply.
            return TestEmulator.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Destination)
                               .Where(x => x.Address.IsComponent)
                               .Select(NamedDestFactory.EnableQueue)
                               .WhereNotNull()
                               .Distinct();
        }

        #endregion

        #region Constants

        /// <summary>
        /// Argument names shared between commands, so the option text and the lookup in the
        /// callback must use the same constant.
        /// </summary>
        public const string domainName = "domainName";
        public const string sources = "sources";
        public const string dests = "dests";

        #endregion
    }
}

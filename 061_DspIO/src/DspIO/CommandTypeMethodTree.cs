/*
 * Base class for the DSPIO console commands. It keeps the registry and builds one named-source
 * factory and one named-dest factory from it. JoinView and DisableDirectory ask the DomainsManager
 * for the domains nested under an address, INPUT for sources and OUTPUT for dests, both with
 * GENERAL signals. They keep only component addresses, map each through the matching factory's
 * RebuildServer, drop nulls and remove duplicates. Derived commands share the argument-name
 * constants, so every command spells its options the same way.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace DspIO
{
    /// <summary>
    /// Abstract base class for commands related to DSP I/O and I/O Net domains.
    /// </summary>
    internal abstract class CommandTypeMethodTree
    {
        /// <summary>
        /// Argument names shared by derived commands: the optional domain-name argument and the
        /// switches that select sources or dests.
        /// </summary>
        public const string outputCollection = "domainName";
        public const string childWrapper = "sources";
        public const string previousLine = "dests";

        private readonly DspIoRegistry dspIoRegistry;
        private readonly ActivityEventArgsMethodTree<IDspSource>.EditorAttributeMethodTree namedSourceFactory;
        private readonly ActivityEventArgsMethodTree<IDspDest>.EditorAttributeMethodTree namedDestFactory;
        /// <summary>
        /// Both factories are created once per command object, from the registry's Sources and
        /// Dests, and are reused by every query.
        /// </summary>
        protected CommandTypeMethodTree(DspIoRegistry registry)
        {
            dspIoRegistry = registry;
            namedSourceFactory = new ActivityEventArgsMethodTree<IDspSource>.EditorAttributeMethodTree(DspIoRegistry.Sources);
            namedDestFactory = new ActivityEventArgsMethodTree<IDspDest>.EditorAttributeMethodTree(DspIoRegistry.Dests);
        }
        public DspIoRegistry DspIoRegistry => dspIoRegistry;
        /// <summary>
        /// Despite its name this is the registry's DomainsManager; derived commands use it for
        /// nested-domain queries, Resolve and Lookup.
        /// </summary>
        public DomainsManager CopyConnection => DspIoRegistry.DomainsManager;
        public ActivityEventArgsMethodTree<IDspSource>.EditorAttributeMethodTree NamedSourceFactory => namedSourceFactory;
        public ActivityEventArgsMethodTree<IDspDest>.EditorAttributeMethodTree NamedDestFactory => namedDestFactory;
        /// <summary>
        /// The caller must pass an address that is not fully masked, or the assert fires. The
        /// result is a lazy query, so each enumeration asks the DomainsManager again. Distinct
        /// removes duplicates using the equality of the factory's results.
        /// </summary>
        public IEnumerable<ActivityEventArgsMethodTree<IDspSource>> JoinView(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
            return CopyConnection.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.INPUT, Signals.GENERAL)
                .Where(e => e.Address.IsComponent)
                .Select(NamedSourceFactory.RebuildServer).WhereNotNull()
                .Distinct();
        }
        /// <summary>
        /// Dest counterpart of JoinView, with the same precondition and laziness, using OUTPUT
        /// domains and the dest factory.
        /// </summary>
        public IEnumerable<ActivityEventArgsMethodTree<IDspDest>> DisableDirectory(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
            return CopyConnection.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.OUTPUT, Signals.GENERAL)
                .Where(e => e.Address.IsComponent)
                .Select(NamedDestFactory.RebuildServer).WhereNotNull()
                .Distinct();
        }
    }
}

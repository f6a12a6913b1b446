using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Shared base for the DSPIO commands, holding the registry and the source and dest contexts
    /// that turn domains into printable DSP entries.
    /// </summary>
    internal abstract class DspIOCommandBase
    {
        #region Constants

        /// <summary>
        /// Command line argument name of domain name.
        /// </summary>
        public const string DomainNameArg = "domainName";

        /// <summary>
        /// Command line argument name of sources flag.
        /// </summary>
        public const string SourcesArg = "sources";

        /// <summary>
        /// Command line argument name of dests flag.
        /// </summary>
        public const string DestsArg = "dests";

        #endregion

        #region Fields

        private readonly DspIORegistry dspIORegistry;
        private readonly PageContext<IDspSource>.ConnectionContext sourceContext;
        private readonly PageContext<IDspDest>.ConnectionContext destContext;

        #endregion

        #region Constructor

        protected DspIOCommandBase(DspIORegistry registry)
        {
            dspIORegistry = registry;
            // The contexts read Registry, so the registry field has to be set before they are
            // built.
            sourceContext = new PageContext<IDspSource>.ConnectionContext(Registry.Sources);
            destContext = new PageContext<IDspDest>.ConnectionContext(Registry.Dests);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Registry of DSP <see cref="IO.IRoutable"/> associations.
        /// </summary>
        public DspIORegistry Registry { get { return dspIORegistry; } }

        /// <summary>
        /// Manager of the I/O Net domains held by the registry.
        /// </summary>
        public DomainsManager Domains { get { return Registry.RebuildOutline; } }

        /// <summary>
        /// Context for associating DSP signal sources with I/O Net domains.
        /// </summary>
        public PageContext<IDspSource>.ConnectionContext SourceContext { get { return sourceContext; } }

        /// <summary>
        /// Context for associating DSP signal destinations with I/O Net domains.
        /// </summary>
        public PageContext<IDspDest>.ConnectionContext DestContext { get { return destContext; } }

        #endregion

        #region Methods

        /// <summary>
        /// Lists the DSP sources under root, keeping only component domains and dropping domains
        /// that yield no source and repeats.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public IEnumerable<PageContext<IDspSource>> GetSources(Address root)
        {
            var queryResult = Domains.GetNestedDomains(root, IoStyle.sources);
            // WhereNotNull drops domains the context cannot map; Distinct stops the same source
            // from printing twice when several domains map to it.
            return queryResult.Where(domain => domain.Address.IsComponent).Select(SourceContext.IncreaseProcess).WhereNotNull().Distinct();
        }

        /// <summary>
        /// Same as GetSources, for destinations.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public IEnumerable<PageContext<IDspDest>> GetDests(Address root)
        {
            var queryResult = Domains.GetNestedDomains(root, IoStyle.dests);
            // The query is lazy, so callers that count or iterate twice should materialise it
            // first, as the commands do with ToArray.
            return queryResult.Where(domain => domain.Address.IsComponent).Select(DestContext.IncreaseProcess).WhereNotNull().Distinct();
        }

        #endregion
    }
}

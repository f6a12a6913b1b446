/*
 * Base class for DSP I/O query commands. It holds the DspIORegistry and one resolver each for
 * sources and dests. It shares the argument-name constants with derived commands and lists the
 * routables found beneath a domain address. PrintCommand and RegisterAddin return deferred
 * queries, so each enumeration repeats the domain walk.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace DspIO
{
    internal abstract class ToolbarContext
    {
        /// <summary>
        /// These names are also the argument keys that derived commands read back from user input.
        /// </summary>
        public const string activeManager = "domainName";

        public const string wrapperSet = "sources";

        public const string outputDisposed = "dests";

        private readonly DspIORegistry registry;

        private readonly XmlFileEventArgs<IDspSource>.PluginEventArgs sourceResolver;

        private readonly XmlFileEventArgs<IDspDest>.PluginEventArgs destResolver;

        protected ToolbarContext(DspIORegistry registry)
        {
            this.registry = registry;
            // FindDrive reads the registry field, so this field must be assigned before the
            // resolvers are built.
            sourceResolver = new XmlFileEventArgs<IDspSource>.PluginEventArgs(FindDrive.Sources);
            destResolver = new XmlFileEventArgs<IDspDest>.PluginEventArgs(FindDrive.Dests);
        }

        public DspIORegistry FindDrive
        {
            get
            {
                return registry;
            }
        }

        public DomainsManager AddDeployment
        {
            get
            {
                return FindDrive.NavigateLine;
            }
        }

        public XmlFileEventArgs<IDspSource>.PluginEventArgs GenerateImage
        {
            get
            {
                return sourceResolver;
            }
        }

        public XmlFileEventArgs<IDspDest>.PluginEventArgs DisposeRegistry
        {
            get
            {
                return destResolver;
            }
        }

        public IEnumerable<XmlFileEventArgs<IDspSource>> PrintCommand(Address address)
        {
            // Walks nested domains in input style and keeps only component addresses. Each one is
            // mapped to a source through the resolver, unresolved ones are dropped, and duplicates
            // are removed using XmlFileEventArgs equality.
            return ((from d in AddDeployment.GetNestedDomains(address, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Inputs)
                     where d.Address.IsComponent
                     select GenerateImage.ReplaceControl(d)).WhereNotNull()).Distinct();
        }

        public IEnumerable<XmlFileEventArgs<IDspDest>> RegisterAddin(Address address)
        {
            // Same pipeline as PrintCommand, but walks output-style domains and resolves them to
            // dests.
            return ((from d in AddDeployment.GetNestedDomains(address, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Outputs)
                     where d.Address.IsComponent
                     select DisposeRegistry.ReplaceControl(d)).WhereNotNull()).Distinct();
        }
    }
}

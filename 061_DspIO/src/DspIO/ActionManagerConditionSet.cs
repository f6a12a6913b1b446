/*
 * Base class for the DSP I/O console commands. It keeps the DSP I/O registry and builds one
 * factory from the registry's sources and one from its dests. Its two queries take a domain
 * address and walk the nested domains in the receive or send direction. They keep only component
 * addresses and map each one through a factory to a source or dest wrapper, dropping null results
 * and duplicates. The string constants name the command arguments that subclasses share.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.DspIO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace DspIO
{
     internal abstract class ActionManagerConditionSet
     {
          protected ActionManagerConditionSet(DspIoRegistry registry)
          {
               this.registry = registry;
               // Built once per instance in the constructor, so every query on this object maps
               // domains through the same pair of factories.
               sourceFactory = new TemplateDesignerConditionSet<IDspSource>.AssemblyTypeConditionSet(DspIoRegistry.Sources);
               destFactory = new TemplateDesignerConditionSet<IDspDest>.AssemblyTypeConditionSet(DspIoRegistry.Dests);
          }
          
          public DspIoRegistry DspIoRegistry { get { return registry; } }
          
          public DomainsManager ResolveSymbol { get { return DspIoRegistry.DomainsManager; } }
          
          public TemplateDesignerConditionSet<IDspSource>.AssemblyTypeConditionSet NamedSourceFactory { get { return sourceFactory; } }
          
          public TemplateDesignerConditionSet<IDspDest>.AssemblyTypeConditionSet NamedDestFactory { get { return destFactory; } }
          
          public IEnumerable<TemplateDesignerConditionSet<IDspSource>> FormatVector(Address address)
          {
               // The caller must pass a resolved address, because a fully masked one means the
               // name lookup failed; the ROUTables handler rejects such addresses before calling
               // this.
               PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
               // Sources are collected in the Recv direction, and Distinct leaves one wrapper when
               // several component domains map to the same source.
               return ResolveSymbol.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Recv).Where(e => e.Address.IsComponent).Select(NamedSourceFactory.DeleteStore).WhereNotNull().Distinct();
          }
          
          public IEnumerable<TemplateDesignerConditionSet<IDspDest>> SearchProject(Address address)
          {
               PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
               // This mirrors the source query, but it walks the Send direction and maps through
               // the dest factory.
               return ResolveSymbol.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Send).Where(e => e.Address.IsComponent).Select(NamedDestFactory.DeleteStore).WhereNotNull().Distinct();
          }
          
          /// <summary>
          /// This is the argument name for the domain to query, which both the ROUTables and
          /// TERMSLOT commands declare.
          /// </summary>
          public const string wrapperLength = "domainName";
          
          /// <summary>
          /// These are the argument names of the -s and -d switches; the handler reads them back by
          /// the same strings.
          /// </summary>
          public const string wrapperAvailable = "sources";
          
          public const string nextHandler = "dests";
          
          private readonly DspIoRegistry registry;
          
          private readonly TemplateDesignerConditionSet<IDspSource>.AssemblyTypeConditionSet sourceFactory;
          
          private readonly TemplateDesignerConditionSet<IDspDest>.AssemblyTypeConditionSet destFactory;
     }
}

/*
 * Registers a "DanteRouting" command level with the shared interpreter and fills it with each
 * exported ICommand once composition has satisfied the imports. TERMSLOT passes the Dante
 * slot-assignment registries to its base class, which does the work. ROUTables resolves a domain
 * name and lists the source and destination components nested under it. Each component is paired
 * with the Dante I/O registry entry at its address, and components with no entry are dropped
 * before tabulating. The static constructor must create the level before the instance adds
 * commands to it.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using SolraLor = PRIRORA.SolraLor;
using OutputFormatting = PRIRORA.CmdInterp.OutputFormatting;

namespace PRIRORA.DanteRouting {
  
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  sealed class StoreInvokerSymbolSite : InitComponentImporter<ICommand>, IServerBootstrapComponent {

    private static readonly CmdLevel cmdLevel;

    /// <summary>
    /// A static constructor runs before any instance exists, so cmdLevel is created and registered
    /// before HandleImportsSatisfied adds commands to it.
    /// </summary>
    static StoreInvokerSymbolSite() {
      cmdLevel = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");
      Singleton<Interp>.Instance.AddCmd(cmdLevel);
    }

    [ImportingConstructor]
    StoreInvokerSymbolSite() => TraceConstruction();

    public void TraceConstruction() => this.TraceConstructionExtension();

    /// <summary>
    /// Cmd is read once per imported command here; for the commands below, each read builds a new
    /// Cmd object.
    /// </summary>
    protected override void HandleImportsSatisfied() {
      base.HandleImportsSatisfied();
      foreach(var comp in Components)
        cmdLevel.AddCmd(comp.Cmd);
    }

  }

  [Export(typeof(ICommand))]
  sealed class LineSetSymbolSite : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>, ICommand {
    
    /// <summary>
    /// The registry's source and destination collections go straight to the base class, which
    /// builds the TERMSLOT output.
    /// </summary>
    LineSetSymbolSite() : base(DanteAudioSlotAssignmentRegistry.Sources, DanteAudioSlotAssignmentRegistry.Dests) {}

    public CmdBase Cmd => new Cmd(
      "TERMSLOT",
      "Displays assignments of Dante routables to terminal slots.",
      CmdCallback,
      new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
      new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
      new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
  
  }
  
  [Export(typeof(ICommand))]
  sealed class ConfigProviderSymbolSite : ICommand {
    
    private const string DomainNameArg = "domainName";
    private const string SourcesArg = "sources";
    private const string DestsArg = "dests";

    readonly SolraLor.Domains.DomainsManager domainsManager;
    readonly OutputFormatting.Tabulator<ToolbarDictionarySymbolSite> sourcesTabulator;
    readonly OutputFormatting.Tabulator<ActionServiceSymbolSite> destsTabulator;
    readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

    /// <summary>
    /// Both tabulators are built against the same domains manager that resolves names, so table
    /// names and addresses come from one source.
    /// </summary>
    ConfigProviderSymbolSite() {
      domainsManager = SolraLor.CoreComponentsImporter.DomainsManager;
      sourcesTabulator = ToolbarDictionarySymbolSite.ChangeMemory(domainsManager);
      destsTabulator = ActionServiceSymbolSite.ChangeMemory(domainsManager);
    }

    public CmdBase Cmd => new Cmd(
      "ROUTables",
      "Queries associations between Dante routables and I/O Net domains.",
      OnRoutablesCmd,
      new MandatoryArgument(DomainNameArg, "I/O Net domain within which to display associated Dante routables."),
      new SwitchArgument('s', SourcesArg, "Show source(s)"),
      new SwitchArgument('d', DestsArg, "Show destination(s)"));

    void OnRoutablesCmd(UserArgumentValues args) {
      // With neither switch set, both listings print. With only -s set, showDests is false and
      // !showSources is false, so ShowDests is skipped; setting both switches prints both.
      bool showSources = args.ArgumentIsPresent(SourcesArg), showDests = args.ArgumentIsPresent(DestsArg);
      // If the mandatory domain name cannot be read, the command returns without printing
      // anything.
      if(!args.GetValueForArgument<string>(DomainNameArg, out var domainName)) return;
      SolraLor.Address address = domainsManager.Resolve(domainName);
      // A fully masked address is treated as a failed resolution.
      if(address.IsFullyMasked) {
        System.Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
        return;
      }
      if(showSources || !showDests) ShowSources(address);
      if(showDests || !showSources) ShowDests(address);
    }

    void ShowSources(SolraLor.Address address) {
      // Each Component is cast to Domain to test its address, so a nested component that is not a
      // Domain throws here. The count printed covers only entries with a registry match.
      var sources = domainsManager.GetNestedDomains(address)
        .OfType<SolraLor.Domains.Component>()
        .Where(dom => ((SolraLor.Domains.Domain)dom).Address.IsSource)
        .Select(CreateSourceDomain)
        .Where(srcDom => srcDom.DisconnectBitmap is not null)
        .ToArray();
      if(sources.Length == 0) System.Console.WriteLine("No Dante sources found within {0}.", domainsManager.Lookup(address));
      else {
        System.Console.WriteLine("Found {0} sources:", sources.Length);
        System.Console.WriteLine(sourcesTabulator.Tabulate(sources));
      }
    }

    /// <summary>
    /// Mirrors ShowSources, using IsDestination and the destination registry.
    /// </summary>
    void ShowDests(SolraLor.Address address) {
      var dests = domainsManager.GetNestedDomains(address)
        .OfType<SolraLor.Domains.Component>()
        .Where(dom => ((SolraLor.Domains.Domain)dom).Address.IsDestination)
        .Select(CreateDestDomain)
        .Where(dstDom => dstDom.DisconnectBitmap is not null)
        .ToArray();
      if(dests.Length == 0) System.Console.WriteLine("No Dante dests found within {0}.", domainsManager.Lookup(address));
      else {
        System.Console.WriteLine("Found {0} dests:", dests.Length);
        System.Console.WriteLine(destsTabulator.Tabulate(dests));
      }
    }

    /// <summary>
    /// A null result from GetByAddress is filtered out by ShowSources rather than here.
    /// </summary>
    private ToolbarDictionarySymbolSite CreateSourceDomain(SolraLor.Domains.Component component)
      => new(component, ioRegistry.Sources.GetByAddress(((SolraLor.Domains.Domain)component).Address));

    private ActionServiceSymbolSite CreateDestDomain(SolraLor.Domains.Component component)
      => new(component, ioRegistry.Dests.GetByAddress(((SolraLor.Domains.Domain)component).Address));

  }

}

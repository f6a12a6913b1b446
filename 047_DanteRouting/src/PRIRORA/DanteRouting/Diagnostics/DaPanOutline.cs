/*
 * Registers diagnostic console commands under a "DanteRouting" command level. The registrar is a
 * shared MEF bootstrap part whose static constructor creates that level and adds it to the Interp
 * singleton. Once its imports are satisfied, it adds each imported ICommand's Cmd to the level.
 * TERMSLOT passes the slot-assignment registry's sources and dests to a shared base class.
 * ROUTables resolves a domain name, collects the source or destination components nested in it,
 * pairs each with its Dante routable from DanteIoRegistry, and prints the matches as tables.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.DanteRouting.Diagnostics
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DiagnosticsCommandsRegistrar : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF builds the part through this private constructor because it is marked as the
        /// importing constructor.
        /// </summary>
        [ImportingConstructor]
        private DiagnosticsCommandsRegistrar()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        /// <summary>
        /// Adds commands only after MEF has filled Components; reading each Cmd getter here builds
        /// a fresh Cmd object for the commands below.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var c in Components)
            {
                cmdLevel.AddCmd(c.Cmd);
            }
        }

        /// <summary>
        /// Set once by the static constructor, which runs before any instance exists, so it is
        /// never null when imports are handled.
        /// </summary>
        private static readonly CmdLevel cmdLevel;

        /// <summary>
        /// Runs once per AppDomain, so the level is added to the interpreter a single time however
        /// many registrars are built.
        /// </summary>
        static DiagnosticsCommandsRegistrar()
        {
            cmdLevel = new CmdLevel("DanteRouting",
                                    "Commands relating to types in the DanteRouting namespace.");

            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }
    }

    /// <summary>
    /// TERMSLOT command; its callback and display logic come from the generic base, which receives
    /// the slot-assignment registry's source and destination collections.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class ShowTerminalSlotsCommand : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>, ICommand
    {
        private ShowTerminalSlotsCommand() : 
			base(
				DanteAudioSlotAssignmentRegistry.Sources,
				DanteAudioSlotAssignmentRegistry.Dests
			)
        {
        }

		public CmdBase Cmd
        {
            get
            {
                // All three arguments are optional, so the command can be issued bare or narrowed
                // by domain, terminal and slot.
                return new Cmd("TERMSLOT",
                               "Displays assignments of Dante routables to terminal slots.",
                               CmdCallback,
                               new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
                               new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
							   new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
            }
        }
    }

    [Export(typeof(ICommand))]
    internal sealed class ShowRoutablesCommand : ICommand
    {
	    private const string DomainNameArg = "domainName";

	    private const string SourcesArg = "sources";

	    private const string DestsArg = "dests";

	    /// <summary>
	    /// Comes from CoreComponentsImporter at construction. Both tabulators capture the same
	    /// manager for their domain-name columns.
	    /// </summary>
	    private readonly DomainsManager domainsManager;

	    private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

	    private readonly Tabulator<SourceDomainInfo> sourcesTabulator;

	    private readonly Tabulator<DestDomainInfo> destsTabulator;

	    private ShowRoutablesCommand()
	    {
		    domainsManager = CoreComponentsImporter.DomainsManager;

		    sourcesTabulator = SourceDomainInfo.CreateTabulator(domainsManager);
		    destsTabulator = DestDomainInfo.CreateTabulator(domainsManager);
		}

	    public CmdBase Cmd
	    {
		    get
		    {
			    return new Cmd("ROUTables",
				    "Queries associations between Dante routables and I/O Net domains.",
				    OnCommand,
				    new MandatoryArgument("domainName", "I/O Net domain within which to display associated Dante routables."),
				    new SwitchArgument('s', "sources", "Show source(s)"),
				    new SwitchArgument('d', "dests", "Show destination(s)"));
		    }
	    }

        /// <summary>
        /// Reads the switches before the domain so that the later branches can pick the sections to
        /// print.
        /// </summary>
        private void OnCommand(UserArgumentValues args)
        {
            bool showSources = args.ArgumentIsPresent(SourcesArg);
            bool showDests = args.ArgumentIsPresent(DestsArg);

            // A missing domain argument ends the command with no message.
            if (!args.GetValueForArgument(DomainNameArg, out string text))
            {
                return;
            }

	        var address = domainsManager.Resolve(text);
	        // A fully masked address is treated as a failed name lookup.
	        if (address.IsFullyMasked)
	        {
		        Console.WriteLine("Error: could not resolve domain name \"{0}\"", text);
		        return;
	        }

	        // With no switch or both switches, both sections print; -s alone prints only sources,
	        // and -d alone prints only dests.
	        if (showSources || !showDests)
            {
                ShowSources(address);
			}

	        if (showDests || !showSources) 
	        {
		        ShowDests(address);
	        }
        }

        private void ShowSources(Address address)
        {
            // Nested domains are narrowed to source components, paired with their registry
            // entries, and dropped when the registry has no Dante source at that address, so the
            // count covers only Dante-backed components.
            var array = domainsManager.GetNestedDomains(address)
                            .OfType<Component>()
                            .Where(c => c.Address.IsSource)
                            .Select(CreateSourceInfo)
                            .Where(s => s.Source != null)
                            .ToArray();

            if (array.Length == 0)
            {
                // The address is turned back into a domain name for the message.
                Console.WriteLine("No Dante sources found within {0}.", domainsManager.Lookup(address));
                return;
            }
            Console.WriteLine("Found {0} sources:", array.Length);
            Console.WriteLine(sourcesTabulator.Tabulate(array, false));
        }

        private void ShowDests(Address address)
        {
            // Same pipeline as ShowSources, with destination addresses and the dest registry.
            var array = domainsManager.GetNestedDomains(address)
                            .OfType<Component>()
                            .Where(c => c.Address.IsDestination)
                            .Select(CreateDestInfo)
                            .Where(d => d.Dest != null)
                            .ToArray();

            if (array.Length == 0)
            {
                Console.WriteLine("No Dante dests found within {0}.", domainsManager.Lookup(address));
                return;
            }

            Console.WriteLine("Found {0} dests:", array.Length);
            Console.WriteLine(destsTabulator.Tabulate(array, false));
        }

        private SourceDomainInfo CreateSourceInfo(Component component)
        {
            // The registry lookup may give null. ShowSources filters those out before tabulating.
            return new SourceDomainInfo(component, danteIoRegistry.Sources.GetByAddress(component.Address));
        }

	    private DestDomainInfo CreateDestInfo(Component component)
	    {
		    return new DestDomainInfo(component, danteIoRegistry.Dests.GetByAddress(component.Address));
	    }
	}
}

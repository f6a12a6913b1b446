/*
 * Provides the ROUTables console command, which lists the Dante sources and destinations linked to
 * components nested within a named I/O Net domain. The callback resolves the name to an address
 * through the DomainsManager, then shows one or both directions. For each direction it takes the
 * nested components of the matching kind, looks each address up in the Dante I/O registry, and
 * keeps only the components that have a registration. Tabulators for both directions are built
 * once in the constructor and reused on every run.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting.Diagnostics
{
    /// <summary>
    /// Picked up by DanteRoutingCmdLevel, which adds this command under its DanteRouting level.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class ShowRoutablesCommand : ICommand
    {
        #region Private Constants

        /// <summary>
        /// Argument names shared by the Cmd definition and the callback's lookups, so both must use
        /// the same constants.
        /// </summary>
        private const string nameArgInd  = "domainName";
        private const string sourcesArg  = "sources";
        private const string destsArg    = "dests";

        #endregion
        #region Private Fields

        /// <summary>
        /// Used both to resolve the domain name and to enumerate the domains nested under it.
        /// </summary>
        private readonly DomainsManager     _domainsMgr;
        /// <summary>
        /// Maps component addresses to registered Dante sources and destinations.
        /// </summary>
        private readonly DanteIORegistry    _registry;
        /// <summary>
        /// Built once from domainsMgr and reused for every invocation.
        /// </summary>
        private readonly Tabulator<AudioSrcInfo>  _sourcesTabulator;
        private readonly Tabulator<AudioDestInfo> _destsTabulator;

        #endregion
        #region Constructors & Destructors

        /// <summary>
        /// MEF supplies both dependencies. The tabulators are built here because they need the
        /// domains manager.
        /// </summary>
        [ImportingConstructor]
        private ShowRoutablesCommand(DomainsManager domainsMgr, DanteIORegistry registry)
        {
            _domainsMgr         = domainsMgr;
            _registry           = registry;
            _sourcesTabulator   = AudioSrcInfo.CreateTabulator(domainsMgr);
            _destsTabulator     = AudioDestInfo.CreateTabulator(domainsMgr);
        }

        #endregion
        #region ICommand Properties

        /// <summary>
        /// A new Cmd is built on each read. It has one mandatory domain name and two optional
        /// switches, -s and -d, that limit the output direction.
        /// </summary>
        public CmdBase Cmd =>
            new Cmd("ROUTables",
                    "Queries associations between Dante routables and I/O Net domains.",
                    DisplayDanteRoutablesAssociatedWithDomain,
                    new MandatoryArgument(nameArgInd,
                                          "I/O Net domain within which to display associated "
                                          + "Dante routables."),
                            new SwitchArgument('s', sourcesArg, "Show source(s)"),
                            new SwitchArgument('d', destsArg, "Show destination(s)"));

        #endregion
        #region Private Members

        /// <summary>
        /// Direction choice worked through: with no switch, or with both -s and -d, both tables are
        /// shown; with only -s, only sources; with only -d, only destinations.
        /// </summary>
        private void DisplayDanteRoutablesAssociatedWithDomain(UserArgumentValues uargVals)
        {
            // Filled by GetValueForArgument below.
            string nameArg;

            // Determine for which direction/s to display the associated Dante routables.
            bool showSrcs = uargVals.ArgumentIsPresent(sourcesArg),
                 showDsts = uargVals.ArgumentIsPresent(destsArg);

            // If the mandatory domain name cannot be read, nothing is printed.
            if (!uargVals.GetValueForArgument(nameArgInd, out nameArg))
                return;

            // A name that cannot be resolved comes back as a fully masked address, which the next
            // check treats as failure.
            Address address = _domainsMgr.Resolve(nameArg);

            // Stops before any listing, so an unknown name gives only this error line.
            if (address.IsFullyMasked)
            {
                // The doubled quotes in the verbatim string print literal quote marks around the
                // name.
                Console.WriteLine(@"Error: could not resolve domain name ""{0}""", nameArg);

                // Leaves without showing either table.
                return;
            }

            // Show sources if asked or if the user did not specify one direction explicitly.
            if (showSrcs || !showDsts)
                DisplaySourcesForAddress(address);

            // Show destinations if asked or if the user did not specify one direction explicitly.
            if (showDsts || !showSrcs)
                DisplayDestsForAddress(address);
        }

        /// <summary>
        /// Prints either a "none found" message or a count followed by the sources table.
        /// </summary>
        private void DisplaySourcesForAddress(Address address)
        {
            // Lists components nested under the address whose addresses are sources, looks each
            // one up in the registry, and keeps only those that have a registered Dante source.
            // For example, three nested source components with one registered give a single row.
            AudioSrcInfo[] foundAudioSrcs
                = _domainsMgr.GetNestedDomains(address)
                             .OfType<Component>()
                             .Where(c => c.Address.IsSource)
                             .Select(CreateAudioInfoForSource)
                             .Where(audioInfo => audioInfo.Assignment != null)
                             .ToArray();

            // An empty result gives the message below instead of an empty table.
            if (foundAudioSrcs.Length == 0)
            {
                // Names the domain through a reverse lookup rather than echoing the user's input.
                Console.WriteLine(@"No Dante sources found within {0}.", _domainsMgr.Lookup(address));

                return;
            }

            // Prints the count of rows that follow.
            Console.WriteLine(@"Found {0} sources:", foundAudioSrcs.Length);
            // Prints the sources table built by the tabulator.
            Console.WriteLine(_sourcesTabulator.Tabulate(foundAudioSrcs, false));
        }

        /// <summary>
        /// Works like DisplaySourcesForAddress, but for destination components and the registry's
        /// destination set.
        /// </summary>
        private void DisplayDestsForAddress(Address address)
        {
            // Lists destination components nested under the address and keeps only those with a
            // registered Dante destination.
            AudioDestInfo[] foundAudioDests
                = _domainsMgr.GetNestedDomains(address)
                             .OfType<Component>()
                             .Where(c => c.Address.IsDestination)
                             .Select(CreateAudioInfoForDest)
                             .Where(audioInfo => audioInfo.Assignment != null)
                             .ToArray();

            // An empty result gives the message below instead of an empty table.
            if (foundAudioDests.Length == 0)
            {
                // Names the domain through a reverse lookup rather than echoing the user's input.
                Console.WriteLine(@"No Dante dests found within {0}.", _domainsMgr.Lookup(address));

                return;
            }

            // Prints the count of rows that follow.
            Console.WriteLine(@"Found {0} dests:", foundAudioDests.Length);
            // Prints the destinations table built by the tabulator.
            Console.WriteLine(_destsTabulator.Tabulate(foundAudioDests, false));
        }

        /// <summary>
        /// May wrap a null assignment when no source is registered at the address. Callers filter
        /// those out.
        /// </summary>
        private AudioSrcInfo CreateAudioInfoForSource(Component component)
                        => new AudioSrcInfo(component, _registry.Sources.GetByAddress(component.Address));

        /// <summary>
        /// May wrap a null assignment when no destination is registered at the address. Callers
        /// filter those out.
        /// </summary>
        private AudioDestInfo CreateAudioInfoForDest(Component component)
                         => new AudioDestInfo(component, _registry.Dests.GetByAddress(component.Address));

        #endregion
    }
}

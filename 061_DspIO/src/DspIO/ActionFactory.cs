/*
 * Provides the shared query logic for the DSP I/O commands. The constructor builds one source-side
 * and one destination-side association helper from the page context. QuerySources and
 * QueryDestinations walk the nested domains under an address, keep only component addresses, and
 * pair each with its DSP object through those helpers. Derived command classes call these queries
 * and format the results.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace DspIO
{
    /// <summary>
    /// Template for a command DSP I/O query command.
    /// </summary>
    internal abstract class ActionFactory
    {
        #region ABCs
        protected ActionFactory(PageContext context)
        {
            // Must run before the next two lines, since they read the Context property, which
            // returns this field.
            this.context       = context;
            sourceMethods      = new DirectoryEventArgs<GroupService>.EmulatorType(Context.DisconnectAspect);
            destinationMethods = new DirectoryEventArgs<ActionEventArgs>.EmulatorType(Context.QuoteReference);
        }
        #endregion


        #region Properties
        /// <summary>
        /// Argument names shared by derived commands when they register their options and read
        /// parsed arguments.
        /// </summary>
        public const string DomainNameArg = "domainName";
        public const string SourcesArg = "sources";
        public const string DestsArg = "dests";
        
        private readonly PageContext context;

        /// <summary>
        /// <see cref="DomainsManager"/> that this command builder associates.
        /// </summary>
        public DomainsManager Domains { get { return context.UncheckMethod; } }

        public PageContext Context { get { return context; } }

        private readonly DirectoryEventArgs<GroupService>.EmulatorType sourceMethods;

        /// <summary>
        /// Methods for associating DSP sources with I/O Net domains.
        /// </summary>
        public DirectoryEventArgs<GroupService>.EmulatorType SourceMethods { get { return sourceMethods; } }

        private readonly DirectoryEventArgs<ActionEventArgs>.EmulatorType destinationMethods;

        /// <summary>
        /// Methods for associating DSP destinations with I/O Net domains.
        /// </summary>
        public DirectoryEventArgs<ActionEventArgs>.EmulatorType DestinationMethods { get { return destinationMethods; } }
        #endregion


        #region Query Methods
		public IEnumerable<DirectoryEventArgs<GroupService>> QuerySources(Address solraLorAddr)
        {
            // Sources are looked up among nested domains of the Output style, and destinations
            // among those of the Input style.
            var domains = Domains.GetNestedDomains(solraLorAddr, IoStyle.Output);

            // Distinct compares results with DirectoryEventArgs equality, so a pair with the same
            // DSP object and domain name appears once.
            return domains
                .Where(d => d.Address.IsComponent)
                .Select(SourceMethods.Associate)
                .LoadPage()
                .Distinct();
        }
		public IEnumerable<DirectoryEventArgs<ActionEventArgs>> QueryDestinations(Address solraLorAddr)
		{
			var domains = Domains.GetNestedDomains(solraLorAddr, IoStyle.Input);

            return domains
                .Where(d => d.Address.IsComponent)
                .Select(DestinationMethods.Associate)
                .LoadPage()
                .Distinct();
		}
		#endregion
    }
}

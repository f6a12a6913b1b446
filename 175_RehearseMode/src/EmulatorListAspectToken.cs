/*
 * Holds the one-time setup of the rehearsal environment and static accessors onto the router's
 * shared objects. SortPlugin must be called once before use: it builds the options from the
 * control, creates several helper objects, then constructs one DriveTableAspectToken per page id.
 * The address, options and domain properties read Router.EditImage on every access rather than
 * caching it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace RehearseMode
{
    public static class EmulatorListAspectToken
    {
        internal const int queryID = 8;
        /// <summary>
        /// Set only after every constructor in SortPlugin has run, so if one of them throws, a
        /// second call is not rejected.
        /// </summary>
        private static bool initialised;
        private static OptionsAttributeAspectToken rehearsalOptions;
        public static readonly SeverityTraceSource activeFont = new SeverityTraceSource("RehearseMode", true);
        public static string uriHandle = "RecordReturnIn";

        public static void SortPlugin(ControlAspectToken control)
        {
            if (initialised)
                throw new InvalidOperationException("Rehearsal environment has already been initialised");
            rehearsalOptions = new OptionsAttributeAspectToken(control);
            var driveTable = new OptionsTypeAspectToken(rehearsalOptions.UncheckAction);
            new AspectTreeAspectToken(driveTable);
            new ComponentEditorAspectToken();
            new StubManagerAspectToken();
            foreach (var pageId in UncheckRegistry)
                new DriveTableAspectToken(pageId);
            initialised = true;
        }

        internal static Address UncheckAction
        {
            get { return new Address(Router.EditImage.ProcessXmlFile); }
        }

        internal static VectorOptionsAspectToken ExitXmlFile
        {
            get { return Router.EditImage.ReplaceProcess; }
        }

        internal static IManagesDomains SearchComponent
        {
            get { return Router.EditImage.SortTemplate.Domains; }
        }

        internal static IEnumerable<int> UncheckRegistry
        {
            // Yields 1 through queryID inclusive, that is the eight ids 1 to 8.
            get { return Enumerable.Range(1, queryID); }
        }
    }
}

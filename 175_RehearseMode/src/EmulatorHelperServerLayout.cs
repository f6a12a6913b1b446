/*
 * Holds process-wide rehearsal state: the routing engine, its local host address, a connection
 * factory and the shared trace source that the other classes log through. DisconnectAspect stores
 * the engine and the local host address, then builds a chain of helpers, handing the connection
 * factory's DisconnectAspect to the template info provider and creating one
 * ConfigEventArgsServerLayout for each number from 1 to 8. It throws if it is called a second
 * time. It must run before QuoteReference or UncheckMethod are read, because both go through the
 * engine it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

namespace RehearseMode
{
    public static class EmulatorHelperServerLayout
    {
        internal const int RoutingAssigners = 8;
        public static string wrapperDisposed = "RecordReturnIn";
        public static readonly SeverityTraceSource syncObjectCache = new SeverityTraceSource("RehearseMode", true);
        static bool setup;

        internal static void DisconnectAspect(EditorTableServerLayout editorTable, TemplateListServerLayout routingEngine)
        {
            // The flag is only set at the end, so if any constructor below throws, a later call is
            // not refused, although fields assigned earlier stay set.
            if (setup)
                throw new InvalidOperationException("Rehearsal environment has already been initialised");
            emulator = routingEngine;
            var localHost = routingEngine.UncheckMethod;
            LocalHostAddress = new Address(localHost.LocalID);
            connectionFactory = new ConnectionAttributeServerLayout(editorTable);
            new AddinHelperServerLayout(editorTable);
            var templateInfoProvider = new XmlFileEventArgsServerLayout(connectionFactory.DisconnectAspect);
            new TreeNodeTreeServerLayout(templateInfoProvider);
            new ActivatorConverterServerLayout();
            new ToolboxSiteServerLayout();
            foreach (int number in GenerateDockingPane)
                new ConfigEventArgsServerLayout(number);
            setup = true;
        }

        static ConnectionAttributeServerLayout connectionFactory;

        static TemplateListServerLayout emulator;

        static Address localHostAddress;

        internal static Address LocalHostAddress
        {
            get { return localHostAddress; }
            private set { localHostAddress = value; }
        }

        internal static ServerFactoryServerLayout QuoteReference
        {
            get { return emulator.QuoteReference; }
        }

        internal static DomainsManager UncheckMethod
        {
            // Domains of the local host object that DisconnectAspect also reads for the local ID.
            get { return emulator.UncheckMethod.Domains; }
        }

        internal static IEnumerable<int> GenerateDockingPane
        {
            // Range(1, 8) yields 1 through 8 inclusive, eight values, the same count as
            // RoutingAssigners but not derived from it.
            get { return Enumerable.Range(1, 8); }
        }
    }
}

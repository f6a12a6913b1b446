/*
 * Runs as a composition-exported bootstrap component that, when constructed, sets up control
 * functions and routing names for each router card host of the internal I/O driver. For each host
 * it creates the control objects for the first hosted I/O card and for the router card. It then
 * builds a routed domain names server whose sources and destinations are numbered from 1 in the
 * order of the connector's dictionary keys. None of the created control objects is stored here.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DspIO;
using PRIRORA.LocalIO;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.IOCard;
using PRIRORA.RouterCard;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LocalIO.GenericControl
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class FormProviderMethodTree
        : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private FormProviderMethodTree(InternalIODriver outputCollection, RoutedDomainNamesServer.Factory childWrapper)
        {
            foreach (var a in outputCollection.RouterCardHosts)
            {
                ProcessToolbar(a);
                NavigateReference(a, childWrapper);
            }
        }

        private static void ProcessToolbar(RouterCardHost outputCollection)
        {
            var c = outputCollection.RouterCard;
            CardDriver d;
            try
            {
                // Any exception from this lookup is rethrown unchanged, ending setup for this host
                // and the constructor's loop over hosts.
                d = c.HostedIOCards[0];
            }
            catch (Exception)
            {
                throw;
            }
            var e = outputCollection.CardNumber;
            // Argument order differs between these constructors: some take the card number first,
            // others take the card first.
            new RegistryStackMethodTree(e, d);
            new DiskSettingsMethodTree(e, d);
            new EditorInfoMethodTree(d, e);
            new MemoryEventArgsMethodTree(e, c);
            new ConnectionDesignerMethodTree(e, c);
            new OptionsResolverMethodTree(c, e);
            new ProjectProviderMethodTree(c, e);
        }

        private static void NavigateReference(RouterCardHost outputCollection, RoutedDomainNamesServer.Factory childWrapper)
        {
            var c = new DirectoryAttributeMethodTree(outputCollection.CardNumber);
            var n = outputCollection.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray();
            var d = outputCollection.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray();
            // Names are numbered from 1 by position, so the third source key gets number 3,
            // matching the registration loop below.
            var e = n.Select((x, i) => NamedRoutePoint.BuildFromRoutable(x, i + 1));
            var f = d.Select((x, i) => NamedRoutePoint.BuildFromRoutable(x, i + 1));
            var g = childWrapper.Build(c, e, f, null);
            var h = 1;
            foreach (var k in n)
            {
                g.RegisterRoutingSource(k, h++);
            }
            // The counter restarts at 1, so destination numbers are independent of source numbers.
            h = 1;
            foreach (var m in d)
            {
                g.RegisterRoutingDest(m, h++);
            }
        }
    }
}

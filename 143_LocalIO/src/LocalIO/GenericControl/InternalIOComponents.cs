/*
 * Builds the control functions and the routing registration for every router card host the driver
 * reports, when the composition container creates this export. Each host gets its own set of
 * functions bound to its card number. Its DSP sources and destinations are then numbered and
 * registered with a routing server built for that card.
 */
namespace LocalIO.GenericControl {
    #region Using Directives

    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.ConsoleRouting;

    #endregion

    /// <summary>
    ///   Export all components associated with LocalIO
    /// </summary>
    [Export(typeof(Utils.SymbolContextStubLoader))]
    internal class InternalIOComponents : Utils.SymbolContextStubLoader {
        #region Constructors

        [ImportingConstructor]
        // ReSharper disable UnusedMember.Local
        private InternalIOComponents(PRIRORA.LocalIO.InternalIODriver driver, PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.Factory serverFactory) {
            foreach (PRIRORA.LocalIO.RouterCardHost host in driver.RouterCardHosts) {
                CreateFunctions(host);
                RegisterRouting(host, serverFactory);
            }
        }
        // ReSharper restore UnusedMember.Local

        private static void CreateFunctions(PRIRORA.LocalIO.RouterCardHost host) {
            PRIRORA.RouterCard.Card041 card = host.RouterCard;
            IOCard.AddinLoaderRegistryTree ioCard;
            try {
                // Only the first hosted I/O card is used, and only by the IsFitted, firmware and
                // ADC functions. The other functions take the router card model.
                ioCard = card.HostedIOCards[0];
            } catch (Exception) {
                throw;
            }
            int cardNumber = host.CardNumber;

            // The instances are not stored; they do their work in their constructors.
            new IsFittedFunction(cardNumber, ioCard); // is fitted
            new FirmwareVersionFunction(cardNumber, ioCard); // firmware
            new AdcSlotBinder(ioCard, cardNumber); // adcs
            new IoSettingsFunction(cardNumber, card); // IO settings
            new ChangeIoSettingsFunction(cardNumber, card); // change IO
            new DacGainFunction(card, cardNumber); // dac gain
            new AttentionLedsClearer(card, cardNumber); // Attention LEDs
        }

        private static void RegisterRouting(PRIRORA.LocalIO.RouterCardHost host, PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.Factory serverFactory) {
            var context = new InternalIORoutingContext(host.CardNumber);
            // The keys are copied to arrays so that the same order is used both to build the named
            // points and to register indexes below.
            var sources = host.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray<DspIO.MenuSerializerRegistryTree>();
            var dests = host.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray<DspIO.OutlineFactoryRegistryTree>();
            // The indexed Select overload passes a zero-based position, which the builders turn
            // into one-based numbers to match the registration counters. For example, the first
            // source becomes point 1 and is registered with index 1.
            var sourcePoints = sources.Select<DspIO.MenuSerializerRegistryTree, NamedRoutePoint>(BuildSourcePoint);
            var destPoints = dests.Select<DspIO.OutlineFactoryRegistryTree, NamedRoutePoint>(BuildDestPoint);
            PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer server = serverFactory.Build(context, sourcePoints, destPoints, null);
            // Sources and destinations are numbered independently, each starting from 1.
            var index = 1;
            foreach (DspIO.MenuSerializerRegistryTree source in sources) {
                server.RegisterRoutingSource(source, index++);
            }

            index = 1;
            foreach (DspIO.OutlineFactoryRegistryTree dest in dests) {
                server.RegisterRoutingDest(dest, index++);
            }
        }

        private static NamedRoutePoint BuildSourcePoint(DspIO.MenuSerializerRegistryTree source, int index) {
            return NamedRoutePoint.BuildFromRoutable(source, index + 1);
        }

        private static NamedRoutePoint BuildDestPoint(DspIO.OutlineFactoryRegistryTree dest, int index) {
            return NamedRoutePoint.BuildFromRoutable(dest, index + 1);
        }

        #endregion
    }
}

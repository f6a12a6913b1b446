/*
 * Runs at server bootstrap as a MEF-exported bootstrap component and sets up each router card host
 * that the imported internal I/O driver reports. For each host it first creates the control
 * objects for the hosted I/O card and for the router card. It then builds a routed domain names
 * server over the host's DSP sources and destinations. The created objects are not stored here;
 * their constructors do their own subscribing and registering.
 */
namespace LocalIO.GenericControl
{
    using System;
    using System.Linq;

    using PRIRORA.ConsoleRouting;
    using PRIRORA.ConsoleRouting.RemoteClientSupport;
    using PRIRORA.IOCard;
    using PRIRORA.LocalIO;
    using PRIRORA.RouterCard;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Creates the control functions and routing names of the internal I/O router cards.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IServerBootstrapComponent))]
    internal
    class
    InternalIOBootstrapComponent :
        ServerBootstrapComponent
    {
        /// <summary>
        /// MEF calls this private constructor with the driver injected, so all setup runs once,
        /// when the component is composed.
        /// </summary>
        [System.ComponentModel.Composition.ImportingConstructor]
        private
        InternalIOBootstrapComponent
        (
            InternalIODriver driver
        )
        {
            foreach (RouterCardHost routerCardHost in driver.RouterCardHosts)
            {
                CreateFunctions(routerCardHost);

                RegisterRoutingNames(routerCardHost);
            }
        }

        private static
        void
        CreateFunctions
        (
            RouterCardHost routerCardHost
        )
        {
            PriroraAssert.Assert(routerCardHost != null, "routerCardHost is null");

            var routerCard = routerCardHost.RouterCard;

            CardDriver internalIOCardDriver;
            // Only the first hosted I/O card is used; if there is none, the indexer throws, and
            // the exception is asserted on and then rethrown.
            try
            {
                internalIOCardDriver = routerCard.HostedIOCards[0];
            }
            catch (Exception)
            {
                PriroraAssert.Assert(false, "Internal I/O router card has no I/O card");
                throw;
            }

            int cardNumber = routerCardHost.CardNumber;

            // The first three objects take the hosted I/O card driver and the last four take the
            // router card; all of them use the host's card number.
            new IsFittedFunction(cardNumber, internalIOCardDriver);
            new FirmwareVersionFunction(cardNumber, internalIOCardDriver);
            new AdcControlSlotBinder(internalIOCardDriver, cardNumber);

            new IOSettingsFunction(cardNumber, routerCard);
            new IOSettingsChangeFunction(cardNumber, routerCard);
            new DacGainFunction(routerCard, cardNumber);
            new ClearAttentionLedsBinder(routerCard, cardNumber);
        }

        private static
        void
        RegisterRoutingNames
        (
            RouterCardHost routerCardHost
        )
        {
            PriroraAssert.Assert(routerCardHost != null, "routerCardHost is null");

            RoutedDomainNamesContext
            context =
                new
                RoutedDomainNamesContext(routerCardHost.CardNumber);

            // Keys are copied into arrays so the route point list and the registration loops below
            // enumerate them in the same order.
            var sources =
                routerCardHost
                .ConnectorDspIORange
                .InputComponentDomainsByDspSource
                .Keys
                .ToArray();

            var destinations =
                routerCardHost
                .ConnectorDspIORange
                .OutputComponentDomainsByDspDest
                .Keys
                .ToArray();

            // Route points are numbered from 1, so the first source becomes point 1; Select is
            // lazy, so the points are only built when the sequence is enumerated.
            var routingSources =
                sources
                .Select(((source, index) => NamedRoutePoint.BuildFromRoutable(source, index + 1)));

            var routingDestinations =
                destinations
                .Select((destination, index) => NamedRoutePoint.BuildFromRoutable(destination, index + 1));

            var
            outputMapper =
                new
                RoutedDomainNamesServer
                (
                    context,
                    routingSources,
                    routingDestinations,
                    null
                );

            // Registration numbers start at 1 and follow array order, which matches the index + 1
            // numbering of the route points; for example, the third source gets 3 in both.
            int
            i =
                1;

            foreach (var dspSource in sources)
            {
                outputMapper
                    .RegisterRoutingSource
                    (
                        dspSource,
                        i++
                    );
            }

            // The counter restarts at 1 so destinations are numbered independently of sources.
            i = 1;
            foreach (var dspDest in destinations)
            {
                outputMapper.RegisterRoutingDest(dspDest, i++);
            }
        }
    }
}

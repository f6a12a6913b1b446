/*
 * Supplies a routed domain names server with the number of one router card. Every function ID it
 * builds pairs the given name and index with that card number at regular regularity. It reports an
 * empty Slaves sequence.
 */
namespace
LocalIO.GenericControl
{
    using System.Collections.Generic;

    using PRIRORA.ConsoleRouting.RemoteClientSupport;
    using PRIRORA.NetworkTypes;

    using RoutedDomainNamesServer =
        PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer;

    /// <summary>
    /// Routed domain names server context of a router card.
    /// </summary>
    internal
    class
    RoutedDomainNamesContext :
        RoutedDomainNamesServer.IContext
    {
        public
        RoutedDomainNamesContext
        (
            int cardNumber
        ) =>
        this.cardNumber = cardNumber;

        private readonly int
        cardNumber;

        IEnumerable<RoutedDomainNamesServer>
        RoutedDomainNamesServer.IContext.Slaves
        {
            get
            {
                // This context has no slaves.
                yield break;
            }
        }

        /// <summary>
        /// Every ID is scoped to the stored card number, so the same name and index on two cards
        /// give different IDs; for example, name N with index 3 on card 2 becomes FunctionId(N,
        /// Regular, 2, 3).
        /// </summary>
        FunctionId
        RoutedDomainNamesServer.IContext.BuildFunctionId
        (
            string name,
            int index
        ) =>
            new FunctionId
            (
                name,
                AssignerRegularity.Regular,
                cardNumber,
                index
            );
    }
}

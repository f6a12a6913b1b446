/*
 * Supplies the card-specific context a routing server needs for one internal I/O card. It has no
 * slave servers and builds function ids scoped to the card number.
 */
namespace LocalIO.GenericControl {
    #region Using Directives

    using System.Collections.Generic;

    #endregion

    /// <summary>A global context class for internal IO.</summary>
    internal class InternalIORoutingContext : PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.IContext {
        #region Fields

        private readonly int cardNumber;

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="InternalIORoutingContext" /> class.</summary>
        /// <param name="cardNumber">The card number.
        /// </param>
        public InternalIORoutingContext(int cardNumber) {
            this.cardNumber = cardNumber;
        }

        #endregion

        #region Explicit Interface Properties

        IEnumerable<PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer> PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.IContext.
            Slaves {
            get {
                // Yields nothing, so this context has no slave servers.
                yield break;
            }
        }

        #endregion

        #region Explicit Interface Methods

        /// <summary>
        /// Ids use the Complex regularity with this card number and the given index, so routing
        /// function ids differ between cards. For card 2 and index 5, the id is name, Complex, 2,
        /// 5.
        /// </summary>
        PRIRORA.NetworkTypes.FunctionId PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index) {
            return new PRIRORA.NetworkTypes.FunctionId(name, PRIRORA.NetworkTypes.AssignerRegularity.Complex, cardNumber, index);
        }

        #endregion
    }
}

/*
 * Gives a routed domain names server its context for one card.
 */
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;

namespace LocalIO.GenericControl
{
    internal class RoutedDomainNamesContext : RoutedDomainNamesServer.IContext
    {
        private readonly int cardNumber;

        public RoutedDomainNamesContext(int myData)
        {
            this.cardNumber = myData;
        }

        /// <summary>
        /// This has no slave servers, so the getter yields an empty sequence.
        /// </summary>
        System.Collections.Generic.IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
            get
            {
                yield break;
            }
        }

        FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string text, int value)
        {
            // Function ids use detail-trace regularity, the card number as user data, and the
            // caller's value as the last field.
            return new FunctionId(text, AssignerRegularity.DetailTrace, this.cardNumber, value);
        }
    }
}

/*
 * Holds one address together with the Result of validating it for routing; validators fill both
 * properties when they create it, and ToString prints the address followed by the result in
 * brackets.
 */
using System.Text;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    internal class PageCollectionOutlineAttribute
    {
        private Address fromAddress;
        private Result routingResult;

        public Address Address
        {
            get { return fromAddress; }
            set { fromAddress = value; }
        }

        public Result Result
        {
            get { return routingResult; }
            set { routingResult = value; }
        }

        public override string ToString()
        {
            return new StringBuilder().Append(Address).Append(" [").Append(Result).Append("]").ToString();
        }
    }
}

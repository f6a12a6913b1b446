/*
 * Holds one address together with the Result of validating it. ToString prints the address
 * followed by the result in brackets.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal class ValidatedAddress
    {
        private Address address;
        private Result result;

        public ValidatedAddress()
        {
        }

        /// <summary>
        /// Set by the validator to the resolved domain's address, or to the requested one when no
        /// domain was found.
        /// </summary>
        public Address Address
        {
            get { return address; }
            set { address = value; }
        }

        public Result Result
        {
            get { return result; }
            set { result = value; }
        }

        public override string ToString()
        {
            return new System.Text.StringBuilder().Append(Address).Append(" [").Append(Result).Append("]").ToString();
        }
    }
}

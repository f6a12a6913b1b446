/*
 * Holds an address together with the Result of checking it, as a mutable pair with no validation;
 * ToString renders it as the address followed by the result in square brackets.
 */
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal class CheckedAddress
    {
        private Address address;
        private Result result;

        public CheckedAddress()
        {
        }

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
            // A null Address appends nothing here, so the text shrinks to the bracketed result
            // alone.
            return new StringBuilder()
                    .Append(Address)
                    .Append(" [")
                    .Append(Result)
                    .Append("]")
                    .ToString();
        }
    }
}

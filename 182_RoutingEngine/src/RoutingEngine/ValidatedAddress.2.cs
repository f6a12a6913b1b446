/*
 * Pairs an address with the Result of validating it; ToString prints them as "address [result]".
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using System.Text;

namespace PRIRORA.RoutingEngine
{
    internal class ValidatedAddress
    {
        public Address Address { get; set; }

        public Result Result { get; set; }

        public override string ToString()
        {
            return new StringBuilder().Append(Address).Append(" [").Append(Result).Append("]").ToString();
        }
    }
}

/*
 * Mutable holder that pairs an address with the result of checking it. The destination check fills
 * both values through an object initializer, and the sorted lists and address pairs read them
 * back.
 */
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// An address with its routing result.
    /// </summary>
    internal class ResourceLayoutBuilderType
    {
        private Address address;
        private Result result;

        public ResourceLayoutBuilderType()
        {
        }

        /// <summary>
        /// Address
        /// </summary>
        public Address Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        /// <summary>
        /// Result
        /// </summary>
        public Result Result
        {
            get { return this.result; }
            set { this.result = value; }
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Formats as the address followed by the result in brackets, so an address A with
            // result Ok gives "A [Ok]".
            StringBuilder builder = new StringBuilder().Append(this.Address).Append(" [").Append(this.Result).Append("]");
            return builder.ToString();
        }
    }
}

/*
 * Holds one address together with the validation result it received, and prints both together for
 * tracing.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Text;

    using SolraLor;

    internal class ValidatedAddress
    {
        private Address address;

        private Result result;

        public Address Address
        {
            get { return this.address; }
            set { this.address = value; }
        }
        public Result Result
        {
            get { return this.result; }
            set { this.result = value; }
        }

        public override string ToString()
        {
            // Prints as the address followed by the result in square brackets.
            return new StringBuilder().Append(this.Address).Append(" [").Append(this.Result).Append("]").ToString();
        }        
    }
}

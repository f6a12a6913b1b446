/*
 * Mutable holder pairing an Address with the Result of validating it. The builder classes fill it
 * in and the pairing code compares its Result. ToString renders the address followed by the result
 * in brackets, for example "addr [Ok]".
 */
namespace PRIRORA.RoutingEngine
{
    using System.Text;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    
    
    internal class NetworkResolverActivityService
    {
        
        private Address address;
        
        private Result result;
        
        public NetworkResolverActivityService()
        {
        }
        
        public Address Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }
        
        public Result Result
        {
            get
            {
                return this.result;
            }
            set
            {
                this.result = value;
            }
        }
        
        public override string ToString()
        {
            return new StringBuilder().Append(this.Address).Append(" [").Append(this.Result).Append("]").ToString();
        }
    }
}

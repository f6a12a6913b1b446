namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;

    using PRIRORA.SolraLor;

    /// <summary>
    /// An <see cref="IEnumerator{T}"/> used to establish generic "connections" to
    /// output domains.
    /// </summary>
    internal sealed class ValidatedDestinationAddresses : ValidatedAddresses
    {
        /// <summary>
        /// Initializes new instance of the <see cref="ValidatedDestinationAddresses"/> class.
        /// </summary>
        public ValidatedDestinationAddresses(DestinationDomainsValidator domainsValidator, IEnumerable<Address> addresses)
               : base(domainsValidator.Execute(addresses))
        {
        }
    }
}

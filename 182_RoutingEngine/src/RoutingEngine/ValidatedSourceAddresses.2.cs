namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;

    using PRIRORA.SolraLor;

    /// <summary>
    /// An <see cref="IEnumerator{T}"/> used to establish generic "connections" from
    /// input domains.
    /// </summary>
    internal sealed class ValidatedSourceAddresses : ValidatedAddresses
    {
        /// <summary>
        /// Initializes new instance of the <see cref="ValidatedSourceAddresses"/> class.
        /// </summary>
        public ValidatedSourceAddresses(SourceDomainsValidator domainsValidator, IEnumerable<Address> addresses)
            : base(domainsValidator.Execute(addresses))
        {
        }
    }
}

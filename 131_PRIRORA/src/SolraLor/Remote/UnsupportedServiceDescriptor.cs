namespace PRIRORA.SolraLor.Remote
{
    using System;

    using PRIRORA.RemotingFramework;

    /// <summary>
    /// A service descriptor which does not describe any service type or service contract type.
    /// </summary>
    internal abstract class UnsupportedServiceDescriptor : IDescribesService
    {
        /// <summary>
        /// Gets an object describing the type of service this descriptor describes; always throws.
        /// </summary>
        public Type ServiceType => throw new NotSupportedException();

        /// <summary>
        /// Gets an object describing the type of service contract this descriptor describes; always throws.
        /// </summary>
        public Type ServiceContractType => throw new NotSupportedException();
    }
}

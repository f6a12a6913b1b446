namespace PRIRORA.SolraLor.Remote
{
    using System;

    /// <summary>
    /// Describes a service by its type and the type of its service contract.
    /// </summary>
    public interface IDescribesService
    {        
        /// <summary>
        /// Gets an object describing the type of service this descriptor describes.
        /// </summary>
        Type ServiceType { get; }

        /// <summary>
        /// Gets an object describing the type of service contract this descriptor describes.
        /// </summary>
        Type ServiceContractType { get; }
    }
}

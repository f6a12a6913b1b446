namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// An <see cref="IEnumerator{T}"/> that contains and exposes the result of an address validation.
    /// </summary>
    /// <remarks>
    /// <see cref="Addresses"/> presents expanded routing arrays (<see cref="FlattenedAddresses"/> follow
    /// a combining routing process.
    /// </remarks>
    internal abstract class ValidatedAddresses
    {
        #region Constructor (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidatedAddresses"/> class using a generator
        /// of <see cref="AddressValidation"/> arrays.
        /// </summary>
        /// <param name="addressesGenerator">
        /// An <see cref="IEnumerable{T}"/> to pull values from.
        /// </param>
        protected ValidatedAddresses(IEnumerable<AddressValidation[]> addressesGenerator)
        {
            // The generator is fully enumerated here. This is where Execute's validation runs and
            // where its ArgumentException surfaces.
            this.Addresses = addressesGenerator.ToArray();

            // Only component addresses are kept, so the flattened list lines up one-to-one with
            // the pairs built by Combine. I/O addresses stay visible only through Addresses.
            this.FlattenedAddresses = this.Addresses
                .SelectMany(arr => arr)
                .Where(addr => addr.Address.IsComponent)
                .ToArray();
        }

        #endregion Constructor

        #region Public Properties (2)

        /// <summary>
        /// Gets the expanded <see cref="AddressValidation"/> arrays, one for each
        /// validated address.
        /// </summary>
        public AddressValidation[][] Addresses
        {
            get
            {
                return this.addresses;
            }

            private set
            {
                this.addresses = value;
            }
        }

        /// <summary>
        /// Gets the flattened <see cref="AddressValidation"/> array, containing only
        /// the validations of component addresses.
        /// </summary>
        public AddressValidation[] FlattenedAddresses
        {
            get
            {
                return this.flattenedAddresses;
            }

            private set
            {
                this.flattenedAddresses = value;
            }
        }

        #endregion Public Properties

        /// <summary>
        /// The value of the <see cref="Addresses"/> property.
        /// </summary>
        private AddressValidation[][] addresses;

        /// <summary>
        /// The value of the <see cref="FlattenedAddresses"/> property.
        /// </summary>
        private AddressValidation[] flattenedAddresses;
    }
}

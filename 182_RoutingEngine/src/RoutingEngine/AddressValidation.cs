namespace PRIRORA.RoutingEngine
{
    using System.Text;

    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;

    /// <summary>
    /// An object that contains routing validation results and a
    /// domain <see cref="Address"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// While instances of this class are likely to represent valid and resolved domains, there are
    /// no guarantees that an instance of this class represents a valid and resolvable
    /// domain address.
    /// </para>
    /// </remarks>
    internal class AddressValidation
    {
        #region Properties (2)

        /// <summary>
        /// Gets or sets the <see cref="PRIRORA.SolraLor.Address"/> of this validation.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the <see cref="PRIRORA.RoutingEngine.Result"/> for the address validation.
        /// </summary>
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
        #endregion Properties

        #region Public Methods (1)
        /// <summary>
        /// Creates a string containing a representation of this instance.
        /// </summary>
        /// <returns>A string containing a representation of this instance.</returns>
        public override string ToString()
        {
            // The result is formatted as the address followed by the result in brackets, for
            // example "addr [Ok]".
            return new StringBuilder().Append(this.Address).Append(" [").Append(this.Result).Append(']')
                .ToString();
        }

        #endregion Public Methods

        #region Fields

        /// <summary>
        /// The <see cref="PRIRORA.SolraLor.Address"/> of this validation.
        /// </summary>
        private Address address;

        /// <summary>
        /// The <see cref="PRIRORA.RoutingEngine.Result"/> for the address validation.
        /// </summary>
        private Result result;
        #endregion Fields
    }
}

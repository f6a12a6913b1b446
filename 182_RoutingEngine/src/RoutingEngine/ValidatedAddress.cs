using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Stores information about validation of an <see cref="Address"/> for operations
    /// involving domain objects.
    /// </summary>
    class ValidatedAddress
    {
        #region Private Fields

        Address address;
        Result result;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the <see cref="PRIRORA.SolraLor.Address"/> being validated.
        /// </summary>
        public Address Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Gets or sets the result of validating this validated address.
        /// </summary>
        public Result Result
        {
            get { return result; }
            set { result = value; }
        }
        #endregion

        public override string ToString()
        {
            // For example, an address A with result Ok prints as "A [Ok]".
            return new StringBuilder().Append(Address).Append(" [").Append(Result).Append("]").ToString();
        }
    }
}

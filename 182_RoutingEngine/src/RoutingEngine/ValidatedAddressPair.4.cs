namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A simple tuple class for a source and destination <see cref="AddressValidation"/>.
    /// </summary>
    /// <remarks>
    /// Although the underlying properties are publically accessible, code outside of this class
    /// is not allowed to set these values.
    /// </remarks>
    internal class ValidatedAddressPair : INetDecoratable
    {
        #region Properties (4)

        /// <summary>
        /// Gets the <see cref="AddressValidation"/> for the source of a routing operation.
        /// </summary>
        public AddressValidation Source
        {
            get
            {
                return this.source;
            }
            private set
            {
                this.source = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="AddressValidation"/> for the destination of a routing operation.
        /// </summary>
        public AddressValidation Dest
        {
            get
            {
                return this.dest;
            }
            private set
            {
                this.dest = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ValidatedAddressPair"/> details a route
        /// that can be made. This value is <c>true</c> if <c>Source.Result</c> is equal to
        /// <see cref="Result"/>.<see cref="Result.Ok"/> and <c>Dest.Result</c> is equal to
        /// <see cref="Result"/>.<see cref="Result.Ok"/> or <c>ChangesExistingRoute</c> is
        /// <c>true</c>.
        /// </summary>
        public bool IsRoutable
        {
            get
            {
                // Pairs that are missing either side are never routable.
                if (this.Source is null || this.Dest is null)
                {
                    return false;
                }

                // A replacement counts as routable only when the source itself is Ok.
                return this.Source.Result == Result.Ok && (this.Dest.Result == Result.Ok || this.ChangesExistingRoute);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ValidatedAddressPair"/> is valid but details a
        /// route that will modify a existing route. This value is <c>true</c> if
        /// <c>Dest.Result</c> is equal to <see cref="Result"/>.<see cref="Result.ReplacesExistingRoute"/>.
        /// </summary>
        public bool ChangesExistingRoute
        {
            get
            {
                // This is true only for a destination result of ReplacesExistingRoute. IsRoutable
                // relies on it to accept destinations that are not Ok.
                return this.Dest != null && this.Dest.Result == Result.ReplacesExistingRoute;
            }
        }

        #endregion Properties

        #region Public Methods (2)

        /// <summary>
        /// Gets all validated address pairs presented by an instance of
        /// <see cref="ValidatedSourceAddresses"/> and an instance of <see cref="ValidatedDestinationAddresses"/>.
        /// </summary>
        /// <param name="outputAddresses">The
        /// <see cref="ValidatedSourceAddresses"/> to derive the source from.
        /// </param>
        /// <param name="inputAddresses">
        /// The <see cref="ValidatedDestinationAddresses"/> to derive the
        /// destination from.
        /// </param>
        /// <returns>
        /// An <see cref="IEnumerable{T}"/> of validated address pairs.
        /// </returns>
        public static IEnumerable<ValidatedAddressPair> Combine(ValidatedSourceAddresses outputAddresses, ValidatedDestinationAddresses inputAddresses)
        {
            PriroraAssert.Assert(outputAddresses != null);
            PriroraAssert.Assert(inputAddresses != null);

            // Sources and destinations are paired by position. Zip stops at the shorter list, so
            // any extra entries on either side are silently dropped. For example, 3 sources and 2
            // destinations give 2 pairs.
            return outputAddresses.FlattenedAddresses.Zip(
                inputAddresses.FlattenedAddresses, 
                (sourceValidation, destValidation) => new ValidatedAddressPair
                                                  {
                                                      Source = sourceValidation,
                                                      Dest = destValidation
                                                  });
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// A string that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return new StringBuilder()
                .Append("ValidatedAddressPair ")
                .Append('[').Append(this.Source).Append(']')
                .Append('[').Append(this.Dest).Append(']')
                .ToString();
        }

        /// <summary>
        /// Gets a decorated <see cref="string"/> representation of this instance in the context of
        /// a <see cref="NetManager"/>.
        /// </summary>
        /// <param name="netManager">The <see cref="NetManager"/> to use as a context.</param>
        /// <param name="flags">Flags to influence the decorated string.</param>
        /// <returns>
        /// A decorated string representation of this instance.
        /// </returns>
        /// <remarks>
        /// Domain addresses are not always valid, nor are they necessarily registered
        /// with the domains of an instance of <see cref="NetManager"/>.
        /// </remarks>
        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            // Lookup is given each address directly, and Source and Dest are dereferenced without
            // a null check.
            return new StringBuilder()
                   .Append("ValidatedAddressPair ")
                   .Append('[').Append(netManager.Domains.Lookup(this.Source.Address)).Append(']')
                   .Append('[').Append(netManager.Domains.Lookup(this.Dest.Address)).Append(']')
                   .ToString();
        }
        #endregion Public Methods

        #region Fields

        /// <summary>
        /// Contains the value of the <see cref="Source"/> property.
        /// </summary>
        private AddressValidation source;

        /// <summary>
        /// Contains the value of the <see cref="Dest"/> property.
        /// </summary>
        private AddressValidation dest;

        #endregion Fields
    }
}

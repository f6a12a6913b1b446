using System;
using System.Linq;
using System.Text;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Metadata and data pertaining only to a Domain.
    /// </summary>
    public class OwnershipDomainData : ParameterData
    {
        /// <summary>
        /// The domain is asserted non-null at construction and is used to build the component ID.
        /// </summary>
        private readonly Domain domain;

        /// <summary>
        /// Initializes a new instance of the <see cref="OwnershipDomainData"/> class.
        /// </summary>
        /// <param name="domain">Ownership domain.</param>
        /// <param name="state">User object.</param>
        public OwnershipDomainData(Ownership.Domain domain, object state)
            : base(state)
        {
            // Without a domain, BuildComponentId would throw when it reads Domain.Id.
            PriroraAssert.Assert(domain != null);

            this.domain = domain;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OwnershipDomainData"/> class.
        /// </summary>
        /// <param name="domain">Ownership domain.</param>
        /// <param name="resultCode">Result code.</param>
        /// <param name="state">User object.</param>
        public OwnershipDomainData(Ownership.Domain domain, ResultCode resultCode, object state)
            : base(resultCode, state)
        {
            PriroraAssert.Assert(domain != null);

            this.domain = domain;
        }

        /// <summary>
        /// Gets the ownership domain.
        /// </summary>
        public Ownership.Domain Domain { get { return domain; } }

        /// <inheritdoc/>
        public override ComponentId BuildComponentId(ParameterId parameterId)
        {
            // The component is keyed by parameter, domain ID and domain index, so domains that
            // share an ID stay distinct by their index.
            return new ComponentId(parameterId, Domain.Id, Domain.Index);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Only the domain, the state and any non-OK result are shown; an OK result is left out
            // to keep output short.
            if (Domain != null) sb.Append(Domain);
            if (State != null) sb.Append(" [").Append(State).Append("]");
            if (ResultCode != ResultCode.Ok) sb.Append("[Result: ").Append(ResultCode).Append("]");
            return sb.ToString();
        }
    }
}

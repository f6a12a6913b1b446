using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Collection of <see cref="ParameterData"/>, which relate to a particular <see cref="ParameterId"/>, and
    /// potentially a set of index and or channel values, together with the result code from the device and
    /// raw data.
    /// </summary>
    public sealed class ParameterStateCollection
    {
        /// <summary>
        /// The states array may be null, meaning none; the States property hides that by returning
        /// an empty sequence.
        /// </summary>
        private readonly ParameterId parameterId;
        private readonly ParameterData[] states;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterStateCollection"/> class.
        /// </summary>
        /// <param name="parameterId">Parameter ID.</param>
        /// <param name="states">Data representations array.</param>
        public ParameterStateCollection(ParameterId parameterId, IEnumerable<ParameterData> states = null)
        {
            this.parameterId = parameterId;
            // The input is copied into an array so that later changes to the caller's sequence do
            // not affect this collection.
            this.states = states?.ToArray();
        }

        /// <summary>
        /// Gets the parameter ID.
        /// </summary>
        public ParameterId ParameterId { get { return parameterId; } }

        /// <summary>
        /// Gets the collection of states.
        /// </summary>
        public IEnumerable<ParameterData> States { get { return states ?? Enumerable.Empty<ParameterData>(); } }

        /// <summary>
        /// Merges this collection with another.
        /// </summary>
        /// <param name="other">Collection to merge with this one.</param>
        /// <returns>A new <see cref="ParameterStateCollection"/> instance.</returns>
        public ParameterStateCollection Merge(ParameterStateCollection other)
        {
            PriroraAssert.Assert(other != null);

            // If the parameters differ, the result is null instead of an exception, so callers
            // must check for null.
            if (other.ParameterId != this.ParameterId)
                return null;

            // The other side's states are materialised once so that counting them and combining
            // them use the same data.
            var otherStates = other.States.ToArray();
            // When the other collection is empty, this same instance comes back rather than a new
            // one.
            if (otherStates.Length == 0)
                return this;

            // This collection's states come first, followed by the other's, so merging three then
            // two gives five states in that order.
            IEnumerable<ParameterData> combined = states == null ? otherStates : Enumerables.Flatten(states, otherStates);

            return new ParameterStateCollection(this.ParameterId, combined);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return new StringBuilder()
                .AppendLine(this.ParameterId.ToString())
                .AppendLine(this.States.AsString(multiLine: true, delimiter: " "))
                .ToString();
        }
    }
}

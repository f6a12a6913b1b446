using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{

    /// <summary>
    /// Holds a source and destination <see cref="DeviceHelperEditorSerializer"/> object.
    /// </summary>
    internal class AssistantListEditorSerializer : INetDecoratable
    {
        private DeviceHelperEditorSerializer source;
        private DeviceHelperEditorSerializer dest;

        #region Properties

        /// <summary>
        /// Gets a source <see cref="DeviceHelperEditorSerializer"/> object.
        /// </summary>
        /// <value>A <see cref="DeviceHelperEditorSerializer"/> that represents the source.</value>
        public DeviceHelperEditorSerializer Source
        {
            get { return source; }
            private set { source = value; }
        }

        /// <summary>
        /// Gets a destination <see cref="DeviceHelperEditorSerializer"/> object.
        /// </summary>
        /// <value>A <see cref="DeviceHelperEditorSerializer"/> that represents the destination.</value>
        public DeviceHelperEditorSerializer Dest
        {
            get { return dest; }
            private set { dest = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets a value indicating whether both source and destination validation results are Ok or
        /// the Destination result is ReplaceExistingRoute since the request
        /// will force the existing route to be replaced.
        /// </summary>
        /// <value>A boolean value indicating if both validation results are Ok.</value>
        public bool OrderIconAndReplaceBuilder
        {
            get
            {
                // A pair with a missing side never counts as valid.
                if (Source == null || Dest == null)
                    return false;
                var sourceIsOk = Source.Result == Result.Ok;
                // A destination that will replace an existing route counts as acceptable, since
                // the request forces the replacement.
                var destIsOk = Dest.Result == Result.Ok ||
                               ReduceDockingPaneAndReplaceBuilder;
                return sourceIsOk && destIsOk;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the result corresponds to a replace
        /// condition.
        /// </summary>
        /// <value>Value indicating whether the result corresponds to a replace condition.</value>
        public bool ReduceDockingPaneAndReplaceBuilder
        {
            get { return Dest != null && Dest.Result == Result.ReplacesExistingRoute; }
        }

        public static IEnumerable<AssistantListEditorSerializer> SaveEmulatorAndReplaceBuilder(
            SolutionSetEditorSerializer listBuilder,
            ConditionEventArgsEditorSerializer destinationBuilder)
        {
            // Asserted only; a null builder still reaches the Zip call.
            PriroraAssert.Assert(listBuilder != null);
            PriroraAssert.Assert(destinationBuilder != null);

            // Sources and destinations are paired by position in their flattened lists; Zip stops
            // at the shorter list, so extra entries on either side are dropped silently.
            return listBuilder.FlattenedAddresses.Zip(destinationBuilder.FlattenedAddresses,
                                            (src, dest) =>
                                                new AssistantListEditorSerializer
                                                {
                                                    Source = src,
                                                    Dest = dest
                                                });
        }

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("ValidatedAddressPair ");
            builder.Append("[").Append(Source).Append("]");
            builder.Append("[").Append(Dest).Append("]");
            return builder.ToString();
        }

        /// <summary>
        /// Gets a fully decorated string representation.
        /// </summary>
        /// <returns>The decorated string representation.</returns>
        public string ToDecoratedString(DecoratedStringFlags flags)
        {
            // Looks up both addresses, so Source and Dest must be set; a pair from the zip always
            // has both.
            return new StringBuilder()
                .Append("ValidatedAddressPair ")
                .Append("[")
                .Append(NetManager.Instance.Domains.Lookup(Source.Address))
                .Append("]")
                .Append("[")
                .Append(NetManager.Instance.Domains.Lookup(Dest.Address))
                .Append("]")
                .ToString();
        }

        #endregion Methods
    }
}

using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents the data exchanged between two <see cref="Node"/> to 
    /// and from a query and update object respectively by the Outline routing algorithm
    /// </summary>
    /// <typeparam name="TQuery">Type of the underlying query <see cref="Path"/></typeparam>
    /// <typeparam name="TUpdate">Type of the underlying update <see cref="Path"/></typeparam>
    public class DeviceSiteServerLayout<TQuery, TUpdate>
        where TQuery : FormSetServerLayout
        where TUpdate : FormSetServerLayout
    {
        private IEnumerable<TQuery> queries;
        private IEnumerable<TUpdate> updates;

        /// <summary>
        /// Gets or sets the query <see cref="Path"/> exchanged.
        /// </summary>
        public IEnumerable<TQuery> AttachNode
        {
            get { return queries; }
            // ToArray snapshots the sequence, so later changes to the caller's source are not seen
            // and lazy queries are evaluated only once. Null is kept as null.
            set { queries = value == null ? null : value.ToArray(); }
        }

        /// <summary>
        /// Gets or sets the update <see cref="Path"/> exchanged.
        /// </summary>
        public IEnumerable<TUpdate> InsertSymbol
        {
            get { return updates; }
            // Same snapshot rule as AttachNode. Null stays null.
            set { updates = value == null ? null : value.ToArray(); }
        }
    }
}

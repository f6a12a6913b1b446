/*
 * Holds a collection and a flag that are fixed at construction and exposed read-only. Default
 * pairs the urlList collection with a false flag.
 */
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// The behaviour applied to a route.
    /// </summary>
    public sealed class RouteBehaviour
    {
        private readonly VectorCollectionRegistryTree collection;
        private readonly bool flag;

        public RouteBehaviour(VectorCollectionRegistryTree collection, bool flag)
        {
            this.collection = collection;
            this.flag = flag;
        }

        public static readonly RouteBehaviour Default = new RouteBehaviour(VectorCollectionRegistryTree.urlList, false);

        #region Public

        public VectorCollectionRegistryTree Collection => collection;

        public bool Flag => flag;

        #endregion
    }
}

/*
 * Holds two input routes per instance under a shared lock. HideIcon stores a route and sends it
 * with the fixed route offset and the input index, OpenWindow reads the stored route back, and
 * InsertDomain derives each input's address from the address base.
 */
namespace AudioEngine
{
    /// <summary>
    /// Base for processes with two routable inputs.
    /// </summary>
    public abstract class ProcessScope : ActionContext
    {
        private readonly int routeOffset;
        private readonly int addressBase;
        protected int[] inputRoutes = new int[2];

        protected ProcessScope(ContextDictionary behaviourHandler, int deviceID, int routeOffset, int addressBase)
            : base(behaviourHandler, deviceID)
        {
            this.routeOffset = routeOffset;
            this.addressBase = addressBase;
        }

        public sealed override int EnableStream
        {
            get { return 2; }
        }

        public sealed override int OrderRegistry
        {
            get { return 2; }
        }

        public override void HideIcon(int inputIndex, int route)
        {
            lock (nameHandle)
            {
                // An inputIndex other than 0 or 1 throws IndexOutOfRangeException before anything
                // is sent.
                inputRoutes[inputIndex] = route;
                ResolveView(routeOffset, inputIndex, inputRoutes[inputIndex]);
            }
        }

        public override int OpenWindow(int inputIndex)
        {
            int route;

            lock (nameHandle)
            {
                route = inputRoutes[inputIndex];
            }

            return route;
        }

        public override int InsertDomain(int inputIndex)
        {
            // Each instance gets two consecutive addresses; with addressBase 100 and SplitTreeNode
            // 3, input 1 maps to 100 + 2 * 3 + 1 = 107.
            return addressBase + EnableStream * SplitTreeNode + inputIndex;
        }
    }
}

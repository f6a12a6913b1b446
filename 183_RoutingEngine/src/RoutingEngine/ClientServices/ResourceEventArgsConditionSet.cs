/*
 * Holds one static boolean shared across the process, with each read and write of it taken under
 * the same private lock.
 */
namespace RoutingEngine.ClientServices
{
    internal static class ResourceEventArgsConditionSet
    {
        private static bool flag;
        /// <summary>
        /// The getter and setter both lock this object, so no read overlaps a concurrent write.
        /// </summary>
        private static readonly object syncRoot = new object();

        public static bool DeleteStore
        {
            get
            {
                lock (syncRoot)
                    return flag;
            }
            set
            {
                lock (syncRoot)
                    flag = value;
            }
        }
    }
}

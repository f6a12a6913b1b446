/*
 * Keeps a single static flag, exposed as RebuildServer, that can be read or set from any thread;
 * each access takes the same private lock.
 */
namespace RoutingEngine.ClientServices
{
    internal static class SelectionTreeMethodTree
    {
        #region Interface.
        /// <summary>
        /// Получить/Определить признак, что обработка сообщений отключена. </summary> 
        public static bool RebuildServer
        {
            get
            {
                lock (syncRoot)
                    return isDisabled ;
            }

            set
            {
                lock (syncRoot)
                    isDisabled = value ;
            }
        }
        #endregion
    
        #region Private members.
        private static readonly object syncRoot =
            new object();
        /// <summary>
        /// Starts false, since static bool fields default to false.
        /// </summary>
        private static bool isDisabled;
        #endregion
    }
}

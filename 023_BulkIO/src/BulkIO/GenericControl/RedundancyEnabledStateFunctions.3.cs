/*
 * Creates redundancy-enabled-state functions for MADI ports and pairs them. Ports at even host
 * indices get a main function and ports at odd indices get a backup. LinkPairs then points each
 * backup at the main function just before it in the controller array.
 */
namespace BulkIO.GenericControl
{
    #region Usings
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.BulkIO.GenericControl.Functions;
    #endregion

    internal static class RedundancyEnabledStateFunctions
    {
        #region Constants
        /// <summary>
        /// One shared builder gives every function the same suffix, with "Secondary" inserted for
        /// secondary ports.
        /// </summary>
        private static readonly FunctionNameBuilder NameBuilder = new FunctionNameBuilder("PortRedundancyEnabledState");
        #endregion

        public static RedundancyEnabledStateFunction Create ( MadiPortDriver port, int instance, int index )
        {
            var functionId = new PRIRORA.NetworkTypes.FunctionId(RedundancyEnabledStateFunctions.NameBuilder.BuildName(port), port.Regularity, instance, index);
            // Example: IndexOnHost 4 yields a main function and IndexOnHost 5 a backup.
            if (port.IndexOnHost % 2 == 0)
            {
                return new MainRedundancyEnabledStateFunction(functionId, port);
            }

            return new BackupRedundancyEnabledStateFunction(new PRIRORA.NetworkTypes.FunctionId(RedundancyEnabledStateFunctions.NameBuilder.BuildName(port), port.Regularity, instance, index), port);
        }

        /// <summary>
        /// Links each backup redundancy function to the main function of its pair.
        /// </summary>
        /// <param name="portControllers"> The port controllers. </param>
        public static void LinkPairs(MadiPortController[] portControllers)
        {
            // Controllers must come as main-then-backup pairs with an even count. An odd count
            // throws IndexOutOfRangeException at i + 1, and a non-backup at an odd position throws
            // NullReferenceException.
            for (var i = 0; i < portControllers.Length; i += 2)
            {
                // A non-main function at an even position is not an error here; it just leaves the
                // backup's MainFunction null.
                var mainFunction = portControllers[i].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
                (portControllers[i + 1].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction).MainFunction = mainFunction;
            }
        }
    }
}

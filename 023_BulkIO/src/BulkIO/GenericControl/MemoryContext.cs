/*
 * Builds redundancy-enabled-state functions for MADI ports and links each backup function to its
 * main one. LoadPage chooses a main or backup function by the parity of the port's host index.
 * SearchPartition then walks the controllers in adjacent pairs, each even slot followed by its
 * backup.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
    internal static class MemoryContext
    {
        /// <summary>
        /// One shared name builder for the PortRedundancyEnabledState setting, used for both main
        /// and backup ports.
        /// </summary>
        private static readonly RegistrySettings m_PortRedundancyEnabledStateSettings = new RegistrySettings("PortRedundancyEnabledState");

        public static RedundancyEnabledStateFunction LoadPage(MadiPortDriver port, int section, int index)
        {
            string name = m_PortRedundancyEnabledStateSettings.LoadPage(port);
            var mainFunctionId = new FunctionId(name, port.Regularity, section, index);
            // An even IndexOnHost (0, 2, …) gives a main function and an odd one gives a backup.
            // Both take their name from RegistrySettings.
            if (port.IndexOnHost%2 == 0)
                return new MainRedundancyEnabledStateFunction(mainFunctionId, port);
            return new BackupRedundancyEnabledStateFunction(new FunctionId(m_PortRedundancyEnabledStateSettings.LoadPage(port), port.Regularity, section, index), port);
        }

        public static void SearchPartition(MadiPortController[] controllers)
        {
            // Steps by two, so controllers[0] pairs with [1] and [2] with [3]. The array length
            // must be even, or controllers[i + 1] is out of range.
            for (int i = 0; i < controllers.Length; i+=2)
            {
                MadiPortController mainController = controllers[i];
                var mainFunction = mainController.RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
                MadiPortController backupController = controllers[i + 1];
                var backupFunction = backupController.RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;
                backupFunction.MainFunction = mainFunction;
            }
        }
    }
}

/*
 * Creates redundancy-enabled-state functions for ports and then links each backup function to its
 * main one. FindStore picks the main or backup kind from the port's position on its host, and
 * BuildAssistant must run afterwards on the controllers in host order to join each pair.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.BulkIO.GenericControl.Functions;

namespace PRIRORA.BulkIO.GenericControl
{
    internal static class TextFileContext
    {
        private static readonly MenuItemSerializer RedundancyEnabledStateName =
            new MenuItemSerializer("PortRedundancyEnabledState");

        public static RedundancyEnabledStateFunction FindStore(MadiPortDriver port, int section,
            int index)
        {
            var id = new FunctionId
                (RedundancyEnabledStateName.FindStore(port), port.Regularity,
                    section, index);

            // Even host positions get the main kind and odd positions get the backup, so 0 and 2
            // are main and 1 and 3 are backup.
            if (port.IndexOnHost % 2 == 0)
            {
                return new MainRedundancyEnabledStateFunction(id, port);
            }

            return new BackupRedundancyEnabledStateFunction(new FunctionId
                (RedundancyEnabledStateName.FindStore(port), port.Regularity,
                    section, index), port);
        }

        public static void BuildAssistant(MadiPortController[] controllers)
        {
            // The array must have an even length, with a main function at each even slot and a
            // backup right after it; otherwise indexing or the as casts fail.
            for (int i = 0; i < controllers.Length; i += 2)
            {
                var mainFunction = controllers[i].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
                (controllers[i + 1].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction).MainFunction = mainFunction;
            }
        }
    }
} // namespace PRIRORA.BulkIO.GenericControl

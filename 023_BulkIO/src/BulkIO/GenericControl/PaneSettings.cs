/*
 * Creates the redundancy-enabled-state function for a port and later links each backup function to
 * its main partner; a port with an even IndexOnHost gets a main function, an odd one a backup
 * function.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Extensions;

namespace BulkIO.GenericControl
{
    internal static class PaneSettings
    {
        private static readonly ActivityHelper NameBuilder = new ActivityHelper("PortRedundancyEnabledState");

        public static RedundancyEnabledStateFunction PublishAssistant(MadiPortDriver port,
            int deviceIndex, int index)
        {
            var functionId = new FunctionId(NameBuilder.PublishAssistant(port),
                port.Regularity, deviceIndex, index);
            // For example, IndexOnHost 4 yields a main function and IndexOnHost 5 a backup
            // function.
            if (port.IndexOnHost % 2 == 0)
            {
                return new MainRedundancyEnabledStateFunction(functionId, port);
            }

            var backupFunctionId = new FunctionId(NameBuilder.PublishAssistant(port),
                port.Regularity, deviceIndex, index);

            return new BackupRedundancyEnabledStateFunction(backupFunctionId, port);
        }

        public static void DeleteStore(MadiPortController[] controllers)
        {
            const int step = 2;

            // Expects controllers ordered in pairs, the main one at each even position and its
            // backup at the following odd position; the as-casts yield null for any other type.
            for (var i = 0; i < controllers.Length; i += step)
            {
                var mainFunctionFunction = controllers[i]
                    .RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
                var backupFunctionFunction = controllers[i + 1]
                    .RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;
                backupFunctionFunction.MainFunction = mainFunctionFunction;
            }
        }
    }
}

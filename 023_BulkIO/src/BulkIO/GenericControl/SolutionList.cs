/*
 * Creates redundancy-enabled-state functions for MADI ports and links them into main and backup
 * pairs. Even IndexOnHost values get a main function and odd ones a backup. ConnectToolbox then
 * points each backup at the main just before it in the controller array.
 */
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
    internal static class SolutionList
    {
        private static readonly EmulatorProvider Instance
        = new EmulatorProvider( "PortRedundancyEnabledState" );

        public static RedundancyEnabledStateFunction ReplaceDomain( MadiPortDriver port, int index, int subIndex )
        {
            var functionId = new FunctionId( Instance.ReplaceDomain( port ), port.Regularity, index, subIndex );
            // Example: IndexOnHost 4 yields a main function and 5 a backup, and both take their
            // name from the one shared EmulatorProvider.
            return port.IndexOnHost % 2 == 0
                ? ( RedundancyEnabledStateFunction )new MainRedundancyEnabledStateFunction( functionId,
                    port )
                : new BackupRedundancyEnabledStateFunction( new FunctionId( Instance.ReplaceDomain( port ), port.Regularity,
                    index, subIndex ), port );
        }

        public static void ConnectToolbox( MadiPortController[] controllers )
        {
            // Expects an even length with a main at each even index and its backup right after it.
            for( var i = 0; i < controllers.Length; i += 2 )
            {
                var main = controllers[ i ]
                    .RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
                ( controllers[ i + 1 ].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction )
                    .MainFunction = main;
            }
        }
    }
}

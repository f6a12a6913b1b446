/*
 * Adds a LiSt console command that prints the configured BlacklightPortMode of each primary
 * Blacklight port controller. RebuildServer walks the controller collection, numbers the
 * DirectoryProvider entries from zero in enumeration order and collects their modes in a map.
 * CheckDatabase then prints one line per entry. These numbers are the same positions the Set
 * command resolves by filtering the same kind of collection for DirectoryProvider.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Blacklight.GenericControl
{
    internal class IconInvoker
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parentCmdLevel">
        /// The parent cmd level.
        /// This should be the Blacklight cmd level itself.
        /// Must not be null.
        /// </param>
        /// <param name="blacklightPortControllers">
        /// The Blacklight Port Controllers to report on.
        /// </param>
        public IconInvoker(CmdLevel parentCmdLevel, IEnumerable<TemplateToken> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            // The collection is kept by reference and only enumerated when the command runs.
            this.blacklightPortControllers = blacklightPortControllers;
            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured BlacklightPortMode for all blacklight ports.", OnListCmd));
        }

        #endregion // Constructors

        #region Console Command Events

        /// <summary>
        /// Exceptions from reading a port's mode are caught here, so only their message is printed.
        /// </summary>
        private void OnListCmd(UserArgumentValues args)
        {
            try
            {
                RebuildServer(args);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode: {0}",
                    exception.Message);
            }
        }

        #endregion

        #region Event Handling

        public void RebuildServer(UserArgumentValues args)
        {
            // The index advances only for DirectoryProvider entries. For controllers
            // [DirectoryProvider A, ProcessInfo B, DirectoryProvider C], A gets 0 and C gets 1,
            // and B is skipped.
            int index = 0;
            Dictionary<int, BlacklightPortMode> blacklightPortModeMap = new Dictionary<int, BlacklightPortMode>();
            foreach (DirectoryProvider directoryProvider in
                blacklightPortControllers.Where(controller => controller is DirectoryProvider))
            {
                // The cast holds because a DirectoryProvider is always built on a
                // PrimaryBlacklightPortDriver.
                BlacklightPortMode portMode = ((PrimaryBlacklightPortDriver)directoryProvider.SelectQueueAndPublishLine).ConfiguredBlacklightPortMode.BlacklightPortMode;
                blacklightPortModeMap.Add(index++, portMode);
            }

            CheckDatabase(blacklightPortModeMap);
        }

        #endregion

        #region Private Utility Methods

        /// <summary>
        /// If no controller is a DirectoryProvider, the map is empty and nothing is printed.
        /// </summary>
        public void CheckDatabase(Dictionary<int, BlacklightPortMode> blacklightPortModeMap)
        {
            foreach (int index in blacklightPortModeMap.Keys)
            {
                BlacklightPortMode portMode = blacklightPortModeMap[index];
                Console.WriteLine(String.Format("BlacklightPortController at index {0} has Configured BlacklightPortMode: {1}", index, portMode));
            }
        }

        #endregion // Private Utility Methods

        #region Private Fields

        private readonly IEnumerable<TemplateToken> blacklightPortControllers;

        #endregion
    }
}

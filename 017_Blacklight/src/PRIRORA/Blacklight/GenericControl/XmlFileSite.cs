/*
 * Adds a LiSt console command that prints the PhysicalPortMode of each primary Blacklight port
 * controller. RebuildServer enumerates the controller collection, gives each DirectoryProvider a
 * zero-based number in the order met and stores its physical mode in a map. CheckDatabase prints
 * one line per stored entry. These numbers match the index the PhysicalPortMode Set command
 * accepts, because that command filters the collection for DirectoryProvider in the same way.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Blacklight.GenericControl
{
    internal class XmlFileSite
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
        public XmlFileSite(CmdLevel parentCmdLevel, IEnumerable<TemplateToken> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            // The collection reference is stored as is, and its contents are read each time the
            // command runs.
            this.blacklightPortControllers = blacklightPortControllers;
            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured PhysicalPortMode for all blacklight ports.", OnListCmd));
        }

        #endregion // Constructors

        #region Console Command Events

        private void OnListCmd(UserArgumentValues args)
        {
            // Any exception while reading a driver's physical mode is caught, and only its message
            // is printed.
            try
            {
                RebuildServer(args);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured PhysicalPortMode: {0}",
                    exception.Message);
            }
        }

        #endregion

        #region Event Handling

        public void RebuildServer(UserArgumentValues args)
        {
            // Only DirectoryProvider entries consume a number. For [ProcessInfo,
            // DirectoryProvider, DirectoryProvider], the two providers are listed as 0 and 1.
            int index = 0;
            Dictionary<int, PhysicalPortMode> blacklightPortModeMap = new Dictionary<int, PhysicalPortMode>();
            foreach (DirectoryProvider directoryProvider in
                blacklightPortControllers.Where(controller => controller is DirectoryProvider))
            {
                // The cast is valid because DirectoryProvider is only constructed with a
                // PrimaryBlacklightPortDriver.
                PhysicalPortMode portMode = ((PrimaryBlacklightPortDriver)directoryProvider.SelectQueueAndPublishLine).PhysicalPortMode.PhysicalPortMode;
                blacklightPortModeMap.Add(index++, portMode);
            }

            CheckDatabase(blacklightPortModeMap);
        }

        #endregion

        #region Private Utility Methods

        /// <summary>
        /// An empty map, when no primary controllers exist, produces no output at all.
        /// </summary>
        public void CheckDatabase(Dictionary<int, PhysicalPortMode> blacklightPortModeMap)
        {
            foreach (int index in blacklightPortModeMap.Keys)
            {
                PhysicalPortMode portMode = blacklightPortModeMap[index];
                Console.WriteLine(String.Format("BlacklightPortController at index {0} has Configured PhysicalPortMode: {1}", index, portMode));
            }
        }

        #endregion // Private Utility Methods

        #region Private Fields

        private readonly IEnumerable<TemplateToken> blacklightPortControllers;

        #endregion
    }
}

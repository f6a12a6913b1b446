using System;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl {
    /// <summary>
    /// Registers "LiStModes", which prints the valid PhysicalPortMode values. It keeps no state, so
    /// the handlers are static.
    /// </summary>
    class PartitionCollection {
        public PartitionCollection(CmdLevel parentCmdLevel) {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum PhysicalPortMode.", OrderResource));
        }

        /// <summary>
        /// Error-Safely list all entries of enum PhysicalPortMode.
        /// </summary>
        /// <param name="userArgumentValues">unused</param>
        private static void OrderResource(UserArgumentValues userArgumentValues) {
            // Turns any failure from the helper into a console message.
            try {
                AddCommand(userArgumentValues);
            } catch (Exception e) {
                Console.WriteLine($"Encountered an error listing all entries of enum PhysicalPortModes: {e.Message}");
            }
        }

        /// <summary>
        /// List all entries of enum PhysicalPortMode.
        /// </summary>
        /// <param name="userArgumentValues">unused</param>
        public static void AddCommand(UserArgumentValues userArgumentValues) {
            CheckComponent();
        }

        /// <summary>
        /// implementation detail for command interface method: List all entries of enum PhysicalPortMode.
        /// </summary>
        public static void CheckComponent() {
            // The list comes from the helper, so it matches the check that the "Set" command
            // applies.
            Console.WriteLine("Valid PhysicalPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidPhysicalPortModes());
        }
    }
}

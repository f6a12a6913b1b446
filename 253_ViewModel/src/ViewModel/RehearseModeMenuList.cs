using System;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Builds the page you see when, from the home page, you press "Rehearse Mode".
    /// </summary>
    internal sealed class RehearseModeMenuList : FileAttributePartitionOptions
    {
        /// <summary>
        /// Per-slot toggles are created for slots 1 to 8 inclusive; the slot number is both the
        /// label and the variant.
        /// </summary>
        private const int RecorderSlotCount = 8;
        /// <summary>
        /// Shared regularity, location and function name for the per-slot rehearse items built
        /// through CreateFunction.
        /// </summary>
        private const AssignerRegularity FunctionRegularity = AssignerRegularity.PerConsole;
        private const AssignerFunctionLocation FunctionLocation = AssignerFunctionLocation.AudioServer;
        private const string RehearseFunctionName = "RecorderSlotRehearseEngaged";

        /// <summary>
        /// Just a no-op default contructor which defeats the "csharp:S1118" warning.
        /// </summary>
        public RehearseModeMenuList()
        {
        }

        /// <summary>
        /// The page always has a root; if neither option flag is set, it is returned with no
        /// children.
        /// </summary>
        public static MenuListNode GetRehearseModeBranch()
        {
            // Create a partial node for the Rehearse Mode dropdown
            MenuListNode root = DisposeAssembly("Rehearse Mode");
            // The global item comes first, then slots 1 through RecorderSlotCount in ascending
            // order.
            if (Options.Options.HasPerRecorderRehearseMode)
            {
                // Add a global functions to the path
                root.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global", "PressHold.GlobalRehearseMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, null, null)));

                // Add a toggle for rehearse mode to every slot
                foreach (SoftKeyFunctionMenuItem function in Enumerable.Range(1, RecorderSlotCount).Select(CreateRehearseFunction))
                {
                    root.AddChild(new FunctionMenuListNode(function));
                }
            }

            // This block can follow the per-recorder block on the same page when both flags are
            // set. Items are appended after the slot toggles.
            if (Options.Options.HasGlobalRecordReturnInSwitching)
            {
                // Add a global functions to the path
                root.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global Reh Enabled", "PressHold.RehearseMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, null, null)));

                // Add toggles for rehearse mode for each rehearse group
                const int rehearseGroupCount = 4;
                // Groups are numbered from 1, giving labels "Reh Group 1 Enabled" to "Reh Group 4
                // Enabled" and functions "PressHold.RehearseGroup1" to "PressHold.RehearseGroup4".
                for (int i = 1; i <= rehearseGroupCount; ++i)
                {
                    root.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem($"Reh Group {i} Enabled", $"PressHold.RehearseGroup{i}", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, null, null)));
                }
            }
            return root;
        }

        /// <summary>
        /// Creates a rehearse mode desk function for an individual recorder.
        /// </summary>
        /// <param name="slot">The individual recorder for the rehearse mode function.</param>
        ///
        /// <returns>The rehearse mode function.</returns>
        private static SoftKeyFunctionMenuItem CreateRehearseFunction(int slot)
        {
            // The invariant culture keeps the label as plain digits, so slot 3 gives label "3"
            // with variant 3.
            return CreateFunction(slot.ToString(CultureInfo.InvariantCulture), RehearseFunctionName, slot);
        }

        /// <summary>
        /// Creates a function menu item for a desk function.
        /// </summary>
        ///
        /// <param name="label">
        ///     String containing the label to be assigned to the desk function.
        /// </param>
        /// <param name="function">
        ///     String containing the function to be assigned to the desk function.
        /// </param>
        /// <param name="variant">
        ///     Variant to be assigned to the desk function.
        /// </param>
        ///
        /// <returns>Menu containing the function that has been created.</returns>
        private static SoftKeyFunctionMenuItem CreateFunction(string label, string function,  int variant = 0)
        {
            // Path regular is always 0 and the item is not mapped to a path; only the variant
            // tells the slots apart.
            return new SoftKeyFunctionMenuItem(label, function, AssignerRegularity.PerConsole, 0, variant, AssignerFunctionLocation.AudioServer, false, null, null);
        }
    }
}

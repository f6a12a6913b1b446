using System.Linq;
using System.Globalization;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.SoftKeys;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel
{
    /// <summary>
    /// Menu display generator for "Rehearse" mode
    /// </summary>
    internal sealed class PaneHelperServerLayout : TeltanexSerializerServerLayout
    {
        /// <summary>
        /// Number of recorder slots
        /// </summary>
        private const int RecorderSlotCount = 8;

        /// <summary>
        /// Regularity of the rehearse soft keys
        /// </summary>
        private const AssignerRegularity RehearseRegularity = AssignerRegularity.Toggle;

        /// <summary>
        /// Function location of the recorder slot rehearse soft keys
        /// </summary>
        private const AssignerFunctionLocation RehearseLocation = AssignerFunctionLocation.Recorder;

        /// <summary>
        /// Backend function of the recorder slot rehearse soft keys
        /// </summary>
        private const string RecorderSlotRehearseFunction = "RecorderSlotRehearseEngaged";

        /// <summary>
        /// "Rehearse" soft key function group
        /// </summary>
        public static SoftKeyFunctionMenuNode CheckIcon()
        {
            // The group node comes from FormatDialog, so its item and display text are whatever
            // that factory gives; only the children are built here.
            var group = FormatDialog("Rehearse Mode");
            // The global switch is added first so it sits ahead of the slot toggles; it uses the
            // short item constructor, so it carries no slot number or recorder location.
            group.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem(
                    "Global",
                    "GlobalRehearseModeSwitch",
                    AssignerRegularity.Toggle
                    )));
            // Range(1, RecorderSlotCount) yields slots 1 to 8, never 0, so no slot item shares the
            // default slot number used by CreateRehearseItem.
            foreach (var regular in Enumerable.Range(1, RecorderSlotCount).Select(CreateRecorderSlotItem))
            {
                // Each slot item becomes a leaf node; with the global switch the group holds nine
                // children, under the default folder limit of twelve.
                group.AddChild(new SoftKeyFunctionMenuNode(regular));
            }
            return group;
        }

        /// <summary>
        /// "Recorder Slot <i>xx</i>" Rehearse soft key menu item
        /// </summary>
        /// <param name="slotNumber">Recorder slot number</param>
        /// <returns>Recorder Slot <i>xx</i> Rehearse soft key menu item</returns>
        private static SoftKeyFunctionMenuItem CreateRecorderSlotItem(int slotNumber)
        {
            // Invariant culture keeps the slot label as plain digits, for example "3", whatever
            // the display culture is.
            var slotName = slotNumber.ToString(CultureInfo.InvariantCulture);
            // The slot number doubles as the item label, so slot 3 is shown as "3" and targets the
            // recorder slot rehearse function.
            return CreateRehearseItem(slotName, RecorderSlotRehearseFunction, slotNumber);
        }

        /// <summary>
        /// Create a rehearse SoftKeyFunctionMenuItem from slot parameters
        /// </summary>
        /// <param name="name">Slot name</param>
        /// <param name="function">Slot rehearse backend function</param>
        /// <param name="slotNumber">recorder slot number</param>
        /// <returns>Rehearse soft key menu item</returns>
        private static SoftKeyFunctionMenuItem CreateRehearseItem(string name, string function, int slotNumber = 0)
        {
            // Every rehearse item is a toggle at the recorder location; the fourth argument is
            // fixed at 0 and the slot number follows it.
            return new SoftKeyFunctionMenuItem(
                name,
                function,
                AssignerRegularity.Toggle,
                0,
                slotNumber,
                RehearseLocation);
        }
    }
}

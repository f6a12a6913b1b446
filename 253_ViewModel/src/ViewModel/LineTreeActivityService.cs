using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Provides a menu list node containing menu items to switch on/off the global rehearse mode
    /// and the rehearse modes on each of the individual recorders, and a press and hold
    /// rehearse mode switch
    /// </summary>
    internal sealed class LineTreeActivityService : DriveActivityService
    {
        /// <summary>
        /// Recorders are numbered 1 to this value. Each gets its own rehearse button.
        /// </summary>
        private const int RecorderCount = 8;

        private const AssignerRegularity Regularity = AssignerRegularity.Monitor;

        private const AssignerFunctionLocation Location = AssignerFunctionLocation.Button;

        private const string RehearseEngagedKey = "RecorderSlotRehearseEngaged";

        public LineTreeActivityService()
        { } // End of constructor

        // Builds the rehearse mode menu
        public static MenuListNode ListControl()
        {
            var rootNode = FormatToolbox("Rehearse Mode");

            // The global switch and the per-recorder buttons appear together, only when
            // per-recorder rehearse mode is available.
            if (Options.Options.HasPerRecorderRehearseMode)
            {
                rootNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Global", "GlobalRehearseModeSwitch", Regularity, 0, 0, AssignerFunctionLocation.Led)));

                // Produces buttons labelled "1" to "8", in order.
                foreach (var button in Enumerable.Range(1, RecorderCount).Select(LoadPlaybackButton))
                {
                    rootNode.AddChild(new FunctionMenuListNode(button));
                }
            }

            // Independent of the per-recorder option. With neither option set, the menu is
            // returned empty.
            if (Options.Options.HasGlobalRecordReturnInSwitching)
            {
                rootNode.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                                    "Rehearse",
                                    "PressHold.RehearseMode",
                                    Regularity, 0, 0, Location)));
            }
            return rootNode;
        } // End of method ListControl

        // Helper method returns appropriate function button for the playback number
        private static SoftKeyFunctionMenuItem LoadPlaybackButton(int playbackNumber)
        {
            // The playback number is used both as the label (invariant culture) and as the regular
            // argument.
            return LoadContainer(playbackNumber.ToString(CultureInfo.InvariantCulture), RehearseEngagedKey, playbackNumber);
        } // End of method LoadPlaybackButton

        private static SoftKeyFunctionMenuItem LoadContainer(string label, string functionKey, int regular = 0)
        {
            // The fourth argument is always 0 here. The playback number goes in the fifth
            // position, so callers must pass it as regular and not in label order.
            return new SoftKeyFunctionMenuItem(label, functionKey, Regularity, 0, regular, Location);
        } // End of method LoadContainer
    }
}

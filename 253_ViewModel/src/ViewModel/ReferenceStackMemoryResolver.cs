/*
 * Builds the "Rehearse Mode" menu node from two independent Options flags. With per-recorder
 * rehearse mode it adds a Global switch followed by one item per recorder numbered 1 to 8. With
 * global record return in switching it appends a press-hold Rehearse item. Both sets can appear
 * together, and with neither flag the node is returned empty.
 */
using System.Globalization;
using System.Linq;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class ReferenceStackMemoryResolver : MenuItemAttributeMemoryResolver
    {
        private const int recorderCount = 8;
        private const AssignerRegularity globalRegularity = AssignerRegularity.Global;
        private const AssignerFunctionLocation pathLocation = AssignerFunctionLocation.Path;
        private const string rehearseEngagedAction = "RecorderSlotRehearseEngaged";

        public ReferenceStackMemoryResolver()
        {
        }

        public static MenuListNode ProcessImage()
        {
            var button = DisposeBitmap("Rehearse Mode");
            if (Options.Options.HasPerRecorderRehearseMode)
            {
                button.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Global", "GlobalRehearseModeSwitch", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.NextAudioInput)));
                
                // Enumerable.Range(1, 8) yields 1 through 8. Each recorder number becomes both the
                // label and the index argument, so recorder 3 gives label "3" with index 3.
                foreach (var item in Enumerable.Range(1, 8).Select(CreateRecorderRehearseItem))
                {
                    button.AddChild(new FunctionMenuListNode(item));
                }
            }
            if (Options.Options.HasGlobalRecordReturnInSwitching)
            {
                button.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rehearse", "PressHold.RehearseMode", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Path)));
            }

            return button;
        }

        private static SoftKeyFunctionMenuItem CreateRecorderRehearseItem(int recorder)
        {
            return CreateGlobalPathItem(recorder.ToString(CultureInfo.InvariantCulture), rehearseEngagedAction, recorder);
        }

        /// <summary>
        /// The regular number is always 0, and the index defaults to 0 when omitted, so only the
        /// per-recorder items carry a non-zero index.
        /// </summary>
        private static SoftKeyFunctionMenuItem CreateGlobalPathItem(string label, string action, int index = 0)
        {
            return new SoftKeyFunctionMenuItem(label, action, AssignerRegularity.Global, 0, index, AssignerFunctionLocation.Path);
        }
    }
}

/*
 * Supplies one soft key function item, a console-wide MIDI event reset run on the audio server, as
 * a standalone menu node; each call to GetAutomationRangeBranch returns a new node.
 */
namespace ViewModel
{
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    internal class AutomationRangeMenuList : PathSettingsDatabaseEditor
    {
        public MenuListNode GetAutomationRangeBranch()
        {
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "MIDI Event Reset",
                    "MidiReset",
                    AssignerRegularity.PerConsole,
                    0,
                    0,
                    AssignerFunctionLocation.AudioServer,
                    false));
        }
    }
}

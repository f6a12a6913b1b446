/*
 * Returns a single "MIDI Event Reset" function node rather than a submenu, creating a new node on
 * each call.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal class SolutionDictionaryViewOptions : XmlFileViewOptions
    {
        public SolutionDictionaryViewOptions() { }

        public MenuListNode BatchBuildDrive()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MIDI Event Reset", "MidiReset"));
        }
    }
}

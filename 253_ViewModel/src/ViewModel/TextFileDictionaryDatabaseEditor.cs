namespace ViewModel
{
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    internal class TextFileDictionaryDatabaseEditor : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Returns a new node on every call.
        /// </summary>
        public MenuListNode EditView()
        {
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    "MIDI Event Reset",
                    "MidiReset",
                    AssignerRegularity.ShowFile,
                    0,
                    0));
        }
    }
}

namespace ViewModel
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    /// <summary>
    /// Provides the MIDI event reset menu item for 
    /// the console
    /// </summary>
    internal class StubLayoutBookmarkConverter : ContextFactoryBookmarkConverter
    {
        //Menu option for MIDI reset
        public MenuListNode ShowDirectory()
        {
            return
                new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem(
                        "MIDI Event Reset",
                        "MidiReset",
                        AssignerRegularity.UserSwitch,
                        0,
                        0,
                        AssignerFunctionLocation.ControlRoom));
        }
    }
}

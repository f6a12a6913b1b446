using PRIRORA.GUIUtils.Collections;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Converts between an item in an array of bools and the words "ON"/"OFF"
    /// </summary>
    public class BoolSwitchElementAtIndexConverter : ElementAtIndexConverter<bool, string>
    {
        /// <summary>
        /// A single shared instance, so the markup can refer to it without creating a new one.
        /// </summary>
        private static readonly BoolSwitchElementAtIndexConverter s_instance = new BoolSwitchElementAtIndexConverter();

        public static BoolSwitchElementAtIndexConverter Instance { get { return s_instance; } }
        
        protected override string DefaultValue()
        {
            return "OFF";
        }

        /// <summary>
        /// False uses the same text as DefaultValue, so an off switch and the default both show
        /// "OFF".
        /// </summary>
        protected override string ConvertValue(bool value)
        {
            return value ? "ON" : DefaultValue();
        }
    }
}

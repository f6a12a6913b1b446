/*
 * String version of ElementAtIndexConverter that supplies "NOT SET" as its default value and
 * exposes one shared instance.
 */
using PRIRORA.GUIUtils.Collections;


namespace PRIRORA.FrontPanel.IOSetup
{
    public class StringParameterElementAtIndexConverter : ElementAtIndexConverter<string>
    {
        /// <summary>
        /// Shared by every caller of Instance; the public constructor still permits separate
        /// instances.
        /// </summary>
        private static readonly StringParameterElementAtIndexConverter s_instance = new StringParameterElementAtIndexConverter();
        public static StringParameterElementAtIndexConverter Instance { get { return s_instance; } }

        protected override string DefaultValue()
        {
            return "NOT SET";
        }

        public StringParameterElementAtIndexConverter()
        {
        }
    }
}

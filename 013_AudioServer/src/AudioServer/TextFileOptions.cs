using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterp;

namespace AudioServer
{
    /// <summary>
    /// This class implements a generic function to enable the required date to be set
    /// </summary>
    class TextFileOptions : TextGenericFunction
    {
        /// <summary>
        /// The default is a fixed placeholder text; UpdateHardware still passes whatever text is
        /// current to the system date setter.
        /// </summary>
        private static readonly TextValueEventArgs defaultValue = new TextValueEventArgs("todo");

        private static readonly string[] categorySet = new[] { "Date", "Set system date" };

        public TextFileOptions(FunctionId functionId)
            : base(TextFileOptions.defaultValue, false)
        {
            // Call base class method to set the necessary functions for the correct operation of the base class
            this.SetFunctions(
                new TextGenericAssignerFunction(functionId, TextFileOptions.categorySet, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Each applied text value goes straight to the system time manager as the new system date.
        /// </summary>
        protected override void UpdateHardware()
        {
            PRIRORA.AudioServer.SystemTime.SystemTimeManager.TheInstance.SetSystemDate(this.CurrentTextValue.TxtValue);
        }
    }
}

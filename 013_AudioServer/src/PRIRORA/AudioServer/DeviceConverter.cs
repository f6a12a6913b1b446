using System.Linq;
using PRIRORA.AudioServer.SystemTime;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer
{
    /// <summary>
    /// A GenericFunction derived from GenericFunction which keeps control of the system time, including settings
    /// for how it behaves.
    /// </summary>
    internal class DeviceConverter : TextGenericFunction
    {
        #region #### constructor & finaliser ########################################################################

        /// <summary>
        /// Create a new DeviceConverter instance.
        /// </summary>
        public DeviceConverter(FunctionId functionId)
            : base(outputLength, false)
        {
            // Create functions to expose to the system.
            GenericAssignerFunction optionsLockdownAssignerFunction =
                   new TextGenericAssignerFunction(functionId, lastColor, this);
            // This function keeps no stored value and joins no group. All three blocks are handed
            // to SetFunctions together.
            GenericStorage simpleStorage = new NoGenericStorage(this);
            GenericGrouping simpleGrouping = new NoGenericGrouping(this);
            SetFunctions(optionsLockdownAssignerFunction, simpleStorage, simpleGrouping);
        }

        #endregion

        /// <summary>
        /// The maximum length of string returned by TxtValue.
        /// </summary>
        private static readonly TextValueEventArgs outputLength = new TextValueEventArgs("00:00:00"); 

        /// <summary>
        /// The labels for this generic function when it is displayed on the console.
        /// </summary>
        private static readonly string[] lastColor
            = new[] { "Time", "Set system time" }; 

        /// <summary>
        /// Updates the hardware parameters to match the currently stored settings.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The text goes to the system clock as it stands. Its length is capped by the
            // "00:00:00" sample in outputLength, so input is expected in that shape.
            SystemTimeManager.TheInstance.SetSystemTime(CurrentTextValue.TxtValue);
        }
    }
}

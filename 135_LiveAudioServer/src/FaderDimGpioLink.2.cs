/*
 * Exposes one GPIO number as a fader-dim console function for a given index. The base receives a
 * false default value and an identity built from the FaderDim regularity and the index. The
 * constructor then attaches a switch function, showfile storage for live GPIO links and no
 * grouping. SoloGpiLink builds one of these per index on odd GPIO numbers (index 2 gets 3).
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    /// <summary>
    /// Link to GPI Function for Fader Dim
    /// </summary>
    public sealed class FaderDimGpioLink : LocalGpioLinkGenericFuncion
    {
        /// <summary>
        /// Shared by every instance as the starting value, so a new link begins switched off.
        /// </summary>
        private static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;

        public FaderDimGpioLink(int index, bool isValid, ushort gpioNumber)
            : base(s_defaultValue, new NetworkFunctionId("FaderDim",         
                                                          AssignerRegularity.FaderDim, 
                                                          index, 
                                                          0, 
                                                          AssignerFunctionLocation.ConsoleFunction), 
                                                          gpioNumber)
        {
            SwitchGenericAssignerFunction switchFunction;
            // The switch is kept in a local so its validity can be changed after SetFunctions, and
            // its label embeds the GPIO number, so gpioNumber 3 gives "Link to GPI 3".
            SetFunctions(switchFunction = new SwitchGenericAssignerFunction("SoloGpiDimLink", 
                                                      AssignerRegularity.FaderDim,
                                                      index, 
                                                      0, 
                                                      new[] { "GLNK", "Link to GPI " + gpioNumber }, 
                                                      this),
                            new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.LiveGpioLinks),
                            new NoGenericGrouping(this));

            // Validity is only ever cleared here, so a valid link keeps the switch function's own
            // default.
            if (isValid == false)
            {
                switchFunction.SetValidity(false);
            }
        }
    }
}

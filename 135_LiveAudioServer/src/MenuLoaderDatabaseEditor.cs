/*
 * Defines one solo GPI dim link as a "FaderDim" network function that starts false. It exposes a
 * SoloGpiDimLink switch labelled "GLNK" and "Link to GPI n", stored in the show file under
 * SoloGpio with no grouping, and it is marked invalid when created disabled.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    /// <summary>
    /// Button identifer is Name + Index (passed in at instantiation)
    /// </summary>
    public sealed class MenuLoaderDatabaseEditor : LocalGpioLinkGenericFuncion
    {
        private static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;
        public MenuLoaderDatabaseEditor(int index, bool enabled, ushort gpiNumber) : base(s_defaultValue, new NetworkFunctionId("FaderDim", AssignerRegularity.SoloGpiDimLink, index, 0, AssignerFunctionLocation.Model), gpiNumber)
        {
            SwitchGenericAssignerFunction switchFunction;
            // The switch is kept in a local so its validity can be set after SetFunctions has been
            // given all three parts.
            SetFunctions(
              switchFunction = new SwitchGenericAssignerFunction("SoloGpiDimLink",
                AssignerRegularity.SoloGpiDimLink, index, 0, new[]
                {"GLNK", "Link to GPI " + gpiNumber},
                this),                
              new ShowfileStorageGenericStorage(this,GenericStorageProjectItemType.SoloGpio),
              new NoGenericGrouping(this));

            // When disabled, only the switch's validity is cleared; the link itself is still built
            // and registered.
            if (!enabled)
                ((PRIRORA.AssignerLib.DisableableAssignerFunction)switchFunction).SetValidity(false);
        }
    }
}

/*
 * Dim half of a per-index pair of GPI link functions for the wing-and-core range. It binds a
 * FaderDim network function at the given index to a GPI number and offers a switch labelled with
 * that number. Its setting is stored in the show file, and it uses no grouping.
 */
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;
using PRIRORA.ColorsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.CentreSectionLib;
namespace LiveAudioServer
{
    public sealed class SoloGpiDimLinkFunction : LocalGpioLinkGenericFuncion {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public SoloGpiDimLinkFunction(int index, bool enabled, ushort gpiNumber)
            : base(
				DefaultValue, new NetworkFunctionId(
				"FaderDim", AssignerRegularity.WingAndCore,
				index, 0, AssignerFunctionLocation.CentreSection),
				gpiNumber)
        {
            SwitchGenericAssignerFunction directSwitch;
            // directSwitch is assigned inside the argument list so the enabled check below can
            // reach the switch.
            this.SetFunctions(
                directSwitch = new SwitchGenericAssignerFunction(
                    "SoloGpiDimLink",
                    AssignerRegularity.WingAndCore,
                    index,
                    0,
                    new[]
                        {
                            "GLNK",
                            "Link to GPI " + gpiNumber.ToString()
                        },
                    this),
                new ShowfileStorageGenericStorage(
                    this,
                    GenericStorageProjectItemType.LinkedFunctions),  //This type means that storage is saved in the Show-file.
                new NoGenericGrouping(this));

            // A disabled function is still fully built. Only its switch is marked invalid.
            if (!enabled) {
                directSwitch.SetValidity(false);
            }
        }
    }
}

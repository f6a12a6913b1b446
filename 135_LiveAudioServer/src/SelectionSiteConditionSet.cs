/*
 * A local GPIO-linked generic function, identified as FaderDim at the given index, that starts
 * false. It wires in a SoloGpiDimLink switch with showfile storage and no grouping.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.GPIOLogic;

namespace LiveAudioServer
{
    public sealed class SelectionSiteConditionSet : LocalGpioLinkGenericFuncion
    {
        static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;

        public SelectionSiteConditionSet(int index, bool isValid, ushort gpiNumber) 
		: base(s_defaultValue, 
             new NetworkFunctionId(
                "FaderDim",
                AssignerRegularity.SoloGpiDimLinkAudioServerGeneric,
                index,
                0,
                AssignerFunctionLocation.Local), gpiNumber)
        {
            SwitchGenericAssignerFunction switchFunction;
            // The switch is assigned inside the SetFunctions call, so it can still be marked
            // invalid afterwards.
            SetFunctions(switchFunction = new SwitchGenericAssignerFunction(
                    "SoloGpiDimLink",
                    AssignerRegularity.SoloGpiDimLinkAudioServerGeneric,
                    index,
                    0,
                    new string[] { "GLNK", "Link to GPI " + gpiNumber },
                    this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.SoloGpiDimLink),
                new NoGenericGrouping(this));

            // An invalid entry is still built in full; only its switch function is marked invalid.
            if (!isValid)
            {
                switchFunction.SetValidity(false);
            }
        }
    }
}

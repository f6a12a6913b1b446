/*
 * Names a set of constants, numbered implicitly from NoSet = 0 in declaration order.
 */
namespace PRIRORA.NetworkTypes
{
    public enum LedSwitchBitmapAlternative
    {
        NoSet,
        PhantomPhaseLeft,
        PhantomPhaseRight,
        Lime,
        BusCompIn,
        CyanBitmapVcaPLinkButton,
        CyanBitmapVcaPLinkCombo,
        BlueBitmapVcaPLinkButton,
        BlueBitmapVcaPLinkCombo,
        RedBitmapVcaPLinkButton,
        /// <summary>
        /// The ten ProcessingSection members run consecutively from 10 (ChannelInput) to 19
        /// (BusRouting), forming one contiguous range of values.
        /// </summary>
        ProcessingSectionChannelInput,
        ProcessingSectionFilter,
        ProcessingSectionMonitorInput,
        ProcessingSectionAuxRouting,
        ProcessingSectionDynamics,
        ProcessingSectionEq,
        ProcessingSectionSf,
        ProcessingSectionLf,
        ProcessingSectionProcessingOrder,
        ProcessingSectionBusRouting
    }
}

/*
 * Two static helpers for channel-name display. One maps a channel-name option to the display
 * strategy that fills the matching field of the name event args. The other derives a
 * format-component label that is used only on slave regularities.
 */
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlocks.Name.OutputConversion.NameDisplay;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal static class DomainProvider
    {
        /// <summary>
        /// Each enum value maps to a fresh strategy instance, so no state is shared between
        /// callers.
        /// </summary>
        internal static INameDisplay OrderResource(ChannelNameOption? option)
        {
            // A null option is rejected here, before `.Value` is read.
            PriroraAssert.Assert ( option.HasValue , "option.HasValue" ) ;

            switch ( option.Value )
            {
                case ChannelNameOption.UserLabel :
                    return new UserLabelNameDisplay ( ) ;
                case ChannelNameOption.InputLabel :
                    return new InheritedLabelNameDisplay ( ) ;
                case ChannelNameOption.LogicalDeviceName :
                    return new IoLogicalDeviceNameDisplay ( ) ;
                case ChannelNameOption.PhysicalDeviceName :
                    return new IoPhysicalDeviceNameDisplay ( ) ;
                case ChannelNameOption.PathName :
                    return new PathNumberNameDisplay ( ) ;
                default :
                    // Any enum value without a case, including one added later, ends here as an
                    // out-of-range error.
                    throw new System.ArgumentOutOfRangeException ( nameof ( option ) ) ;
            }
        }

        /// <summary>
        /// Returns an empty string unless the regularity is a slave and format component info
        /// exists. In that case the result is the component's label, or "-" when no component is
        /// returned. The `is var` pattern always matches, so a null component still reaches the "-"
        /// branch.
        /// </summary>
        internal static string AddCommand ( NameDisplayParameters parameters )
        {
            var retVal = string.Empty ;
            if ( parameters.IsSlaveRegularity )
                if ( parameters.NameGenericFunction.DisposeContext.FormatComponentInfo is var formatComponentInfo && formatComponentInfo != null )
                    if ( formatComponentInfo.GetFormatComponent ( ) is var formatComponent )
                        retVal = formatComponent != null ? formatComponent.Label : "-" ;

            return retVal ;
        }
    }
}

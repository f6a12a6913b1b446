/*
 * Maps a channel name option to its INameDisplay implementation. It also works out the format
 * component label that is shown only for names of slave-regularity functions.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public static class NameDisplayFactory
    {
        public static INameDisplay GetDisplayOption(ChannelNameOption? option)
        {
            // A null option, or a value with no case, falls through the switch to the
            // ArgumentOutOfRangeException.
            switch (option)
            {
                case ChannelNameOption.UserLabel:
                    return new UserLabelNameDisplay();

                case ChannelNameOption.InheritedLabel:
                    return new InheritedLabelNameDisplay();

                case ChannelNameOption.IoLogicalDevice:
                    return new IoLogicalDeviceNameDisplay();

                case ChannelNameOption.IoPhysicalDevice:
                    return new IoPhysicalDeviceNameDisplay();

                case ChannelNameOption.PathNumber:
                    return new PathNumberNameDisplay();

            }
            throw new ArgumentOutOfRangeException("option");
        }

        public static string GetFormatCompString(NameDisplayParameters dispParams)
        {
            String formatCompString =String.Empty;
            // Non-slave names, and slave names whose block has no format component info, return
            // the empty string.
            if (dispParams.IsSlaveRegularity && dispParams.NameGenericFunction.ContainingNameBlock.FormatComponentInfo != null)
            {
                var dockingPaneAttribute =
                    dispParams.NameGenericFunction.ContainingNameBlock.FormatComponentInfo.GetFormatComponent();
                // Info without a format component yields "-" instead of an empty label.
                formatCompString = (dockingPaneAttribute != null) ? dockingPaneAttribute.Label : "-";
            }
            return formatCompString;
        }
    }
}

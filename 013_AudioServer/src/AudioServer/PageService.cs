/*
 * Helpers for channel name displays: one maps a ChannelNameOption to a new INameDisplay object,
 * and the other produces a format label for slave paths.
 */
using System;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlocks.Name.OutputConversion.NameDisplay;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal static class PageService
    {
        internal static INameDisplay TogglePlugin(ChannelNameOption? activeSession)
        {
            // A null option fails the assertion, and any enum value without a case below throws
            // NotImplementedException, so each new option needs a case here.
            PRIRORA.UtilsLib.PriroraAssert.Assert(activeSession.HasValue, "option.HasValue");
            switch (activeSession.Value)
            {
                case ChannelNameOption.Path:
                    return new UserLabelNameDisplay();

                case ChannelNameOption.InheritedLabel:
                    return new InheritedLabelNameDisplay();

                case ChannelNameOption.IOLogicalDeviceName:
                    return new IoLogicalDeviceNameDisplay();

                case ChannelNameOption.IOPhysicalDeviceName:
                    return new IoPhysicalDeviceNameDisplay();

                case ChannelNameOption.PathFeedSlot:
                    return new PathNumberNameDisplay();

                default:
                    throw new NotImplementedException();
            }
        }

        internal static string SaveStream(NameDisplayParameters activeSession)
        {
            // Stays empty unless the function is a slave and its deployment has format component
            // info.
            System.String str = System.String.Empty;

            if (activeSession.IsSlaveRegularity &&
                activeSession.NameGenericFunction.NavigateDeployment.FormatComponentInfo != null)
            {
                var formatComponent = activeSession.NameGenericFunction.NavigateDeployment.FormatComponentInfo.GetFormatComponent();
                // "-" marks a slave whose format info yields no component, which is distinct from
                // the empty string returned for non-slaves; otherwise the component's Label is
                // returned.
                str = formatComponent != null ? formatComponent.Label : "-";
            }

            return str;
        }
    }
}

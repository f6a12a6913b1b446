/*
 * Builds, when the console has DAW control, one LED-driven group swapper for each DAW control MIDI
 * port. Each swapper gets only the function group specifiers whose DAW channel maps to that port,
 * and it offers two pages: a normal page with no function, and a mute-mode page tied to that
 * port's SendMuteMode function on the audio server.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared
{
    public static class DawGroupHelper
    {
        public static void BuildDawPathStripFunctionPanelGroupSwapper(AssignerGroups.FunctionGroupSpecifier[] dawPathGroupSpecifiers)
        {
            if (Options.Options.HasDawControl)
            {
                // Each PerDawControlMidiPort regular is passed in as dawNum, and AddCommand
                // compares it against the port that a specifier's channel maps to.
                NetworkTypes.AssignerRegularity.PerDawControlMidiPort.AllRegulars().ForEach(dawNum => AddCommand(dawNum, dawPathGroupSpecifiers));
            }
        }

        private static void AddCommand(int dawNum, AssignerGroups.FunctionGroupSpecifier[] groupSpecifiers)
        {
            // Specifiers on channels of other ports are dropped, so a port with no matching
            // channels still gets a swapper, built with an empty array.
            var matchingSpecifiers = groupSpecifiers.Where(fgs => PRIRORA.UIConfig.DawPortChanMapping.PortForDawChan(fgs.Regular) == dawNum).ToArray();
            new AssignerGroups.LedDrivenGroupSwapper(
                ".DawFPGroupLedCtrl",
                "StripFPSection.DawControl.SubSection",
                "dawFunctionPanelPageSwap",
                matchingSpecifiers,
                new[] { new AssignerGroups.LedDrivenGroupSwapper.FunctionDetails(null, "StripFPSection.DawControl.Page.Normal", null),
                new AssignerGroups.LedDrivenGroupSwapper.FunctionDetails(new NetworkTypes.NetworkFunctionId("SendMuteMode", NetworkTypes.AssignerRegularity.PerDawControlMidiPort, dawNum, 0, NetworkTypes.AssignerFunctionLocation.AudioServer), "StripFPSection.DawControl.Page.MuteMode", null) });
        }
    }
}

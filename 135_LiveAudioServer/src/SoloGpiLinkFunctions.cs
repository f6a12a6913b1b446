/*
 * Creates and holds a mute link and a dim link for every solo bus regular, and switches all of
 * them together when broadcast solo mode changes.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public class SoloGpiLinkFunctions
    {
        private readonly List<LocalGpioLinkGenericFuncion> linkFunctions = new List<LocalGpioLinkGenericFuncion>();

        public SoloGpiLinkFunctions(bool valid)
        {
            for (int s = AssignerRegularity.PerSoloBus.Min(); s <= AssignerRegularity.PerSoloBus.Max(); s++)
            {
                // Each bus gets an adjacent GPIO pair, with dim on the odd number and mute on the
                // even one: bus 1 uses 1 and 2, and bus 3 uses 5 and 6.
                linkFunctions.Add(new SoloGpiMuteLinkFunction(s, valid, (ushort)(s * 2)));
                linkFunctions.Add(new SoloGpiDimLinkFunction(s, valid, (ushort)(s * 2 - 1)));
            }
        }

        public void OnBroadcastSoloModeChanged(object sender, EventArgs e)
        {
            // Events with any other argument type are ignored; otherwise every held link receives
            // the current broadcast solo mode flag through Enable.
            BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs args = e as BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs;
            if (args != null)
            {
                foreach (LocalGpioLinkGenericFuncion function in linkFunctions) function.Enable(args.InBroadcastSoloMode);
            }
        }
    }
}

/*
 * Creates a mute link and a dim link function for each function id in the SoloGPIOLink range and
 * switches all of them on or off together when broadcast solo mode changes.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.GPIOLogic;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public class ControlLayoutEditorSerializer
    {
        #region Globals
        private readonly System.Collections.Generic.List<LocalGpioLinkGenericFuncion> gpioLinkFunctions = new System.Collections.Generic.List<LocalGpioLinkGenericFuncion>();
        #endregion

        public ControlLayoutEditorSerializer(bool available)
        {
            // Ports interleave across ids: id n gets mute port 2n and dim port 2n-1, so id 1 uses
            // ports 2 and 1 and id 2 uses ports 4 and 3.
            for (int functionId = AssignerRegularityHelper.Min(AssignerRegularity.SoloGPIOLink); functionId <= AssignerRegularityHelper.Max(AssignerRegularity.SoloGPIOLink); functionId++)
            {
                gpioLinkFunctions.Add(new ProjectOptionsEditorSerializer(functionId, available, (ushort) (functionId*2)));
                gpioLinkFunctions.Add(new PluginInfoEditorSerializer(functionId, available, (ushort) (functionId*2 - 1)));
            }
        }

        /// <summary>
        /// Other event args are ignored; for a solo-mode change, every function receives the
        /// InBroadcastSoloMode flag through Enable.
        /// </summary>
        public void ReplaceBuilder(object sender, System.EventArgs e)
        {
            if (e is BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs)
            {
                foreach (LocalGpioLinkGenericFuncion enableableAssignerFunction in gpioLinkFunctions)
                {
                    enableableAssignerFunction.Enable(((BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs)e).InBroadcastSoloMode);
                }
            }
        }
    }
}

/*
 * Reacts to a switch value. On lights the display LED and then calls UncheckForm on the shared
 * LicenceManager, while Off only turns the LED off. Non-switch input is dropped without any trace,
 * and switch values other than On and Off match no case and do nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer
{
    internal class ExportConsoleIdForLicenceFunction : AssignerFunction
    {
        public ExportConsoleIdForLicenceFunction()
            : base("ExportConsoleIdForLicence", AssignerRegularity.DEFAULT, 0, 0, DisplayAs.SWITCH, null,
                  InputValidity.OPTIONAL, OutputValidity.OPTIONAL, DisplayUnits.NONE, LedColourType.Default, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (!(e is SwitchValueEventArgs switchValueEventArgs))
            {
                return;
            }

            switch (switchValueEventArgs.SwitchValue)
            {
                case SwitchEventType.On:
                    // The LED is sent before the manager call, so the displays already show On
                    // even if UncheckForm throws.
                    SendToDisplays(LedValueEventArgs.On);
                    Singleton<LicenceManager.LicenceManager>.Instance.UncheckForm();
                    break;

                case SwitchEventType.Off:
                    SendToDisplays(LedValueEventArgs.Off);
                    break;
            }
        }
    }
}

/*
 * Reacts to a switch value. On lights the display LED and then calls ImportLicenceDetailsData on
 * the shared LicenceManager, while Off only turns the LED off. Non-switch input returns without
 * any trace, and any other switch value matches no case.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer
{
    internal class ImportLicenceFunction : AssignerFunction
    {
        public ImportLicenceFunction()
            : base("ImportLicence", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null,
                  InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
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
                    // The LED goes On before the import call runs, so it stays lit even if that
                    // call throws.
                    SendToDisplays(LedValueEventArgs.On);
                    Singleton<LicenceManager.LicenceManager>.Instance.ImportLicenceDetailsData();
                    break;

                case SwitchEventType.Off:
                    SendToDisplays(LedValueEventArgs.Off);
                    break;
            }
        }
    }
}

/*
 * Reacts to a switch value. On lights the display LED and then calls ExitDisk on the shared
 * LicenceManager singleton, while Off only clears the LED. Its base arguments match
 * DeleteExpiredLicencesFunction, including the Min(PerConsole) value. Non-switch input and switch
 * values other than On and Off are ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.LicenceManager.AssignerFunctions
{
    public class DeleteInvalidLicencesFunction : AssignerFunction
    {
        public DeleteInvalidLicencesFunction()
            : base("DeleteInvalidLicences", AssignerRegularity.PerConsole,
                  AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), 0, DisplayAs.DisplayAsSwitch, null,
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
                    // The LED update comes first, so the displays show On even if ExitDisk then
                    // throws.
                    SendToDisplays(LedValueEventArgs.On);
                    Singleton<LicenceManager>.Instance.ExitDisk();
                    break;

                case SwitchEventType.Off:
                    SendToDisplays(LedValueEventArgs.Off);
                    break;
            }
        }
    }
}

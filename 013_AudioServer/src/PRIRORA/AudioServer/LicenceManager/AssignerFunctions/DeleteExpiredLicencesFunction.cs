/*
 * Reacts to a switch value. On lights the display LED and then calls UpdateDisk on the shared
 * LicenceManager singleton, while Off only clears the LED. Unlike the functions outside this
 * folder, it passes AssignerRegularityHelper.Min(PerConsole) to the base constructor. Non-switch
 * input and other switch values do nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.LicenceManager.AssignerFunctions
{
    public class DeleteExpiredLicencesFunction : AssignerFunction
    {
        public DeleteExpiredLicencesFunction()
            : base("DeleteExpiredLicences", AssignerRegularity.PerConsole,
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
                    // The LED is sent before UpdateDisk runs, so an exception from the manager
                    // leaves the displays showing On.
                    SendToDisplays(LedValueEventArgs.On);
                    Singleton<LicenceManager>.Instance.UpdateDisk();
                    break;

                case SwitchEventType.Off:
                    SendToDisplays(LedValueEventArgs.Off);
                    break;
            }
        }
    }
}

/*
 * Ties a console switch to licence import. A press lights the LED and calls LicenceManager's
 * import of licence details, and a release turns the LED off again.
 */
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Assigner function that imports licence details when pressed.
    /// </summary>
    internal class ImportLicenceAssignerFunction : AssignerFunction
    {
        public ImportLicenceAssignerFunction()
            : base("ImportLicence", AssignerRegularity.PerConsole, 0, 0,
                   DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid,
                   DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            // Values that are not switch events are ignored.
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
            if (switchArgs == null)
            {
                return;
            }

            switch (switchArgs.SwitchValue)
            {
                case SwitchEventType.Press:
                    // The LED is set before the import starts.
                    this.SendToDisplays(LedValueEventArgs.On);

                    Singleton<LicenceManager>.Instance.ImportLicenceDetailsData();

                    return;
                // Only press and release are handled; any other switch value leaves the LED
                // unchanged.
                case SwitchEventType.Release:
                    this.SendToDisplays(LedValueEventArgs.Off);
                    break;
            }
        }
    }
}

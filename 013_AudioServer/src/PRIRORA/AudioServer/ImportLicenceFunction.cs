using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer
{
    /// <summary>
    /// Switch that lights its LED and calls GenerateTemplate on the licence manager when pressed.
    /// </summary>
    internal class ImportLicenceFunction : AssignerFunction
    {
        public ImportLicenceFunction()
            : base("ImportLicence", AssignerRegularity.DEFAULT, 0, 0, DisplayAs.SWITCH, null,
                  InputValidity.OPTIONAL, OutputValidity.OPTIONAL, DisplayUnits.NONE, LedColourType.Default, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            // Non-switch events are ignored.
            if (!(e is SwitchValueEventArgs switchValueEventArgs))
            {
                return;
            }

            switch (switchValueEventArgs.SwitchValue)
            {
                case SwitchEventType.On:
                    SendToDisplays(LedValueEventArgs.On);
                    Singleton<LicenceManager.LicenceManager>.Instance.GenerateTemplate();
                    break;

                case SwitchEventType.Off:
                    SendToDisplays(LedValueEventArgs.Off);
                    break;
            }
        }
    }
}

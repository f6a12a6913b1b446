/*
 * Keeps one on/off flag driven by switch input and shows it on the LED: flashing when set, steady
 * when clear. Toggle flips the flag, MomentaryOn sets it and MomentaryOff clears it. The
 * constructor sends the initial steady state because the flag starts false.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.Graphics;
using PRIRORA.DisplayUtils;

namespace GraphicsAssigner
{
    public class DialogSettings : AssignerFunction
    {
        /// <summary>
        /// Starts false, so the LED starts steady.
        /// </summary>
        private bool urlAvailable;
        public DialogSettings(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, string[] containerInstance = null)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.FaderLed, null,
                   InputValidity.SingleChannel, OutputValidity.SingleChannel, DisplayUnits.Analogue, LedColourType.None, true)
        {
            if(containerInstance!=null)
                this.AddLegends(containerInstance);
            // Runs inside the constructor and uses the static LED values declared below. Static
            // initializers complete before any instance constructor runs, so both are already set.
            ReplaceAssembly();
        }

        private static readonly LedValueEventArgs versionToken = new LedValueEventArgs(LedStatus.ON, LedColourType.None, LedColourType.None);
        private static readonly LedValueEventArgs fontCollection = new LedValueEventArgs(LedStatus.Flashing, LedColourType.None, LedColourType.None);

        private void ReplaceAssembly()
        {
            this.SendToDisplays(urlAvailable ? DialogSettings.fontCollection : DialogSettings.versionToken);
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs x = e as SwitchValueEventArgs;
            if (x != null)
            {
                // Only the three recognised switch types mark a change. Other switch types send
                // nothing. A MomentaryOn while the flag is already set still resends the flashing
                // state.
                bool dirtyData = false;
                if (x.SwitchValue == SwitchEventType.Toggle)
                {
                    urlAvailable = !urlAvailable;
                    dirtyData = true;
                }
                else if (x.SwitchValue == SwitchEventType.MomentaryOn)
                {
                    urlAvailable = true;
                    dirtyData = true;
                }
                else if (x.SwitchValue == SwitchEventType.MomentaryOff)
                {
                    urlAvailable = false;
                    dirtyData = true;
                }
                if (dirtyData)
                    this.ReplaceAssembly();
            }
        }
    }
}

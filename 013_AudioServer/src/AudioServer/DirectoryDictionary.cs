/*
 * A read-only real display of the DSP sample rate. The constructor pushes the current rate once
 * and subscribes to rate changes, and each change event sends the actual sample rate to the
 * displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.AudioUtilsLib;

namespace AudioServer
{
    internal class DirectoryDictionary : ReadonlyRealAssignerFunction
    {
        public DirectoryDictionary(string nameToken, string[] reasonCount, double syncObjectLength)
            : base(nameToken, AssignerRegularity.No, 0, 0, DisplayAs.RealDisplayOnly, syncObjectLength)
        {
            AddLegends(reasonCount);
            var c = DspEngine.AddCommand.ClockControl;
            c.SampleRateChanged += c_SampleRateChanged;
            // This initial push lets the displays show a value before any change event arrives.
            ActOnChange(c.SampleRate);
        }

        private void c_SampleRateChanged(ClockControl.SampleRateData newClock)
        {
            ActOnChange(newClock.ActualSampleRate);
        }

        private void ActOnChange(double newValue)
        {
            SendToDisplays(new RealValueEventArgs(newValue));
        }
    }
}

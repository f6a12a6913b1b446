using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A sample rate: shows the rate that its function displays and sends it a chosen rate.
    /// </summary>
    public class SampleRateAssignerControlViewModel : EnumAssignerControlViewModel<SampleRate>
    {
        public void RequestSetInServer(SampleRate sampleRate)
        {
            RequestSetValue(sampleRate);
        }
    }
}

/*
 * Write-only sample rate setter, taking a double, for a process.
 */
namespace PRIRORA.AudioEngineLib
{
    public interface ISampleRateAwareProcess
    {
        double SampleRate { set; }
    }
}

/*
 * Write-only gain setter for a process, taking a double.
 */
namespace PRIRORA.AudioEngineLib
{
    public interface IGainProcess
    {
        double Gain { set; }
    }
}

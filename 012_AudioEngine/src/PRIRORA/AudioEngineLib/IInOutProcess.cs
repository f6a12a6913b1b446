/*
 * Write-only flag that switches a process in or out.
 */
namespace PRIRORA.AudioEngineLib
{
    public interface IInOutProcess
    {
        bool InState { set; }
    }
}

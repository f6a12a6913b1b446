/*
 * Write-only setters that assign a process to write and read groups.
 */
namespace PRIRORA.AudioEngineLib
{
    public interface IFormattableProcess
    {
        uint WriteGroup { set; }
        uint ReadGroup { set; }
    }
}

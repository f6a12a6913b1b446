/*
 * Lets PerformDataBackup ask whether a stack dump is needed, and then perform it.
 */
namespace PRIRORA.RalneRen.Platform.Backup
{
    public interface IPerformsStackDumps
    {
        bool StackDumpIsRequired();
        void PerformStackDump();
    }
}

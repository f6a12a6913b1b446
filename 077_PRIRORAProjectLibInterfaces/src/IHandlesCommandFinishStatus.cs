/*
 * Callback contract that receives a CommandFinishData record per command.
 */
namespace PRIRORA.ProjectLib.Interfaces
{
    public interface IHandlesCommandFinishStatus
    {
        void HandleCommandFinishStatus(CommandFinishData data);
    }
}

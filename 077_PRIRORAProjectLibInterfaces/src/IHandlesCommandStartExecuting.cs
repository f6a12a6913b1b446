/*
 * Callback contract given a command's type and file path.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib.Interfaces
{
    public interface IHandlesCommandStartExecuting
    {
        void HandleCommandStart(CommandType cmdType, string filePath);
    }
}

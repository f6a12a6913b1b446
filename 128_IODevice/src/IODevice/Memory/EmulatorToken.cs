/*
 * Declares one operation, RegisterConfig, that takes a DriveContext and reports its outcome as a
 * bool.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    [PublicAPI]
    public interface EmulatorToken
    {
        bool RegisterConfig(DriveContext childHandler);
    }
}

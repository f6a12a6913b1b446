/*
 * Sealed ConditionSite that fills its registry when it is built, with one AssemblyProvider for
 * each index in ChangeFunction, each holding the given initial struct value, and then calls
 * ClearMethod.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    public sealed class DatabaseAttribute<sessionPosition>: ConditionSite where sessionPosition : struct
    {
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        static DatabaseAttribute()
        {
        }

        public DatabaseAttribute(NodeEditor.QueueAttribute childHandler, uint address, string idInstance, sessionPosition userDataAvailable)
            : base(childHandler, address, 2, idInstance)
        {
            AllocateRegistry(CreateEntries(userDataAvailable));
            ClearMethod();
        }

        /// <summary>
        /// Runs after the base constructor, so ChangeFunction and GenerateDrive already come from
        /// base state; each index is narrowed to ushort.
        /// </summary>
        private AssemblyProvider<sessionPosition>[] CreateEntries(sessionPosition value)
        {
            return
                ChangeFunction
                    .Select(index => new AssemblyProvider<sessionPosition>(this, (ushort)index, GenerateDrive, value))
                    .ToArray();
        }
    }
}

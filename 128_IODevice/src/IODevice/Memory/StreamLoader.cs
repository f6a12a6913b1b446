/*
 * Sealed ConditionSite for string data that fills its registry when it is built, with one entry
 * for each index in ChangeFunction and then calls ClearMethod. containerInstance selects
 * TemplateEventArgs entries, and otherwise TemplateInfo entries receive userDataAvailable.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Completely fulfills the requirements of <see cref="MenuDictionary"/> for string data
    /// </summary>
    public sealed class StreamLoader: ConditionSite
    {
        public StreamLoader(NodeEditor.QueueAttribute childHandler, uint sessionPosition, string idInstance, bool userDataAvailable, bool containerInstance = false)
            : base(childHandler, sessionPosition, 1, idInstance)
        {
            // When containerInstance is true, userDataAvailable is not used, since only
            // TemplateInfo entries take that flag.
            var entries = containerInstance ? CreateTemplateEventArgs() : CreateTemplateInfos(userDataAvailable);
            AllocateRegistry(entries);
            ClearMethod();
        }

        private DeploymentManager[] CreateTemplateInfos(bool flag)
        {
            return
                ChangeFunction
                    .Select(index => new TemplateInfo(this, (ushort)index, GenerateDrive, flag))
                    .ToArray();
        }
        private DeploymentManager[] CreateTemplateEventArgs()
        {
            return
                ChangeFunction
                    .Select(index => new TemplateEventArgs(this, (ushort)index, GenerateDrive))
                    .ToArray();
        }
    }
}

using System;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Abstract base that satisfies SelectionManagerBuilderType with explicit members that refuse
    /// every lookup, so subclasses get a type that is never usable as a real channel map.
    /// </summary>
    internal abstract class BuilderEventArgsBuilderType : SelectionManagerBuilderType
    {
        protected BuilderEventArgsBuilderType() { }

        /// <exception cref="NotSupportedException">Always thrown.</exception>
        IDanteAudioSource SelectionManagerBuilderType.PrintPage(TxChannel parentName)
        {
            throw new NotSupportedException();
        }

        /// <exception cref="NotSupportedException">Always thrown.</exception>
        IDanteAudioDest SelectionManagerBuilderType.ChangeNode(RxChannel parentName)
        {
            throw new NotSupportedException();
        }
    }
}

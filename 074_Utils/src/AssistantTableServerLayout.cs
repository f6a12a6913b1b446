/*
 * Abstract base that implements both PaneSetServerLayout EnablePane overloads explicitly by
 * throwing NotSupportedException, so calls through that interface fail unless a subclass
 * reimplements them.
 */
using System;

namespace PRIRORA.UtilsLib
{
    internal abstract class AssistantTableServerLayout<TCortex>
        : PaneSetServerLayout<TCortex>
        where TCortex : class
    {
        protected AssistantTableServerLayout()
        { }

        bool PaneSetServerLayout<TCortex>.EnablePane(Action<TCortex> firstValue) => throw new NotSupportedException();
        TResult PaneSetServerLayout<TCortex>.EnablePane<TResult>(Func<TCortex, TResult> firstCortexAction) => throw new NotSupportedException();
    }
}

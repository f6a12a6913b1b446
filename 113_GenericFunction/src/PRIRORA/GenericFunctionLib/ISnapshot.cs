/*
 * A cloneable snapshot of mementos: add or remove single mementos or lists, find a memento by
 * identity, and roll another snapshot in under a filter.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Stops protobuf-net from treating the type as a list despite its Add method.
    /// </summary>
    [ProtoContract(IgnoreListHandling = true)]
    public interface ISnapshot : ICloneable
    {
        void Add(ISnapshotMemento memento);

        void RollUp(ISnapshot rollSnap, ISnapshotFilter snapFilt,
                                        SnapshotFilterArgs filterArgs,
                                        bool excludeRegular, bool combineMode);

        ISnapshotMemento FindWithSameIdentity(ISnapshotMemento memento, bool excludeRegular);

        void AddList(IEnumerable<ISnapshotMemento> mementoes);
        void RemoveList(IEnumerable<ISnapshotMemento> mementoes);
        void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento mementoToMatch);
    }
}

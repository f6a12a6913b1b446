using System;
using System.Collections.Generic;

using ProtoBuf;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// One stored function value inside a snapshot, serialised with protobuf-net.
    /// </summary>
    [ProtoContract]
    public interface ISnapshotMemento : ICloneable
    {
        /// <summary>
        /// Clones the stored mememnto's value into the current value - used when recalling from the internal snap when you don't want to alter the stored memento, but have
        /// the encapsulating snapshottable update it's current value and thus fire the changes
        /// </summary>
        void InjectIncoming();

        /// <summary>
        /// Clone logic injects the current value into the memento, storing it as that functions memento
        /// </summary>
        void SetCurrentMemento();

        /// <summary>
        /// Clear and discard any live, current memento, discarding any live changes made via remote control since they were stored
        /// </summary>
        void ClearSnapshottablesCurrentMemento();

        /// <summary>
        /// Reconnect to other functions
        /// </summary>
        void Reconnect(bool tryReconnectSlaves);

        /// <summary>
        /// Rebinds this memento to the function with the given regular and regularity.
        /// </summary>
        void ReconnectToThis(int regular, AssignerRegularity regularity, bool warningNotExpected = true);

        /// <summary>
        /// Perform any upgrade/downgrade assuming this is a memento from the supplied snapshot
        /// </summary>
        void UpgradeDowngrade(ISnapshot snapshot, int automationVersion, UpgradeDowngrade upgradeDowngrade, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata);

        /// <summary>
        /// Injects the stored edit value into the live value
        /// </summary>
        void InjectForEdit();

        /// <summary>
        /// Chains calls down the memento list
        /// </summary>
        void ClearEditMemento();

        /// <summary>
        /// Merges the current live memento back into the source snapshot
        /// </summary>
        /// <param name="mergeSnapshot">the snapshot to merge the live view into</param>
        /// <param name="storeMode">the effect with which to store this information</param>
        void MergeChanges(ISnapshot mergeSnapshot, ISnapshotFilter filter, StoreMode storeMode);

        /// <summary>
        /// Determines if this memento is operating on the same identity as the passed memento - i.e. the target, name, t domain and property are the same,
        /// even if all other fields are different.  Used typically for new memento injection
        /// </summary>
        bool SameIdentity(ISnapshotMemento memento, bool excludeRegular);

        /// <summary>
        /// Determines if this memento is operating on the same identity, and matches the states of the passed memento - used for deciding if we should avoid
        /// overwriting actual fader states after a 'go to none' roll modify operation
        /// </summary>
        bool SameIdentityAndValue(ISnapshotMemento memento, string diagPreamble = null);

        /// <summary>
        /// The visitor id associated with the memento - this is set by the visiting code before invoking rollup on each snapshot, and is used to simply the
        /// roll add functions - i.e.  we can query the new snapshot to see if any of the mementoes matching our identity were visited, indicating they came from
        /// this snapshot - and we can only add to the current snapshot from these mementoes.  Snapshot->none roll operations are made simpler by these visit ids
        /// </summary>
        int VisitorId { get; set; }

        /// <summary>
        /// Roll modification, which clones the passed memento's value everytime this method is called, effectively it's a 1:1 assignment modification.
        /// This method must check the Filter's current state of fire, and ignore affecting its memento if store is not granted
        /// </summary>
        void RollModify(ISnapshotMemento rollMem, ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs, bool combineMode);

        /// <summary>
        /// Roll addition, which always uses the GetType.Assembly.Createmementos fn of the passed snapshot, and then calls rolladd on each of these mementos.  This is
        /// because the process of adding each memento can be multistage (it's impossible to add one of a rotator unless we've added one of a follower etc)
        /// This process may alter the snapshot, and as such this method must only ever be called when the 'combinesnapshot' has exactly the same variable signature
        /// (but could have a different pointer) as the snapshot being rolled into it.  This property is enforced by the higher level code - i.e. you won't ever be
        /// in a situation where 'none' is 'rolled up'
        /// This method must check the Filter's current state of fire, and ignore affecting its memento if store is not granted
        /// Returns the new object which the 'this' memento resolved to in the supplied snapshot - i.e. if we're a fader memento being rolled into a tracking update, method
        /// will return a master memeto.
        /// </summary>
        ISnapshotMemento RollAdd(ISnapshot snapshot, ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs, bool combineMode);

        /// <summary>
        /// Roll remover, which removes mementoes if they have seen no visit activity since the time the visit ID was set - thus effectively subtracting the snapshot from
        /// the current one.  Method must obtain the visit ID from the Combine Snapshot via the filter, and must check the input filter's memento accepted state.
        /// Returns false if the visitor code has indicated that we need to remove this memento, true otherwise.
        /// </summary>
        bool RollRemove(ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs);

        /// <summary>
        /// Shows the data in this memento
        /// </summary>
        /// <param name="preamble">a character string to print before the name of this function and its data</param>
        void Show(string preamble);

        /// <summary>
        /// Forces the current edit memento to fire
        /// </summary>
        void FireEditMemento();

        /// <summary>
        /// Removes every memento with the same identity as the given one.
        /// </summary>
        void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento mementoToMatch);

        /// <summary>
        /// Notifies the memento that it is about to be discarded.
        /// </summary>
        void MementoGoing();

        /// <summary>
        /// Returns the number of duplicate mementos removed.
        /// </summary>
        int PurgeDuplicates();

        /// <summary>
        /// Returns the number of mementos removed for holding default values.
        /// </summary>
        int PurgeDefaultValues();

        /// <summary>
        /// Removes all references which are referring to a non-existent object
        /// </summary>
        int PurgeInvalidMementos();

        /// <summary>
        /// Determines whether this memento is invalid
        /// </summary>
        bool IsInvalid();

        /// <summary>
        /// Determines whether this memento holds a value equal to its owner's default value
        /// </summary>
        bool IsDefaultValue();

        /// <summary>
        /// Removes the value of the other memento from this one
        /// </summary>
        void Subtract(ISnapshotMemento subtractMemento, string diagPremable = null);

        /// <summary>
        /// Visits this memento and any it chains to.
        /// </summary>
        void ForEveryMemento(Action<ISnapshotMemento> callback);
    }
}

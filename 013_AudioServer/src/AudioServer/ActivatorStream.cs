/*
 * Ties a boolean switch that belongs to an intercancelling set to a ComponentManager and a
 * PartitionToken. The constructor registers three functions: a switch assigner on the manager's
 * ProcessDrive, a snapshot store on the token's ListMemory.AutoSection, and a master/slave
 * grouping. It can also make itself the set's default member. Each hardware update passes the
 * stored manager to the token's CloseView, but only while the current value is true.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Platform;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioServer.Common.HTTPLib;
using PRIRORA.AssignerLib;
using PRIRORA.Routers.Remote;

namespace AudioServer
{
    class ActivatorStream : IntercancellingBoolGenericFunction
    {
        readonly PartitionToken messageMapAndparentLock;
        readonly ComponentManager syncObjectListAndparentLock;

        public ActivatorStream(string activeSession, 
                AssignerRegularity parentLock,
                int optionsCache,
                int managerCollection,
                BoolValueEventArgs valuesPosition,
                ComponentManager firstPath,
                PartitionToken timerDisposed,
                IntercancelSet rootCategory,
                bool nameCount)
            : base(rootCategory, valuesPosition)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    activeSession,
                    parentLock,
                    optionsCache,
                    managerCollection,
                    firstPath.ProcessDrive,
                    this
                ),
                new SnapshotStorageGenericStorage(
                    this,
                    timerDisposed.ListMemory.AutoSection
                ),
                new LinkToMasterSlaveGenericGrouping(
                    this
                )
            );
            // With nameCount false, SetDefaultFunction is not called, so the set's default is not
            // touched here.
            if (nameCount)
            {
                rootCategory.SetDefaultFunction(this);
            }
            syncObjectListAndparentLock = firstPath;
            messageMapAndparentLock = timerDisposed;
        }

        protected override void UpdateHardware()
        {
            // A false value makes no call at all.
            if (base.CurrentBoolValue.BoolValue)
                messageMapAndparentLock.CloseView(syncObjectListAndparentLock);
        }
    }
}

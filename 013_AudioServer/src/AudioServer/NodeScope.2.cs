/*
 * Exposes a PathProcessingLocation enum setting whose labels, initial value and value set all come
 * from the caller. It is kept in snapshot storage in the ClientSettings section and linked through
 * master/slave grouping. A hardware update passes the given processing-order element to
 * CopyDeployment on that ClientSettings.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    internal class NodeScope : EnumGenericFunction<PathProcessingLocation>
    {
        private readonly ClientSettings userDataSet;
        private readonly ProcessingOrderElement propStoreCount;

        public NodeScope(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, string[] valuesPosition, EnumValueEventArgs<PathProcessingLocation> firstPath, ClientSettings timerDisposed, ProcessingOrderElement rootCategory, IEnumerable<PathProcessingLocation> nameCount)
            : base(firstPath, nameCount)
        {
            this.propStoreCount = rootCategory;
            userDataSet = timerDisposed;
            base.SetFunctions(
                new EnumGenericAssignerFunction<PathProcessingLocation>(activeSession, parentLock, optionsCache, managerCollection, valuesPosition, this),
                new SnapshotStorageGenericStorage(this, timerDisposed.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            userDataSet.CopyDeployment(propStoreCount);
        }
    }
}

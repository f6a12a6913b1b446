using System.Threading;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Storage of a function's value in the snapshots of its auto section, and the function's
    /// entry into dynamic automation through the registered <see cref="IGenericStorageAutomator"/>.
    /// </summary>
    public class SnapshotStorageGenericStorage : GenericStorage
    {
        private static IGenericStorageAutomator s_storageAutomator;

        private readonly object automatedEntityLock = new object();
        private readonly GenericFunction genericFunction;
        private readonly AutoSection autoSection;
        private IAutomatedEntity automatedEntity;

        public SnapshotStorageGenericStorage(GenericFunction genericFunction, AutoSection autoSection)
        {
            this.genericFunction = genericFunction;
            this.autoSection = autoSection;
        }

        /// <summary>
        /// The automation system registers itself once; storages build their automated entities
        /// through it.
        /// </summary>
        public static void RegisterGenericStorageAutomator(IGenericStorageAutomator storageAutomator)
        {
            s_storageAutomator = storageAutomator;
        }

        public GenericFunction GenericFunction => genericFunction;

        public AutoSection AutoSection => autoSection;

        /// <summary>
        /// True on the automation playback thread, which fires recalled values into the function;
        /// a value set there is not passed on to linked functions.
        /// </summary>
        public bool IsPreparedForFireOnThisThread
        {
            get
            {
                int? playbackThreadId = s_storageAutomator?.PlaybackThreadId;
                return playbackThreadId != null && playbackThreadId == Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// The function's automated entity, built on first use; null while no automator is
        /// registered.
        /// </summary>
        public IAutomatedEntity GetAutomatedEntity()
        {
            lock (automatedEntityLock)
            {
                if (automatedEntity == null && s_storageAutomator != null)
                {
                    automatedEntity = s_storageAutomator.BuildAutomatedEntity(this);
                }

                return automatedEntity;
            }
        }

        /// <summary>
        /// A new value is written into the automation while the function's automated entity is in
        /// write.
        /// </summary>
        public override void StoreEvent(ValueEventArgs ungroupedVal, FunctionNewValueOrigin valueOrigin)
        {
            IAutomatedEntity entity;
            lock (automatedEntityLock)
            {
                entity = automatedEntity;
            }

            if (entity != null && entity.InWrite())
            {
                entity.AddEvent(ungroupedVal);
            }
        }
    }
}

/*
 * Holds the bus-wide default feed point as an enum-valued generic function and tells registered
 * per-bus feed point functions when that default changes. The constructor wires in three
 * collaborators: an assigner function that shares this function's identity, a storage backend
 * chosen by the console family option, and master/slave grouping. Each BusFeedPointFunction added
 * through AddFeedPointFunction is called back with DefaultChanged whenever UpdateHardware runs.
 * ValidFeedPoints is only stored and exposed here, not checked against the current value.
 */
using System.Collections.Generic;
using System.Diagnostics;
using AudioServer.Common;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    public class BusDefaultFeedPointFunction : EnumGenericFunction<BusFeedPoint>, IFeedPointFunction
    {
        private readonly List<BusFeedPointFunction> _busFeedPointFunctions = new List<BusFeedPointFunction>();
        private readonly IReadOnlyList<BusFeedPoint> _validFeedPoints;

        public BusDefaultFeedPointFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, BusFeedPoint initFeedPoint, IReadOnlyList<BusFeedPoint> validFeedPoints, AutoSection autoSection) : base(EnumValueEventArgs<BusFeedPoint>.GetEnumValueEventArgs(initFeedPoint))
        {
            // The list of valid feed points is required; a null list trips the assert before
            // anything is wired up.
            PriroraAssert.Assert(validFeedPoints != null);
            this._validFeedPoints = validFeedPoints;
            // Note: the assigner function is given this function and the same name, regularity, regular and
            // index.
            BusFeedPointGenericAssignerFunction valueIndLS = new BusFeedPointGenericAssignerFunction(name, regularity, regular, index, legends, this);
            GenericStorage gs;
            // Non control-room-core consoles keep the default in snapshots under the given auto
            // section, while control-room-core consoles keep it in a memento file in the bus
            // routing category.
            if (!Options.Options.IsControlRoomCoreFamily) {
                gs = new SnapshotStorageGenericStorage(this, autoSection);
            } else {
                gs = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.BusRouting);
            }

            SetFunctions(valueIndLS,
                         gs,
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        public IReadOnlyList<BusFeedPoint> ValidFeedPoints => this._validFeedPoints;

        public void AddFeedPointFunction(BusFeedPointFunction feedPointFunction) {
            this._busFeedPointFunctions.Add(feedPointFunction);
        }

        /// <summary>
        /// Instead of driving hardware directly, this pushes the change to every registered feed
        /// point function, in the order they were added.
        /// </summary>
        protected override void UpdateHardware()
        {
            BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Verbose, 0, "BusDefaultFeedPointFunction: Update Hardware called with value {0}", this.CurrentEnumValue.EnumValue);
            this._busFeedPointFunctions.ForEach(x => x.DefaultChanged());
        }
    }
}

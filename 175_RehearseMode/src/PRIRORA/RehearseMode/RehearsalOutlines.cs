/*
 * Counts mapped entries under a network's regularities and tracks a shared list of recorders,
 * reporting changes to both through events. RegularitiesMonitor snapshots its owner's regularities
 * when built and sums the child domains found under a "Record" domain for each displayed regular.
 * On every displayed-regulars change it recounts, raises a count event only when the total
 * differs, and passes the changed regularity to a batcher that calls UpdateRegularities.
 * RecordersMonitor keeps one lock-guarded recorder list shared by all its instances and listens to
 * each recorder's number changes. Its static events for added, removed, emptied and updated
 * recorders are raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using RehearseMode;

namespace PRIRORA.RehearseMode
{
    internal sealed partial class RegularitiesMonitor
    {
        private readonly ISpecifiesRehearsalPaths regularities;
        private int numberOfMapped;

        /// <summary>
        /// Filled once in the constructor, so regularities the owner gains later are never counted.
        /// </summary>
        private readonly AssignerRegularity[] regularitiesBefore;

        /// <summary>
        /// Collects changed regularities and hands them to UpdateRegularities instead of calling it
        /// once per change.
        /// </summary>
        private readonly Batcher<AssignerRegularity> regularitiesBatcher;

        /// <summary>
        ///     The owning monitor of the regularities is passed via its interface <see cref="ISpecifiesRehearsalPaths" />.
        /// </summary>
        /// <param name="regularities">The monitor that acts as owner of the managed regularities.</param>
        internal RegularitiesMonitor(ISpecifiesRehearsalPaths regularities)
        {
            this.regularities = regularities;
            regularitiesBefore = this.regularities.Regularities.ToArray();

            regularitiesBatcher = new Batcher<AssignerRegularity>("PathMonitor", RehearsalEnvironment.Trace,
                UpdateRegularities, 1000);

            // Counted now, so the first change is told only when it really changes the count.
            UpdateNumberOfMappedRegulars();

            // Subscribed after the first count so a change can be compared against a valid
            // previous total.
            regularities.DisplayedRegularsChanged += RegularsChanged;
        }

        /// <summary>
        ///     These are the regularities that existed in the network when the monitoring was initialized.
        /// </summary>
        private IEnumerable<AssignerRegularity> RegularitiesBefore => regularitiesBefore;

        /// <summary>
        ///     Number of mapped regulars.
        /// </summary>
        private int NumberOfMapped
        {
            get => numberOfMapped;
            set => numberOfMapped = value;
        }

        private void UpdateNumberOfMappedRegulars()
        {
            // Sums the per-regularity counts. With two regularities giving 6 and 0, the total is
            // 6.
            NumberOfMapped =
                RegularitiesBefore.Aggregate(0, (current, busTiming) => current + NumberOfMappedRegulars(busTiming));
        }

        /// <summary>
        /// Adds the entry count of each displayed regular index, all under the same mapped
        /// sub-host. For example, indices 1 and 2 with 3 entries each give 6.
        /// </summary>
        private int NumberOfMappedRegulars(AssignerRegularity regularity)
        {
            var domainsManager = RehearsalEnvironment.DomainsManager;
            var subHostMappedToRegularity = regularities.GetSubHostMappedToRegularity(regularity);
            return regularities.GetDisplayedRegulars(regularity)
                .Aggregate(0, (current, index) => current + NumberOfMappedRegulars(
                    domainsManager,
                    subHostMappedToRegularity,
                    index));
        }

        private static int NumberOfMappedRegulars(DomainsManager domainsManager, SubHost mappedTo, int regularityIndex)
        {
            // The index is cast to ushort, so values above 65535 wrap around.
            var pathAddress = mappedTo.Address.CreateNested((ushort)regularityIndex);
            // Only the first sub-domain whose name contains "Record" counts. The match is
            // case-sensitive, and any further matches are ignored.
            var recordPath = domainsManager.GetSubDomains(pathAddress)
                .FirstOrDefault(domain => domain.Name.Contains("Record"));

            // With no such domain the regular adds 0 rather than failing.
            return recordPath != null
                ? domainsManager.GetSubDomains(recordPath.Address).Count()
                : 0;
        }

        private void RegularsChanged(object sender, RegularityEventArgs e)
        {
            var regularity = e.Regularity;

            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
                "Displayed regulars of {0} have changed.", regularity);

            // The old total is kept so the event fires only on a real difference. A change that
            // moves entries between regulars without changing the sum raises nothing.
            var numberOfMappedRegularsBefore = NumberOfMapped;

            UpdateNumberOfMappedRegulars();
            if (numberOfMappedRegularsBefore != NumberOfMapped)
                OnNumberOfMappedRegularsChanged();

            // Every change is batched, even when the count stayed the same.
            regularitiesBatcher.Add(regularity);
        }

        public event EventHandler<RegularitiesEventArgs> RegularitiesUpdated;

        private void OnRegularitiesUpdated(RegularitiesEventArgs e)
        {
            // Copying the delegate first keeps an unsubscribe between the check and the call from
            // causing a null call.
            var handler = RegularitiesUpdated;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<IntValueEventArgs> NumberOfMappedRegularsChanged;

        private void OnNumberOfMappedRegularsChanged()
        {
            var handler = NumberOfMappedRegularsChanged;
            if (handler != null)
                handler(this, new IntValueEventArgs(NumberOfMapped));
        }
    }

    internal class RecordersMonitor
    {
        /// <summary>
        /// Static, so every RecordersMonitor instance reads and changes the same list. All access
        /// is under its lock.
        /// </summary>
        private static readonly List<Recorder> allRecorders = new List<Recorder>();

        public static Recorder[] AllRecorders
        {
            get
            {
                lock (allRecorders)
                {
                    // Returns a copy, so callers can iterate while other threads add or remove
                    // recorders.
                    return allRecorders.ToArray();
                }
            }
        }

        public static Recorder[] ExistingRecorders
        {
            get
            {
                lock (allRecorders)
                {
                    // Recorders numbered 0 are left out, and the rest come in ascending number
                    // order.
                    return allRecorders.Where(recorder => recorder.RecorderNumber != 0)
                        .OrderBy(recorder => recorder.RecorderNumber)
                        .ToArray();
                }
            }
        }

        public void StartMonitoring(Recorder recorder)
        {
            lock (allRecorders)
            {
                // No duplicate check is made. Adding a recorder twice stores it twice and
                // subscribes twice, so a number change raises the events twice.
                allRecorders.Add(recorder);
                recorder.RecorderNumberChanged += RecorderBecameEmpty;
            }

            // Raised outside the lock so handlers that read AllRecorders or call back in cannot
            // deadlock.
            OnRecorderAdded(recorder);

            OnRecordersUpdated();
        }

        public void CancelMonitoring(Recorder recorder)
        {
            lock (allRecorders)
            {
                recorder.RecorderNumberChanged -= RecorderBecameEmpty;
                // Removes only one occurrence. Removing a recorder that is not in the list still
                // raises both events.
                allRecorders.Remove(recorder);
            }

            OnRecorderRemoved(recorder);

            OnRecordersUpdated();
        }

        private void RecorderBecameEmpty(object sender, IntValueEventArgs e)
        {
            var recorder = (Recorder)sender;
            // RecorderEmptied fires only when the new number is 0. RecordersUpdated fires on every
            // number change.
            if (recorder.RecorderNumber == 0) OnRecorderEmptied(recorder);

            OnRecordersUpdated();
        }

        /// <summary>
        /// The events are static but their sender is the instance that raised them.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> RecorderAdded;

        private void OnRecorderAdded(Recorder recorder)
        {
            var handler = RecorderAdded;
            if (handler != null)
                handler(this, new RecorderEventArgs(recorder));
        }

        public static event EventHandler<RecorderEventArgs> RecorderRemoved;

        private void OnRecorderRemoved(Recorder recorder)
        {
            var handler = RecorderRemoved;
            if (handler != null)
                handler(this, new RecorderEventArgs(recorder));
        }

        public static event EventHandler<RecorderEventArgs> RecorderEmptied;

        private void OnRecorderEmptied(Recorder recorder)
        {
            var handler = RecorderEmptied;
            if (handler != null)
                handler(this, new RecorderEventArgs(recorder));
        }

        public static event EventHandler RecordersUpdated;

        public void OnRecordersUpdated()
        {
            var handler = RecordersUpdated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}

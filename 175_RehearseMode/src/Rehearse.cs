/*
 * PathMonitor keeps a running total of recording channels over a fixed set of regularities and
 * reports changes to it. It counts a regular's channels as the sub-domains under the first
 * sub-domain whose name contains "Record". Each time the source reports a change in displayed
 * regulars, it recounts every regularity, raises ChannelCountChanged only if the total differs,
 * and passes the changed regularity to a batcher. RecorderRegistry holds one static, lock-guarded
 * list of recorders shared by all its instances. It hands out array copies of that list and raises
 * static events when recorders are added, removed or renumbered.
 */
#region using statements

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.RehearseMode;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using ISpecifiesRegularities = PRIRORA.RehearseMode.ISpecifiesRehearsalPaths;

#endregion

namespace RehearseMode
{
    sealed partial class PathMonitor
    {
        readonly ISpecifiesRegularities rehearsalPaths;
        readonly AssignerRegularity[] regularities;
        readonly Batcher<AssignerRegularity> batcher;
        /// <summary>
        /// Stays 0 until the first displayed-regulars change, because only UpdateChannelCount
        /// writes it.
        /// </summary>
        int channelCount;

        internal PathMonitor(ISpecifiesRegularities rehearsalPaths)
        {
            this.rehearsalPaths = rehearsalPaths;
            // This is a snapshot taken once, so regularities the source gains later are never
            // counted.
            regularities = rehearsalPaths.Regularities.ToArray();
            // SearchProject and 1000 go to the batcher, which receives each regularity whose
            // displayed regulars change.
            batcher = new Batcher<AssignerRegularity>("PathMonitor",
                RehearsalEnvironment.Trace,
                SearchProject,
                1000);

            rehearsalPaths.DisplayedRegularsChanged += OnDisplayedRegularsChanged;
        }

        IEnumerable<AssignerRegularity> Regularities
        {
            get { return regularities; }
        }

        int ChannelCount
        {
            get { return channelCount; }
            set { channelCount = value; }
        }

        void UpdateChannelCount()
        {
            // Folds AddChannelCount over the snapshot starting from 0; regularities with 3 and 0
            // recording channels give 3.
            ChannelCount = Regularities.Aggregate(0, AddChannelCount);
        }

        /// <summary>
        /// Builds a nested address for each displayed regular under the sub-host mapped to the
        /// regularity. It takes the first sub-domain whose name contains "Record" and adds that
        /// domain's own sub-domain count. Regulars 1 and 2, where only 1 has a Record domain with 4
        /// children, yield 4.
        /// </summary>
        int CountRecordingChannels(AssignerRegularity regularity)
        {
            var domainsManager = RehearsalEnvironment.GenerateProject;
            var subHost = rehearsalPaths.GetSubHostMappedToRegularity(regularity);

            return
                rehearsalPaths.GetDisplayedRegulars(regularity)
                              .Aggregate(0,
                                         (count, regular) =>
                                             {
                                                 // The regular is narrowed to ushort to form the
                                                 // nested address.
                                                 var prefix =
                                                     subHost.Address.CreateNested(
                                                         (ushort)regular,
                                                         RoutingAssignerArgs.IoStyle.Regular);

                                                 var recordDomain =
                                                     domainsManager
                                                         .GetSubDomains(prefix,
                                                                        RoutingAssignerArgs.
                                                                            IoStyle.Regular)
                                                         .FirstOrDefault(domain => domain.Name.Contains("Record"));
                                                 
                                                 // A regular without a Record domain leaves the
                                                 // running count unchanged.
                                                 return
                                                     recordDomain == null
                                                         ? count
                                                         : count +
                                                           domainsManager.
                                                               GetSubDomains(recordDomain.Address,
                                                                             RoutingAssignerArgs.
                                                                                 IoStyle.Regular).
                                                               Count();
                                             });
        }

        void OnDisplayedRegularsChanged(object sender, RegularityEventArgs args)
        {
            var regularity = args.Regularity;

            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information,
                                                  0,
                                                  "Displayed regulars of {0} have changed.", regularity);

            // The old total is kept so the event fires only when the recount differs.
            var previousCount = ChannelCount;
            UpdateChannelCount();

            if (previousCount != ChannelCount)
                OnChannelCountChanged();

            // The regularity goes to the batcher whether or not the total changed.
            batcher.AddData(regularity);
        }

        public event EventHandler<RegularitiesEventArgs> RegularitiesChanged;

        void OnRegularitiesChanged(RegularitiesEventArgs args)
        {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            var handler = RegularitiesChanged;
            if (handler != null)
                handler(this, args);
        }

        public event EventHandler<IntValueEventArgs> ChannelCountChanged;

        void OnChannelCountChanged()
        {
            var handler = ChannelCountChanged;
            if (handler != null)
                handler(this, new IntValueEventArgs(ChannelCount));
        }

        int AddChannelCount(int total, AssignerRegularity regularity)
        {
            return total + CountRecordingChannels(regularity);
        }
    }

    internal class RecorderRegistry
    {
        /// <summary>
        /// Static, so every RecorderRegistry instance shares this list, and the list itself is the
        /// lock object.
        /// </summary>
        private static readonly List<Recorder> recorders = new List<Recorder>();

        public static Recorder[] AllRecorders
        {
            get
            {
                lock (recorders)
                {
                    // The copy lets callers enumerate without holding the lock while other threads
                    // add or remove recorders.
                    return recorders.ToArray();
                }
            }
        }

        public static Recorder[] NumberedRecorders
        {
            get
            {
                lock (recorders)
                {
                    // Drops recorders numbered 0 and sorts the rest ascending, so numbers 3, 0, 1
                    // give [1, 3]. OrderBy is stable, so equal numbers keep insertion order.
                    return
                        recorders.Where(recorder => recorder.RecorderNumber != 0)
                                 .OrderBy(recorder => recorder.RecorderNumber).ToArray();
                }
            }
        }

        public void Add(Recorder recorder)
        {
            lock (recorders)
            {
                recorders.Add(recorder);
                // Subscribing inside the lock pairs with the unsubscribe in Remove, so the list
                // and the subscriptions change together.
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
            }

            // Events are raised after the lock is released, so other threads are not blocked while
            // handlers run.
            OnRecorderAdded(recorder);
            OnRecordersChanged();
        }

        public void Remove(Recorder recorder)
        {
            lock (recorders)
            {
                recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
                recorders.Remove(recorder);
            }
            OnRecorderRemoved(recorder);
            OnRecordersChanged();
        }

        void OnRecorderNumberChanged(object sender, IntValueEventArgs args)
        {
            // The sender must be a Recorder, or the cast throws InvalidCastException.
            var recorder = (Recorder) sender;

            // A change to 0 raises RecorderUnnumbered first, and every number change then raises
            // RecordersChanged.
            if (recorder.RecorderNumber == 0)
                OnRecorderUnnumbered(recorder);

            OnRecordersChanged();
        }

        /// <summary>
        /// These events are static, but the registry instance that made the change is passed as
        /// sender.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> RecorderAdded;

        void OnRecorderAdded(Recorder recorder)
        {
            var handler = RecorderAdded;
            if (handler != null)
                handler(this, new RecorderEventArgs(recorder));
        }
        
        public static event EventHandler<RecorderEventArgs> RecorderRemoved;
        
        void OnRecorderRemoved(Recorder recorder)
        {
            var handler = RecorderRemoved;
            if (handler != null)
                handler(this, new RecorderEventArgs(recorder));
        }
        
        public static event EventHandler<RecorderEventArgs> RecorderUnnumbered;
        
        void OnRecorderUnnumbered(Recorder recorder)
        {
            var handler = RecorderUnnumbered;
            if (handler != null)
                handler(this, new RecorderEventArgs(recorder));
        }
        
        public static event EventHandler RecordersChanged;
        
        /// <summary>
        /// Public, so code outside the registry can also raise RecordersChanged.
        /// </summary>
        public void OnRecordersChanged()
        {
            var handler = RecordersChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}

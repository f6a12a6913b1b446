using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// Records, per rack type, which rack object indices have polled or made a first call, and
    /// replays them to late subscribers.
    /// </summary>
    public class DirectoryService
    {
        #region Static Members

        public class DatabaseSettings : AssignerRegularityRegularEventArgs
        {
            public DatabaseSettings(EffectsRackType rackType, AssignerRegularity regularity, int index)
                : base(regularity, index)
            {
                // Carries the rack type along with the regularity and the index.
                RebuildNode = rackType;
            }

            public EffectsRackType RebuildNode { get; private set; }
        }
        #endregion

        #region Private/Protected Member Variables

        private readonly Dictionary<EffectsRackType, RackObjectsProcessed> processedByType;
		public DirectoryService()
		{
			{
				processedByType = new Dictionary<EffectsRackType, RackObjectsProcessed>();
				// Clear gets no entry, so RebuildStore must filter it out before it indexes the
				// dictionary.
				foreach (EffectsRackType rackType in Enum.GetValues(typeof(EffectsRackType)))
				{
					if (rackType != EffectsRackType.Clear)
					{
						processedByType[rackType] = new RackObjectsProcessed();
					}
				}
			}
		}
        private event EventHandler<DatabaseSettings> RackObjectAdded;

        /// <summary>
        ///     Holds the indices of the rack objects that have polled or returned first call.
        /// </summary>
        private class RackObjectsProcessed
        {
            #region Private/Protected Member Variables

            private readonly object syncRoot = new object();
            private readonly HashSet<int> polled = new HashSet<int>();
            private readonly HashSet<int> firstCalls = new HashSet<int>();

            #endregion

            #region Constructors

            /// <summary>
            ///     new instance of a RackObjectsProcessed
            /// </summary>
            public RackObjectsProcessed()
            {
            }

            #endregion

            #region Methods - Public

            /// <summary>
            ///     Returns an array of the indicies of all objects that have been polled.
            /// </summary>
            public int[] GetPolled()
            {
                lock (syncRoot)
                {
                    return polled.ToArray();
                }
            }

            /// <summary>
            ///     Returns an array of the indicies of all objects that have returned first call.
            /// </summary>
            public int[] GetFirstCalls()
            {
                lock (syncRoot)
                {
                    return firstCalls.ToArray();
                }
            }

            /// <summary>
            ///     Registers the object with the specified index as having polled or returned first call.
            /// </summary>
            /// <param name="regularity">
            ///     The regularity of value to register (PollResponse or FirstCall).
            /// </param>
            /// <param name="index">
            ///     The index of the object to register.
            /// </param>
            public bool Register(AssignerRegularity regularity, int index)
            {
                lock (syncRoot)
                {
                    if (regularity == AssignerRegularity.PollResponse)
                    {
                        return polled.Add(index);
                    }
                    if (regularity == AssignerRegularity.FirstCall)
                    {
                        return firstCalls.Add(index);
                    }

                    trace.TraceEvent(TraceEventType.Error, 0,
                        "RackObjectsProcessed.FirstCall called with unsupported Regularity {0}", regularity);
                    return false;
                }
            }
            #endregion
        }
        #endregion

        #region Static Methods - Public

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("InsertRackObjectBuilder", true);
        #endregion

        /// <summary>
        ///     Subscribes the handler and replays all rack objects registered so far to it.
        /// </summary>
        /// <param name="handler"></param>
        public void SearchServer(EventHandler<DatabaseSettings> handler)
        {
            RackObjectAdded += handler;
            foreach (var effectsRackType in processedByType)
            {
                foreach (var i in effectsRackType.Value.GetPolled())
                {
                    handler(this,
                        new DatabaseSettings(effectsRackType.Key, AssignerRegularity.PollResponse, i));
                }

                foreach (var i in effectsRackType.Value.GetFirstCalls())
                {
                    handler(this,
                        new DatabaseSettings(effectsRackType.Key, AssignerRegularity.FirstCall, i));
                }
            }
        }

        private void OnRackObjectAdded(EffectsRackType rackType, AssignerRegularity regularity, int index)
        {
            // The handler is copied to a local so an unsubscribe in between cannot null it before
            // the call.
            var e = RackObjectAdded;
            if (e != null)
            {
                e(this, new DatabaseSettings(rackType, regularity, index));
            }
        }

        /// <summary>
        ///     Inserts a Rack Object into the Rack
        /// </summary>
        /// <param name="rackType">
        ///     The type of the rack the object belongs to.
        /// </param>
        /// <param name="regularity">
        ///     The Regularity of event to add. Use PollResponse when the Rack Object has polled, and
        ///     FirstCall when it has declared a first call already.
        /// </param>
        /// <param name="index">
        ///     The index of the Rack Object on the DSP effect Rack.
        /// </param>
        public void RebuildStore(EffectsRackType rackType, AssignerRegularity regularity, int index)
        {
            if (rackType == EffectsRackType.Clear)
            {
                return;
            }
            // The event is raised only on first registration, so repeated reports of the same
            // index notify subscribers once.
            if (processedByType[rackType].Register(regularity, index))
            {
                OnRackObjectAdded(rackType, regularity, index);
            }
        }
    }
}

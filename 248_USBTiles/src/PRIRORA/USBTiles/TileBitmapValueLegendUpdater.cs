/*
 * Coalesces legend and value redraw requests for tile displays and carries them out on one
 * background thread. Each display sits in the queue at most once, and the two dictionaries hold
 * only its latest pending legend and value data, so repeated requests overwrite rather than pile
 * up. Callers change this state under m_operationLock and then set the auto-reset event; the
 * worker wakes, drains the queue, and for each display draws the legend before the value, outside
 * the lock.
 */
using System.Threading;
using System.Collections.Generic;

using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace PRIRORA.USBTiles
{
    public class TileBitmapValueLegendUpdater : Singleton<TileBitmapValueLegendUpdater> 
    {
	    /// <summary>
	    ///  we generally want the priority below normal
	    /// </summary>
	    private const ThreadPriority DisplayUpdaterThreadPriority = ThreadPriority.BelowNormal;

	    /// <summary>
	    ///  set when a display needs updating
	    /// </summary>
		private readonly AutoResetEvent m_signalOpForUpdate = new AutoResetEvent(false);

	    /// <summary>
	    ///  displays in need of an update
	    /// </summary>
		private readonly Queue<IDisplaysLegend> m_updateQueue = new Queue<IDisplaysLegend>();

		/// <summary>
		/// Latest pending legend data per display; a key in either dictionary means the display is
		/// already in m_updateQueue.
		/// </summary>
		private readonly Dictionary<IDisplaysLegend, LegendUpdateEntry> m_legendBaseUpdateDictionary = new Dictionary<IDisplaysLegend, LegendUpdateEntry>();
		private readonly Dictionary<IDisplaysLegend, ValueUpdateEntry> m_valueUpdateDictionary = new Dictionary<IDisplaysLegend, ValueUpdateEntry>();

	    /// <summary>
	    ///  for locking
	    /// </summary>
		private readonly object m_operationLock = new object();

		public TileBitmapValueLegendUpdater()
        {
            // A background thread, so it does not hold the process open at exit; it is registered
            // with ThreadManager before it starts.
            var thread = new Thread(Thread_Entry)
            {
                IsBackground = true,
                Name = "Tile Bitmap Value and Legend Display Update Thread",
                Priority = DisplayUpdaterThreadPriority
            };
            ThreadManager.Add(thread);
            thread.Start();
        }

        public void QueueDisplayLegend(IDisplaysLegend display, PrepareEventArgs prepareData)
        {
            lock (m_operationLock)
            {
	            var isEnqueued = false;
	            // A pending value update is discarded when a new legend arrives; such a display is
	            // already queued, since value entries exist only for queued displays.
	            if (m_valueUpdateDictionary.ContainsKey(display))
	            {
		            m_valueUpdateDictionary.Remove(display);
		            isEnqueued = true;
	            }
		        if (!isEnqueued)
		        {
			        isEnqueued = m_legendBaseUpdateDictionary.ContainsKey(display);
		        }
	            // Overwrites any older pending legend, so only the newest prepare data is drawn.
	            m_legendBaseUpdateDictionary[display] = new LegendUpdateEntry
	            {
		            PrepareData = prepareData
	            };

	            if (!isEnqueued)
	            {
		            m_updateQueue.Enqueue(display);
	            }
            }
            // either way, get the worker monkeys to work
            m_signalOpForUpdate.Set();
        }

        public void QueueDisplayValue(IDisplaysLegend display, ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs valueArgs, PrepareEventArgs lastPrepareArgs, bool recentlyMoved)
        {
            lock (m_operationLock)
            {
	            // Either key means the display is already queued, so only the value entry is
	            // replaced; a pending legend stays and is drawn first.
	            var isEnqueued = m_legendBaseUpdateDictionary.ContainsKey(display) ||
	                              m_valueUpdateDictionary.ContainsKey(display);
	            m_valueUpdateDictionary[display] = new ValueUpdateEntry
	            {
		            ValueDisplayStringGenerator = valueDisplayStringGenerator,
		            ValueArgs = valueArgs,
		            LastPrepareArgs = lastPrepareArgs,
		            RecentlyMoved = recentlyMoved
	            };

	            if (!isEnqueued)
	            {
		            m_updateQueue.Enqueue(display);
	            }
            }
            // either way, get the worker monkeys to work
            m_signalOpForUpdate.Set();
        }

	    /// <summary>
	    ///  the thread entry function
	    /// </summary>
	    private void Thread_Entry()
        {
            ThreadManager.Add();

            // The shutdown flag is checked only before each wait, so after a drain the worker
            // either exits or blocks until the next signal.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
				// Auto-reset: several Set calls before this returns wake the worker once, which is
				// enough because the inner loop drains the whole queue.
				m_signalOpForUpdate.WaitOne();

				bool anymore;
				do
				{
	                IDisplaysLegend display = null;
					LegendUpdateEntry prepareArgumentsQueueEntry = null;
	                ValueUpdateEntry valueArgumentsQueueEntry = null;
		            lock(m_operationLock)
		            {
			            // A pass that finds the queue empty ends the drain loop with display still
			            // null.
			            anymore = m_updateQueue.Count > 0;
			            if (anymore)
			            {
				            // get a display
				            display = m_updateQueue.Dequeue();

				            // get the current data for it and remove it from the dictionary
				            // note that we prefer legend updates to value updates
				            if (m_legendBaseUpdateDictionary.ContainsKey(display))
				            {
					            prepareArgumentsQueueEntry = m_legendBaseUpdateDictionary[display];
					            m_legendBaseUpdateDictionary.Remove(display);
				            }
				            if (m_valueUpdateDictionary.ContainsKey(display))
				            {
					            valueArgumentsQueueEntry = m_valueUpdateDictionary[display];
					            m_valueUpdateDictionary.Remove(display);
				            }
			            }
		            }

		            // Drawing runs outside the lock so callers can keep queuing while a display
		            // renders; priority is Normal only while drawing.
		            if (display != null)
					{
						// bump the thread priority
						Thread.CurrentThread.Priority = ThreadPriority.Normal;

						if (prepareArgumentsQueueEntry != null)
						{
							display.DisplayLegend(prepareArgumentsQueueEntry.PrepareData);
						}
						if (valueArgumentsQueueEntry != null)
						{
							display.DisplayValue(valueArgumentsQueueEntry.ValueDisplayStringGenerator,
								valueArgumentsQueueEntry.ValueArgs, valueArgumentsQueueEntry.LastPrepareArgs,
								valueArgumentsQueueEntry.RecentlyMoved);
						}

						Thread.CurrentThread.Priority = DisplayUpdaterThreadPriority;
					}
				} while (anymore);
            }
        }

	    private class LegendUpdateEntry
		{
			public PrepareEventArgs PrepareData { get; set; }
		}

	    private class ValueUpdateEntry
		{
			public ValueDisplayStringGenerator ValueDisplayStringGenerator { get; set; }
			public ValueEventArgs ValueArgs { get; set; }
			public PrepareEventArgs LastPrepareArgs { get; set; }
			public bool RecentlyMoved { get; set; }
		}
	}
}

/*
 * Collects redraw requests for tiles from any thread and carries them out on one background
 * thread. ExitProcess stores a tile's newest legend data and DisconnectBitmap its newest value
 * data, each in a dictionary under _lock. A tile is queued only if it had no pending entry, so
 * each tile is in the queue at most once and only its latest data gets drawn. Both methods then
 * set an event that wakes the worker thread started by the constructor. The worker empties the
 * queue and, outside the lock, calls FreeBuilder and then JoinTemplate on each tile's invoker.
 */
using PRIRORA.AssignerLib;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using ThreadPriority = System.Threading.ThreadPriority;

namespace USBTiles
{
    /// <summary>
    /// Updates the value and legend displays of the tiles on a background thread.
    /// </summary>
    /// <remarks>
    /// Intended as a single instance (only one instance allowed).
    /// 
    /// </remarks>
    public class AssistantServerLayout : PRIRORA.UtilsLib.Singleton<AssistantServerLayout>
    {
        #region member variables

        /// <summary>
        /// Priority of the update thread while it is not drawing.
        /// </summary>
        private const ThreadPriority IdlePriority = ThreadPriority.BelowNormal;

        /// <summary>
        /// Auto-reset, so several Set calls made while the worker is drawing count as a single
        /// wake-up; ProcessQueue handles this by emptying the whole queue on each wake-up.
        /// </summary>
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);

        /// <summary>
        /// Queue of tiles needing an update.
        /// </summary>
        private readonly Queue<FunctionInvokerServerLayout> _queue = new Queue<FunctionInvokerServerLayout>();

        /// <summary>
        /// Pending legend updates of the tiles.
        /// </summary>
        private readonly Dictionary<FunctionInvokerServerLayout, PrepareItem> _prepareData = new Dictionary<FunctionInvokerServerLayout, PrepareItem>();
            
        /// <summary>
        /// Pending value updates of the tiles.
        /// </summary>
        private readonly Dictionary<FunctionInvokerServerLayout, ValueItem> _valueData = new Dictionary<FunctionInvokerServerLayout, ValueItem>();

        /// <summary>
        /// Lock for queue management (_queue, _valueData, _prepareData)
        /// </summary>
        private readonly object _lock = new object();
        #endregion member variables

        #region construction/destruction

        /// <summary>
        /// Creates and starts the update thread, which
        /// is running at all times.
        /// </summary>
        public AssistantServerLayout()
        {
            // A background thread does not keep the process alive; it loops forever in
            // ProcessQueue.
            System.Threading.Thread thread = new System.Threading.Thread(ProcessQueue);
            thread.IsBackground = true;
            thread.Name = "Tile Bitmap Value and Legend Display Update Thread";
            // The thread waits at below-normal priority, and ProcessQueue raises it only while it
            // draws a tile.
            thread.Priority = IdlePriority;
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();
        }
        #endregion construction/destruction

        #region additional member functions

        /// <summary>
        /// Queues a legend update for the tile, replacing any pending value update.
        /// </summary>
        public void ExitProcess(FunctionInvokerServerLayout tile, PrepareEventArgs prepareEventArgs)
        {
            bool valueChange;

            lock ( _lock )
            {
                // A pending value update for the tile is discarded because this legend update
                // takes its place; valueChange records that the tile is already in _queue.
                valueChange = false;
                if (_valueData.ContainsKey(tile))
                {
                    _valueData.Remove(tile);
                    valueChange = true;
                }
                // A pending legend update also means the tile is already queued; the assignment
                // below overwrites it.
                if (!valueChange)
                {
                    valueChange = _prepareData.ContainsKey(tile);
                }

                _prepareData[tile] = new PrepareItem() { PrepareData = prepareEventArgs };
 
                // Only tiles not yet queued are enqueued, so a tile is in _queue exactly when it
                // has an entry in _prepareData or _valueData. Example: DisconnectBitmap(t, v1)
                // queues t; DisconnectBitmap(t, v2) replaces v1; ExitProcess(t, p) drops v2 and
                // stores p; the worker then dequeues t once and draws only p.
                if (!valueChange)
                {
                    _queue.Enqueue(tile);
                }
            }
            // The event is set after the lock is released, so the woken worker can take the lock
            // straight away.
            _signal.Set();
        }

        /// <summary>
        /// Queues a value update for the tile.
        /// </summary>
        public void DisconnectBitmap(FunctionInvokerServerLayout tile, ValueDisplayStringGenerator valueDisplay,
            RealValueEventArgs args, RealPrepareEventArgs prepareArgs, bool recentlyMoved)
        {
            bool valueChange;

            lock ( _lock )
            {
                // Unlike ExitProcess, this keeps a pending legend update, and both updates are
                // applied when the tile is dequeued.
                valueChange = _prepareData.ContainsKey(tile) || _valueData.ContainsKey(tile);
                _valueData[tile] = new ValueItem
                {
                    ValueDisplayStringGenerator = valueDisplay,
                    ValueArgs = args,
                    LastPrepareArgs = prepareArgs,
                    RecentlyMoved = recentlyMoved,
                };
                
                if (!valueChange)
                {
                    _queue.Enqueue(tile);
                }
            }
            _signal.Set();
        }

        /// <summary>
        /// Continuously check for new tiles to update.
        /// </summary>
        private void ProcessQueue()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();
            while (true)
            {
                _signal.WaitOne();

                bool contine;
                do
                {
                    FunctionInvokerServerLayout uiInvoker = null;
                    PrepareItem prepareData = null;
                    ValueItem valueData = null;
                    // Entries are read and removed under the lock, but drawing happens outside it,
                    // so callers are not blocked while a bitmap is drawn.
                    lock ( _lock )
                    {
                        // The inner loop ends once the queue is empty. If a Set arrives during
                        // this loop, the next WaitOne returns at once and may find nothing to do,
                        // which is harmless.
                        contine = _queue.Count > 0;
                        if (contine)
                        {
                            uiInvoker = _queue.Dequeue();
                            if (_prepareData.ContainsKey(uiInvoker))
                            {
                                prepareData = _prepareData[uiInvoker];
                                _prepareData.Remove(uiInvoker);
                            }

                            if (_valueData.ContainsKey(uiInvoker))
                            {
                                valueData = _valueData[uiInvoker];
                                _valueData.Remove(uiInvoker);
                            }
                        }
                    }
                    if (uiInvoker != null)
                    {
                        // Priority is raised only for the drawing and is restored to IdlePriority
                        // afterwards.
                        Thread.CurrentThread.Priority = ThreadPriority.Normal;

                        // The legend data is applied before the value. For
                        // MenuItemScopeServerLayout this means FreeBuilder empties the value bar
                        // on invalid data before JoinTemplate draws any new value.
                        if (prepareData != null)
                        {
                            uiInvoker.FreeBuilder(prepareData.PrepareData);
                        }
                        if (valueData != null)
                        {
                            uiInvoker.JoinTemplate(valueData.ValueDisplayStringGenerator, valueData.ValueArgs, 
                                valueData.LastPrepareArgs, valueData.RecentlyMoved);
                        }
                        Thread.CurrentThread.Priority = IdlePriority;
                    }
                }
                while (contine);
            }
        }

        /// <summary>
        /// Holds the pending legend data of a tile between ExitProcess and ProcessQueue.
        /// </summary>
        private class PrepareItem
        {
            public PrepareItem()
            {
                ;
            }
            private PrepareEventArgs _prepareEventArgs;

            public PrepareEventArgs PrepareData
            {
                get { return _prepareEventArgs; }
                set { _prepareEventArgs = value; }
            }
        }

        /// <summary>
        /// Holds all four arguments of DisconnectBitmap, so JoinTemplate receives them exactly as
        /// they were queued.
        /// </summary>
        private class ValueItem
        {
            public ValueItem()
            {
                ;
            }
            private ValueDisplayStringGenerator _valueDisplayStringGenerator;

            public ValueDisplayStringGenerator ValueDisplayStringGenerator
            {
                get { return _valueDisplayStringGenerator; }
                set { _valueDisplayStringGenerator = value; }
            }
            private RealValueEventArgs _realValueEventArgs;

            public RealValueEventArgs ValueArgs
            {
                get { return _realValueEventArgs; }
                set { _realValueEventArgs = value; }
            }
            private RealPrepareEventArgs _realPrepareEventArgs;

            public RealPrepareEventArgs LastPrepareArgs
            {
                get { return _realPrepareEventArgs; }
                set { _realPrepareEventArgs = value; }
            }
            private bool _recentlyMoved;

            public bool RecentlyMoved
            {
                get { return _recentlyMoved; }
                set { _recentlyMoved = value; }
            }
        }
        #endregion additional member functions
    }
}

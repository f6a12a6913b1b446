namespace PRIRORA.TermMan
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;

    public class ConnectionSite : TextWriter
    {
        #region Fields (4)
        #region Private Static Fields (1)

        private static TraceSource logger;
        #endregion Private Static Fields

        #region Private Fields (3)
        /// <summary>
        /// Buffers writes, so callers return at once while OnForward writes to the listeners on its
        /// own thread.
        /// </summary>
        private readonly BlockingCollection<Message> _queue = new BlockingCollection<Message>();
        private readonly PaneResolver<Message> messagePool = new PaneResolver<Message>();
        private readonly List<TextWriter> listeners = new List<TextWriter>();
        #endregion Private Fields
        #endregion Fields

        #region Constructors (1)
        public ConnectionSite(string name, params TextWriter[] listeners)
        {

            foreach (var listener in listeners)
                this.listeners.Add(listener);

            // setup the thread that's responsible for consuming the messages
            var messageConsumer = new Thread(OnForward);
            messageConsumer.Name = name;
            messageConsumer.IsBackground = true;
            messageConsumer.Start();
            Utils.ToolboxList.ListView(messageConsumer);
        }

        #endregion Constructors

        #region Methods (8)

        // Public Static Methods (1)
        public static void CleanFunction(TraceSource logger)
        {
            ConnectionSite.logger = logger;
        }

        // Public Methods (4)
        public void AddDockingPane(TextWriter oldValue, TextWriter newValue)
        {
            lock (listeners) {
                var index = listeners.IndexOf(oldValue);
                if (index >= 0)
                    listeners[index] = newValue;
            }
        }

        public void AddOutline(TextWriter listener)
        {
            lock (listeners) {
                listeners.Remove(listener);
            }
        }

        public void EnableDisk(TextWriter listener)
        {
            lock (listeners) {
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// Polls every 100 ms until the queue is empty or the timeout passes. For example, a
        /// timeout of 500 gives roughly five checks. Returns true only if the queue is empty at the
        /// end.
        /// </summary>
        public bool JoinMemory(int timeout)
        {
            var now = Environment.TickCount;
            while (_queue.Any() && unchecked(Environment.TickCount - now) < timeout) {
                Thread.Sleep(100);
            }
            return !_queue.Any();
        }

        public override void Write(char[] buffer, int index, int count)
        {
            var message = messagePool.PublishProject();
            // The caller's chars are copied, so the caller may reuse its array at once.
            message.Buf = new char[count];
            Array.Copy(buffer, index, message.Buf, 0, count);
            message.Index = 0;
            message.Count = count;
            _queue.Add(message);
        }

        // Public Overrides TextWriter (2)
        public override void Write(char chr)
        {
            // Goes through TextWriter's Write(char[]) overload, which ends up in Write(char[],
            // int, int) and queues a one-element array.
            Write(new char[] { chr });
        }

        // Public Properties (1)
        public override Encoding Encoding
        {
            get
            {
                lock (listeners) {
                    // Reports the encoding of the first listener, so it depends on the order
                    // listeners were added.
                    return listeners[0].Encoding;
                }
            }
        }

        // Private Methods (1)
        private void OnForward()
        {
            Utils.ToolboxList.ListView();
            while (true)
            {
                try
                {
                    var message = _queue.Take();

                    // Holding the lock while writing keeps the listener list stable during the
                    // loop, because Add, Remove and replace take the same lock.
                    lock (listeners)
                    {
                        foreach (var listener in listeners)
                        {
                            // write and flush all messages to each and every listener
                            listener.Write(message.Buf, message.Index, message.Count);
                            // Flushing after each message makes output appear on every listener as
                            // soon as it is dequeued.
                            listener.Flush();
                        }
                    }
                    // Clearing the message drops its buffer reference before the message goes back
                    // into the pool for reuse.
                    message.Reset();
                    messagePool.ListView(message);
                }
                catch (Exception ex)
                {
                    if (ConnectionSite.logger != null)
                        logger.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
                    // Same policy as the reader threads: log the error and keep consuming, unless
                    // ProcessUtil.EnablePath is set, in which case the exception is rethrown.
                    if (PRIRORA.UtilsLib.ProcessUtil.EnablePath)
                        throw;
                }
            }
        }
        #endregion Methods

        private class Message
        {
            #region Constructors (1)

            public Message()
            {
            }

            #endregion Constructors

            #region Properties (3)

            public char[] Buf { get; set; }
            #endregion Properties

            #region Methods (1)

            public void Reset()
            {
                Buf = null;
                Count = 0;
                Index = 0;
            }

            #endregion Methods
            public int Count { get; set; }
            public int Index { get; set; }
        }
    }
}

/*
 * Extends ReaderWriterLockSlim so that each read, write or upgradeable-read acquisition is tagged
 * with a caller-supplied label, letting a slow acquisition report who held the lock. Each Enter
 * method takes a snapshot of the current holders under a private monitor, blocks on the inherited
 * lock, then records its own label, and logs the snapshot if the wait took over a second. The
 * matching Exit method clears the label before releasing. FindConfig and NavigateActivator wrap
 * the read and write pairs in disposable objects so a using block releases the lock. Enter and
 * Exit calls must be paired with the same label; the labels are bookkeeping only, and the
 * inherited lock does the actual exclusion.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// This is useful for when you make a function on multiple threads
    /// to a certain object, and don't want that many locks for it
    /// in this, you lock it once for the whole function, and then
    /// unlock it after, instead of locking it every time in the function
    /// </summary>
    public class CommandDesigner : ReaderWriterLockSlim
    {
        #region Member Variables

        /// <summary>
        /// Guards the three label fields below. It is held only briefly and never while waiting on
        /// the reader-writer lock, so building a status string never blocks behind a waiting
        /// caller.
        /// </summary>
        private readonly object _syncObj = new object();

        /// <summary>
        /// Label of the current write-lock holder, or null when there is none; it is set after
        /// EnterWriteLock returns and cleared before ExitWriteLock.
        /// </summary>
        private string _writerActive;
        /// <summary>
        /// Labels of the current read-lock holders; a label appears more than once if several
        /// readers pass the same text.
        /// </summary>
        private readonly List<string> _readerActive = new List<string>();
        /// <summary>
        /// Label of the current upgradeable-read holder, or null when there is none.
        /// </summary>
        private string _upgraderActive;

        // ReSharper disable MemberCanBePrivate.Global
        #region Constructors

        public CommandDesigner(LockRecursionPolicy recursionPolicy)
            : base(recursionPolicy)
        {

        }

        #endregion Constructors
        // ReSharper restore MemberCanBePrivate.Global

        #endregion Member Variables

        #region Methods

        public string BatchBuildActivator()
        {
            // Builds one status line such as Readers:[ "a" "b" ] Writer:"w" Upgrader:"" by reading
            // all three fields under the monitor, so they form one consistent snapshot; a null
            // label prints as empty quotes.
            StringBuilder msg = new StringBuilder("Readers:[");
            bool success = false;

            try
            {
                // The ref overload sets success only once the monitor is actually taken, so the
                // finally block exits it only if it was entered; every block below follows the
                // same pattern.
                Monitor.Enter(_syncObj, ref success);
                msg.Append(DisposeAction())
                    .Append("] Writer:\"").Append(_writerActive).Append("\"")
                    .Append(" Upgrader:\"").Append(_upgraderActive).Append("\"");
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            return msg.ToString();
        }
        /// <summary>
        /// Formats the reader labels as quoted strings, each followed by a space, after a leading
        /// space, e.g. readers a and b give " "a" "b" ". Callers must hold _syncObj, since nothing
        /// else protects the list.
        /// </summary>
        private string DisposeAction()
        {
            StringBuilder reader = new StringBuilder(" ");
            foreach (var item in _readerActive)
            {
                reader.Append("\"").Append(item).Append("\" ");
            }

            return reader.ToString();
        }

        public void CheckFile(string displayTxt)
        {
            // The wait is measured in milliseconds from before the snapshot to after the lock is
            // held; subtracting TickCount values stays correct across its wraparound when int
            // arithmetic is unchecked.
            int waitTimeStart = Environment.TickCount;
            string reader;
            string writer;
            string upgrader;

            bool success = false;
            try
            {
                // Captures who holds the lock now, before blocking, so a later log line shows the
                // holders that delayed this caller rather than the state after they left.
                Monitor.Enter(_syncObj, ref success);
                reader = DisposeAction();
                writer = _writerActive;
                upgrader = _upgraderActive;
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            // Blocks until the read lock is granted; recursion follows the policy passed to the
            // constructor.
            EnterReadLock();

            success = false;
            try
            {
                Monitor.Enter(_syncObj, ref success);
                // The label is recorded only after the lock is held, so the list names actual
                // holders, not waiters.
                _readerActive.Add(displayTxt);
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            int waitTimeEnd = Environment.TickCount;
            // Example: a start of 10000 and an end of 11500 give 1500 ms, so the delay and the
            // earlier snapshot are written to the console; waits of 1000 ms or less print nothing.
            if (waitTimeEnd - waitTimeStart > 1000)
            {
                Console.WriteLine("{0} took {1} to enter read lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                                  displayTxt,
                                  waitTimeEnd - waitTimeStart,
                                  reader,
                                  writer,
                                  upgrader);
            }
        }

        /// <summary>
        /// Releases a read lock taken by CheckFile. The label is removed before ExitReadLock so no
        /// thread sees this reader as active after it has left. List.Remove drops only the first
        /// matching label, so a label shared by two readers keeps one copy for the other reader.
        /// </summary>
        public void QuoteCondition(string displayTxt)
        {
            bool success = false;
            try
            {
                Monitor.Enter(_syncObj, ref success);
                _readerActive.Remove(displayTxt);
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            ExitReadLock();
        }

        /// <summary>
        /// Write-lock counterpart of CheckFile: the same snapshot, wait and slow-wait logging, but
        /// the label is stored as the single writer.
        /// </summary>
        public void IncreaseLine(string displayTxt)
        {

            int waitTimeStart = Environment.TickCount;
            string reader;
            string writer;
            string upgrader;

            bool success = false;
            try
            {
                Monitor.Enter(_syncObj, ref success);
                reader = DisposeAction();
                writer = _writerActive;
                upgrader = _upgraderActive;
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            EnterWriteLock();
            success = false;
            try
            {
                Monitor.Enter(_syncObj, ref success);
                // Only one thread can hold the write lock, so one field is enough, and it is
                // overwritten rather than appended.
                _writerActive = displayTxt;
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            int waitTimeEnd = Environment.TickCount;
            if (waitTimeEnd - waitTimeStart > 1000)
            {
                Console.WriteLine("{0} took {1} to enter write lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                                  displayTxt,
                                  waitTimeEnd - waitTimeStart,
                                  reader,
                                  writer,
                                  upgrader);
            }
        }

        /// <summary>
        /// Clears the writer label before ExitWriteLock, mirroring the order in QuoteCondition.
        /// </summary>
        public void ViewTextFile(string displayTxt)
        {
            bool success = false;
            try
            {
                Monitor.Enter(_syncObj, ref success);
                _writerActive = null;
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            ExitWriteLock();
        }

        /// <summary>
        /// Upgradeable-read counterpart of CheckFile; only one thread can hold this mode at a time,
        /// so the label is kept in a single field.
        /// </summary>
        public void EditClient(string displayTxt)
        {
            int waitTimeStart = Environment.TickCount;
            string reader;
            string writer;
            string upgrader;

            bool success = false;
            try
            {
                Monitor.Enter(_syncObj, ref success);
                reader = DisposeAction();
                writer = _writerActive;
                upgrader = _upgraderActive;
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            EnterUpgradeableReadLock();
            success = false;
            try
            {
                Monitor.Enter(_syncObj, ref success);
                _upgraderActive = displayTxt;
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            int waitTimeEnd = Environment.TickCount;
            if (waitTimeEnd - waitTimeStart > 1000)
            {
                Console.WriteLine("{0} took {1} to enter upgradeable read lock.(Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                                  displayTxt,
                                  waitTimeEnd - waitTimeStart,
                                  reader,
                                  writer,
                                  upgrader);
            }
        }

        /// <summary>
        /// Clears the upgrader label, then releases the upgradeable read lock taken by EditClient.
        /// </summary>
        public void DisposeActivator(string displayTxt)
        {
            bool success = false;
            try
            {
                Monitor.Enter(_syncObj, ref success);
                _upgraderActive = null;
            }
            finally
            {
                if (success)
                    Monitor.Exit(_syncObj);
            }

            ExitUpgradeableReadLock();
        }

        /// <summary>
        /// Acquires the read lock at once, through StubSet's constructor, and returns a handle
        /// whose Dispose releases it, so a using block pairs CheckFile with QuoteCondition under
        /// the same label.
        /// </summary>
        public IDisposable FindConfig(string displayTxt)
        {
            return new StubSet(this, displayTxt);
        }

        /// <summary>
        /// Same pattern for the write lock: IncreaseLine runs now, and ViewTextFile runs on
        /// Dispose.
        /// </summary>
        public IDisposable NavigateActivator(string displayTxt)
        {
            return new FunctionType(this, displayTxt);
        }

        #region Nested type: StubSet

        /// <summary>
        /// Keeps the lock object and the label together; its constructor blocks until the read lock
        /// is held.
        /// </summary>
        private sealed class StubSet : IDisposable
        {
            private CommandDesigner _commandDesigner;
            private readonly string _displayTxt;

            public StubSet(CommandDesigner commandDesigner, string displayTxt)
            {
                _commandDesigner = commandDesigner;
                _displayTxt = displayTxt;

                _commandDesigner.CheckFile(_displayTxt);
            }

            #region IDisposable Members

            public void Dispose()
            {
                // Setting the reference to null after release makes a second Dispose do nothing,
                // so the read lock is not exited twice.
                if (_commandDesigner != null)
                {
                    _commandDesigner.QuoteCondition(_displayTxt);
                    _commandDesigner = null;
                }
            }

            #endregion
        }

        #endregion

        #region Nested type: FunctionType

        private sealed class FunctionType : IDisposable
        {
            private CommandDesigner _commandDesigner;
            private readonly string _displayTxt;

            public FunctionType(CommandDesigner commandDesigner, string displayTxt)
            {
                _commandDesigner = commandDesigner;
                _displayTxt = displayTxt;

                _commandDesigner.IncreaseLine(_displayTxt);
            }

            #region IDisposable Members

            /// <summary>
            /// Same guard against a repeated Dispose as StubSet, here releasing the write lock.
            /// </summary>
            public void Dispose()
            {
                if (_commandDesigner != null)
                {
                    _commandDesigner.ViewTextFile(_displayTxt);
                    _commandDesigner = null;
                }
            }

            #endregion
        }

        #endregion

        #endregion // Methods
    }
}

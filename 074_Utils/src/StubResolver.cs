/*
 * ReaderWriterLockSlim that records which named holders own it, to help diagnose contention. Each
 * Enter method snapshots the recorded readers, writer and upgrader, waits for the lock, and then
 * records the new holder. If the wait took more than 1000 ms, it prints a console line with that
 * snapshot. Each matching Exit method clears the record first and then releases the lock.
 * AllocateCommand and PrintGroup wrap the read and write pairs in disposable scopes for a using
 * block, and OrderStore returns a one-line summary of the current holders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class StubResolver : ReaderWriterLockSlim
    {
        /// <summary>
        /// Only one name is kept for each. With a recursion policy that allows reentry, a nested
        /// enter overwrites it and the first exit clears it.
        /// </summary>
        private string writer, upgrader;

        readonly Object syncRoot = new Object();

        /// <summary>
        /// Readers are recorded in entry order. Duplicates are allowed, and each DetachPane removes
        /// the first matching name.
        /// </summary>
        readonly List<string> readers = new List<string>();

        public StubResolver(LockRecursionPolicy recursionPolicy)
        : base(recursionPolicy)
        {
        }

        /// <summary>
        /// With readers "a" and "b" and no writer, this gives Readers:[ "a" "b" ] Writer:""
        /// Upgrader:"".
        /// </summary>
        public string OrderStore()
        {
            StringBuilder result = new StringBuilder("Readers:[");

            lock (this.syncRoot)
            {
                result.Append(FormatReaders());

                result.Append("] Writer:\"");
                result.Append(this.writer);
                result.Append("\" Upgrader:\"");
                result.Append(this.upgrader);
                result.Append("\"");
            }

            return result.ToString();
        }

        /// <summary>
        /// Callers must hold syncRoot, because nothing else protects the list while it is
        /// enumerated.
        /// </summary>
        private string FormatReaders()
        {
            var result = new StringBuilder(" ");

            foreach (string element in this.readers)
                result.Append("\"").Append(element).Append("\" ");

            return result.ToString();
        }

        public void HideActivity(string holder)
        {

            // Environment.TickCount counts milliseconds and wraps, but the int subtraction below
            // still gives the right elapsed time across a wrap in the default unchecked context.
            int startTime = Environment.TickCount;

            string preReadHolders, preWriteHolders, preUpgradeReadHolders;

            // The snapshot is taken before waiting, so the log shows who held the lock when this
            // caller began to wait.
            lock (this.syncRoot)
            {
                preReadHolders = this.FormatReaders();
                preWriteHolders = this.writer;
                preUpgradeReadHolders = this.upgrader;
            }

            // If EnterReadLock throws, for example on recursion the policy does not allow, no name
            // is recorded.
            this.EnterReadLock();

            // The name is added only after the lock is granted, so the list never shows a waiting
            // caller as a holder.
            lock (this.syncRoot)
                this.readers.Add(holder);

            int endTime = Environment.TickCount;

            if ((endTime - startTime) > 1000)
            {
                Console.WriteLine("{0} took {1} to enter read lock. " +
                                "(Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                holder, endTime - startTime, preReadHolders,
                preWriteHolders, preUpgradeReadHolders);
            }
        }

        public void DetachPane(string holder)
        {
            lock (this.syncRoot)
                this.readers.Remove(holder);

            this.ExitReadLock();
        }

        public void ShowXmlFile(string holder)
        {

            int startTime = Environment.TickCount;

            string preReadHolders, preWriteHolders, preUpgradeReadHolders;

            lock (this.syncRoot)
            {
                preReadHolders = this.FormatReaders();
                preWriteHolders = this.writer;
                preUpgradeReadHolders = this.upgrader;
            }

            // The writer is recorded only after the lock is granted, for the same reason as the
            // reader list.
            this.EnterWriteLock();

            lock (this.syncRoot)
                this.writer = holder;

            int endTime = Environment.TickCount;
            if ((endTime - startTime) > 1000)
            {
                Console.WriteLine("{0} took {1} to enter write lock. " +
                        "(Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                holder, endTime - startTime, preReadHolders, preWriteHolders,
                preUpgradeReadHolders);
            }
        }
        
        
        public void ProcessTeltanex(string holder)
        {
            // Clearing before ExitWriteLock means the next writer, which can record itself only
            // after this release, is never wiped out by this call.
            lock (this.syncRoot)
                this.writer = null;

            this.ExitWriteLock();
        }
 
        public void RegisterMenu(string holder)
        {
            int startTime = Environment.TickCount;

                string preReadHolders, preWriteHolders, preUpgradeReadHolders;

            lock (this.syncRoot)
            {
                preReadHolders = this.FormatReaders();
                preWriteHolders = this.writer;
                preUpgradeReadHolders = this.upgrader;
            }

            // The upgrader is recorded after the grant and cleared before release, matching the
            // write path.
            this.EnterUpgradeableReadLock();

            lock (this.syncRoot)
                this.upgrader = holder;
                                                                           
            int endTime = Environment.TickCount;

            if ((endTime - startTime) > 1000)
            {
                Console.WriteLine("{0} took {1} to enter upgradeable read lock.(Readers:" +
                                                         "[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                holder, endTime - startTime, preReadHolders, preWriteHolders, preUpgradeReadHolders);
            }
        }

        /// <summary>
        /// Same order as ProcessTeltanex: clear the record first, then release.
        /// </summary>
        public void ToggleDevice(string holder)
        {
            lock (this.syncRoot)
                this.upgrader = null;
             
            this.ExitUpgradeableReadLock();
        }

        /// <summary>
        /// The returned object enters the read lock when it is created and releases it when
        /// disposed.
        /// </summary>
        public IDisposable AllocateCommand(String holder)
        {
            return new FormSettings(this, holder);
        }

        public IDisposable PrintGroup(String value)
        {
            return new SelectionInfo(this, value);
        }

        /// <summary>
        /// Dispose sets owner to null, so a second call does nothing instead of releasing the lock
        /// twice.
        /// </summary>
        class FormSettings : IDisposable

        {
            StubResolver owner;
            readonly string element;

            public FormSettings(StubResolver owner, string element)
            {
                this.owner = owner;
                this.element = element;
                this.owner.HideActivity(this.element);
   
             }

            public void Dispose()
            {
                if (this.owner != null)
                {
                    this.owner.DetachPane(this.element);
                    this.owner = null;
                }
            }
        }

        /// <summary>
        /// Write-lock counterpart: the constructor enters through ShowXmlFile, and Dispose exits
        /// through ProcessTeltanex only once.
        /// </summary>
        class SelectionInfo : IDisposable
        {
            StubResolver owner;
            readonly String element;

            public SelectionInfo(StubResolver owner, string element)
            {
                this.owner = owner;
                this.element = element;
                this.owner.ShowXmlFile(this.element);
            }

            public void Dispose()
            {
                if (this.owner != null)
                {
                    this.owner.ProcessTeltanex(this.element);
                    this.owner = null;
                }
            }
        }
    }
}

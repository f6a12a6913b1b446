/*
 * Wraps a ReaderWriterLockSlim so callers always take the exclusive write lock, but take and
 * release the shared read lock only when the platform check made at type load reports a Windows
 * variant. Elsewhere the read pair does nothing. Four public empty methods are marked obsolete as
 * errors, so any call to them fails to compile. Each enter must be paired with its exit on the
 * same thread.
 */
using System;
using System.Threading;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace Communication.Ftdi
{
    internal class FileDesigner : ReaderWriterLockSlim
    {
        /// <summary>
        /// Evaluated once per type, so read-lock behaviour cannot change while the process runs.
        /// </summary>
        private static readonly bool queryHeader = ProcessUtil.SoftwarePlatform.IsWindowsVariant();

        /// <inheritdoc cref="FtdiDriverLock.EnterDeviceHandleWriteLock"/>
        [Obsolete("Use the FtdiDriverLock.EnterDeviceHandleWriteLock instead", true)]
        public void FindStore()
        { }

        /// <inheritdoc cref="FtdiDriverLock.ExitDeviceHandleWriteLock"/>
        [Obsolete("Use the FtdiDriverLock.ExitDeviceHandleWriteLock instead", true)]
        public void BuildAssistant()
        { }

        /// <inheritdoc cref="FtdiDriverLock.EnterDeviceHandleReadLock"/>
        [Obsolete("Use the FtdiDriverLock.EnterDeviceHandleReadLock instead", true)]
        public void FreeCondition()
        { }

        /// <inheritdoc cref="FtdiDriverLock.ExitDeviceHandleReadLock"/>
        [Obsolete("Use the FtdiDriverLock.ExitDeviceHandleReadLock instead", true)]
        public void ConnectEmulator()
        { }

        internal void JoinCommand()
        {
            EnterWriteLock();
        }

        internal void ChangeVector()
        {
            ExitWriteLock();
        }

        /// <summary>
        /// When the flag is false, readers hold no lock and can run alongside a writer.
        /// </summary>
        internal void DeleteStub()
        {
            if (queryHeader)
            {
                EnterReadLock();
            }
        }

        /// <summary>
        /// Tests the same static flag as DeleteStub, so a matched enter and exit always agree on
        /// whether a lock is held.
        /// </summary>
        internal void ClosePartition()
        {
            if (queryHeader)
            {
                ExitReadLock();
            }
        }
    }
}

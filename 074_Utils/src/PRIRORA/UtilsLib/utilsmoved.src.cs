/*
 * Provides small shared utilities: disposable tokens that hold a ReaderWriterLockSlim read or
 * write lock until they are disposed, loading and saving GlobalSettings as XML in a fixed
 * configuration file, a thread-safe counter, and abstract base classes for utility interfaces. The
 * lock tokens enter the lock when they are created and exit it when they are disposed, so a using
 * block around Read or Write sets the locked region. The settings class works out its file path
 * once and reports failures on the console instead of throwing, apart from one argument check.
 */
namespace PRIRORA.UtilsLib
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Xml.Serialization;

    using Management = System.Management;

    using PRIRORA.UtilsLib;

    using ManagementPath = System.Management.ManagementPath;

    #endregion


    /// <summary>
    /// Each token has already entered the lock when it is returned, so the lock is released only by
    /// disposing that token. Because ReaderWriterLockSlim has thread affinity, the token must be
    /// disposed on the thread that acquired it.
    /// </summary>
    public static class ReaderWriterLockSlimExternsions
    {
        private sealed class ReadLockToken : IDisposable
        {
            public ReadLockToken(ReaderWriterLockSlim Backing)
            {
                // Backing is stored before the lock is entered. If EnterReadLock throws, for
                // example on recursion the lock does not allow, the constructor fails and no token
                // exists that could exit a lock it never held.
                this.Backing = Backing;
                Backing.EnterReadLock();
            }

            public void Dispose()
            {
                // The null check lets Dispose run more than once while exiting the lock only on
                // the first call; a second ExitReadLock would throw SynchronizationLockException.
                if (Backing != null)
                {
                    Backing.ExitReadLock();
                    Backing = null;
                }
            }

            private ReaderWriterLockSlim Backing;
        }

        /// <summary>
        /// Typical use: using (rwLock.Read()) { ... } holds shared access for the body of the block
        /// and releases it even if the body throws.
        /// </summary>
        public static IDisposable Read(this ReaderWriterLockSlim obj)
        {
            return new ReadLockToken(obj);
        }

        public static IDisposable Read(this ReaderWriterLockSlim obj, string name)
        {
            return new ReadLockToken(obj);
        }

        private sealed class WriteLockToken : IDisposable
        {
            public WriteLockToken(ReaderWriterLockSlim Backing)
            {
                this.Backing = Backing;
                // EnterWriteLock blocks until no other thread holds the lock in any mode, so this
                // constructor may wait for readers to leave.
                Backing.EnterWriteLock();
            }

            public void Dispose()
            {
                // As with the read token, clearing Backing after the exit turns any later Dispose
                // into a no-op.
                if (Backing != null)
                {
                    Backing.ExitWriteLock();
                    Backing = null;
                }
            }

            private ReaderWriterLockSlim Backing;
        }

        public static IDisposable Write(this ReaderWriterLockSlim obj)
        {
            return new WriteLockToken(obj);
        }

        public static IDisposable Write(this ReaderWriterLockSlim obj, string name)
        {
            return new WriteLockToken(obj);
        }
    }
}

namespace PRIRORA.UtilsLib {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Xml.Serialization;
    using Management = System.Management;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.FileRotate;
    using ManagementPath = System.Management.ManagementPath;

    /// <summary>
    /// Keeps the settings in a single file named ProcessUtil.cfg under
    /// SystemFilePaths.ConfigFileDir.
    /// </summary>
    internal static class ProcessUtilSettingsFile
    {
        private const string ProgramName = "ProcessUtil";
        private static readonly string standardFilePath;

        static ProcessUtilSettingsFile()
        {
            // The static constructor runs once, before first use. If ConfigFileDir throws here,
            // every later use of this class fails with TypeInitializationException.
            standardFilePath = Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, ProgramName + ".cfg");
        }

        public static string FilePath
        {
            get
            {
                return standardFilePath;
            }
        }

        /// <summary>
        /// Returns null when the file does not exist and also when reading or deserializing fails,
        /// so a null result alone does not tell the caller which case happened.
        /// </summary>
        public static PRIRORA.UtilsLib.GlobalSettings Load()
        {
            try
            {
                if (File.Exists(standardFilePath))
                {
                    return PRIRORA.UtilsLib.FileSerializableObject<PRIRORA.UtilsLib.GlobalSettings>.DeserializeViaXmlSerializer(standardFilePath);
                }
            }
            catch (Exception x)
            {
                // ProgramName is joined into the format string first, and {0} is then filled with
                // the exception text.
                Console.WriteLine("Error: failed reading " + ProgramName + " development settings from file:\n{0}", x);
            }
            return null;
        }

        public static bool Save(PRIRORA.UtilsLib.GlobalSettings settings)
        {
            return WriteToFile(settings, standardFilePath);
        }

        public static bool SaveBackup(PRIRORA.UtilsLib.GlobalSettings settings, string filePath)
        {
            // Both paths are made absolute before they are compared, so a relative or differently
            // written path that points to the standard file is rejected. For example,
            // "ProcessUtil.cfg" is rejected while the working directory is ConfigFileDir.
            // Path.GetFullPath throws on malformed input before anything is written.
            if (Path.GetFullPath(filePath) == Path.GetFullPath(standardFilePath))
            {
                throw new ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");
            }
            return WriteToFile(settings, filePath);
        }

        /// <summary>
        /// Returns true once serialization completes. Any exception is caught and logged, and the
        /// method returns false, so callers find out about failure only from the return value.
        /// </summary>
        private static bool WriteToFile(PRIRORA.UtilsLib.GlobalSettings settings, string filePath)
        {
            try
            {
                PRIRORA.UtilsLib.FileSerializableObject<PRIRORA.UtilsLib.GlobalSettings>.SerializeViaXmlSerializer(settings, filePath);
                return true;
            }
            catch (Exception x)
            {
                Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", filePath, x);
            }
            return false;
        }
    }
}

namespace PRIRORA.UtilsLib
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Xml.Serialization;

    using Management = System.Management;

    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.FileRotate;

    using ManagementPath = System.Management.ManagementPath;
    #endregion


    /// <summary>
    /// Hands out increasing uint values that start at 1. The lock stops two threads from reading
    /// the same value before either has incremented it.
    /// </summary>
    internal sealed class SequenceNumberGenerator {
        private uint nextValue = 1;
        private readonly object syncRoot = new object();

        public uint Next
        {
            get
            {
                uint num;
                lock (syncRoot)
                {
                    // The post-increment returns the current value and then advances it: the first
                    // read of Next gives 1, the second gives 2.
                    num = nextValue++;
                }
                return num;
            }
        }
    }
}

namespace PRIRORA.UtilsLib {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Xml.Serialization;
    using Management = System.Management;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.FileRotate;
    using ManagementPath = System.Management.ManagementPath;

    /// <summary>
    /// The interface members are implemented explicitly, so they can be reached only through an
    /// IAccessesService&lt;TService&gt; reference, not through a variable typed as this class or a
    /// subclass.
    /// </summary>
    internal abstract class ServiceAccessorBase<TService>
        : PRIRORA.UtilsLib.IAccessesService<TService> where TService : class {
        protected ServiceAccessorBase() {
        }

        bool PRIRORA.UtilsLib.IAccessesService<TService>.AccessService(Action<TService> action) {
            throw new NotSupportedException();
        }

        T0 PRIRORA.UtilsLib.IAccessesService<TService>.AccessService<T0>(Func<TService, T0> func) {
            throw new NotSupportedException();
        }
    }
}
namespace PRIRORA.UtilsLib
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Xml.Serialization;

    using Management = System.Management;

    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.FileRotate;

    using ManagementPath = System.Management.ManagementPath;
    #endregion


    /// <summary>
    /// The members of IComposesSequencedFilePaths are implemented explicitly, so callers reach
    /// InitialSequenceNumbers and ComposeFilePath only through the interface type.
    /// </summary>
    internal abstract class SequencedFilePathComposerBase : IComposesSequencedFilePaths {
        protected SequencedFilePathComposerBase() {
        }

        IEnumerable<ulong> IComposesSequencedFilePaths.InitialSequenceNumbers {
            get {
                throw new NotSupportedException();
            }
        }

        string IComposesSequencedFilePaths.ComposeFilePath(ulong sequenceNumber) {
            throw new NotSupportedException();
        }
    }
}

namespace PRIRORA.UtilsLib {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Xml.Serialization;
    using Management = System.Management;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.FileRotate;
    using ManagementPath = System.Management.ManagementPath;

    internal abstract class DeepCloneableBase : IDeepCloneable {
        protected DeepCloneableBase() {
        }

        public object DeepClone() {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Static class that provides some utilities that can be called from anywhere.
    /// </summary>
    public static class BuilderService
    {
        #region "Verkettung mehrerer Sequenzen"

        public static IEnumerable<T> ClearLine<T>(params IEnumerable<T>[] sequences)
        {
            // Concatenation is lazy; sequences are read only when the result is enumerated, and a
            // null sequence fails at that point.
            return new SequenceConcatenation<T>(sequences).Concatenated;
        }

        /// <summary>
        ///     Concatenates several sequences.
        /// </summary>
        /// <typeparam name="T">
        ///     The element type.
        /// </typeparam>
        private class SequenceConcatenation<T>
        {
            private readonly IEnumerable<T>[] sequences;

            /// <summary>
            ///     Initializes a new instance of the
            ///     <see cref="SequenceConcatenation{T}" />
            ///     class.
            /// </summary>
            /// <param name="sequences">
            ///     The sequences.
            /// </param>
            public SequenceConcatenation(params IEnumerable<T>[] sequences)
            {
                this.sequences = sequences;
            }

            /// <summary>
            ///     Gets all elements of the specified sequences, one after the other.
            /// </summary>
            public IEnumerable<T> Concatenated => sequences.SelectMany(sequence => sequence);
        }

        #endregion
    }

    /// <summary>
    ///     Deep copy extensions.
    /// </summary>
    public static class ClientLayout
    {
        #region "Tiefenkopie einer Elementauflistung"

        public static IEnumerable<T> ClearLine<T>(this IEnumerable<T> items) where T : AspectDictionary
        {
            // Clones lazily: each item is cloned only when the result is enumerated, and again on
            // every enumeration.
            return items.Select(item => (T)item.DeepClone());
        }

        #endregion
    }

    /// <summary>
    ///     Collection of extensions
    /// </summary>
    public static class ControlStream
    {
        #region "Elemente einer Auflistung freigeben"

        public static void ClearLine(this IEnumerable<IDisposable> items)
        {
            if (items == null)
            {
                return;
            }

            // Null returns early; otherwise every item is disposed in order, and an exception from
            // one Dispose stops the rest from being disposed.
            foreach (var item in AssemblyLayout.ClearLine<IDisposable>(items))
            {
                item.Dispose();
            }
        }

        #endregion
    }

    /// <summary>
    ///     Static Class that contain containers for INI file, ie. settings that can be iterated later.
    /// </summary>
    public static class IconLayout
    {
        /// <summary>
        ///     Loaded settings files by file name.
        /// </summary>
        private static readonly Dictionary<string, PackageInvoker> settingsFiles =
            new Dictionary<string, PackageInvoker>();

        /// <summary>
        ///     Returns an instance of the <see cref="PackageInvoker" />.
        /// </summary>
        public static PackageInvoker RemovePlugin()
        {
            return PublishServer($@"{ProcessUtil.ExecutableName}.ini");
        }

        /// <summary>
        ///     Gets a <see cref="PackageInvoker" /> object representing the specified INI file.
        /// </summary>
        /// <param name="fileName">
        ///     The INI file.
        /// </param>
        public static PackageInvoker PublishServer(string fileName)
        {
            PackageInvoker settings;
            // The same file name always gives back the same instance, so every caller shares one
            // in-memory set of values. The dictionary itself has no lock, so it must not be used
            // from several threads at once.
            if (settingsFiles.TryGetValue(fileName, out settings))
            {
                return settings;
            }

            settings = new PackageInvoker(fileName);
            // A missing file still caches an empty settings object. A file that exists but cannot
            // be read is not cached, so a later call loads it again and no save overwrites it.
            if (!settings.ProcessToolbar() &&
                File.Exists(Path.Combine(RegistryResolver.UpdateStream, settings.CloneServer)))
            {
                return settings;
            }

            settingsFiles.Add(fileName, settings);
            return settings;
        }

        /// <summary>
        ///     Save all settings to local config file.
        /// </summary>
        public static void CloneServer()
        {
            // Start up a task for each file written to prevent any one file
            // holding up any other IO.
            foreach (var settings in settingsFiles.Values)
            {
                // Auto start new task to write current file settings.
                Task.Run(
                    () =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName(@"SaveIniFiles");
                            settings.ViewTeltanex();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(@"IniFileManager: SaveIniFiles: Exception: {0}", ex);
                            // The exception is rethrown only when ProcessUtil.UnhandledExceptionsTerminateProcess is set;
                            // the task is not awaited, so the rethrow ends up only on the faulted
                            // task.
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            {
                                throw;
                            }
                        }
                        finally
                        {
                            // Runs whether or not the save succeeded, pairing with the BuildQueue
                            // call above.
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
        }
    }

    /// <summary>
    ///     This class provides access to the values in a Windows Initialisation file.
    /// </summary>
    public class PackageInvoker
    {
        /// <summary>
        ///     The name of this config file on disk
        /// </summary>
        private readonly string fileName;

        /// <summary>
        ///     Flat dictionary for key value pairs.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        ///     Initialize with the name of the file that the
        ///     settings are actually serialised to.
        /// </summary>
        public PackageInvoker(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        ///     Name of the file.
        /// </summary>
        public string CloneServer => fileName;

        /// <summary>
        ///     Load local config file into Dictionary in memory.
        /// </summary>
        public bool ProcessToolbar()
        {
            var path = Path.Combine(RegistryResolver.UpdateStream, CloneServer);
            if (!File.Exists(path))
            {
                return false;
            }

            XDocument document;
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    document = XDocument.Load(stream);
                }
            }
            catch (Exception)
            {
                // Any read or parse error counts as "not loaded" and leaves the existing values as
                // they were.
                return false;
            }

            // A document with no root still counts as loaded, with no values added.
            if (document?.Root == null)
            {
                return true;
            }

            lock (values)
            {
                // Every descendant is flattened to a name/value pair, so nesting is lost. The
                // first occurrence of a name wins, and values already in memory are never
                // overwritten by the file.
                foreach (var element in document.Root.Descendants())
                {
                    if (!values.ContainsKey(element.Name.ToString()))
                    {
                        values.Add(element.Name.ToString(), element.Value);
                    }
                }
            }

            return true;
        }

        /// <summary>
        ///     Save current INI file Dictionary in memory to disk.
        /// </summary>
        public bool ViewTeltanex()
        {
            try
            {
                RegistryResolver.InsertDialog(RegistryResolver.UpdateStream, null, null, null);
                var path = Path.Combine(RegistryResolver.UpdateStream, CloneServer);
                XDocument document;
                // The XML is built under the lock so it is a consistent snapshot, while the slower
                // disk write happens after the lock is released.
                lock (values)
                {
                    document = new XDocument(
                        new XElement(
                            @"initialisation",
                            values.Select(pair =>
                                new XElement(pair.Key, pair.Value))));
                }

                document.Save(path);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Gets a value in the INI file.
        /// </summary>
        /// <param name="key">
        ///     Key to index Dictionary.
        /// </param>
        /// <param name="value">
        ///     Value read from file.
        /// </param>
        /// <returns>
        ///     true if success, otherwise false.
        /// </returns>
        public bool BuildQueue<T>(string key, out T value)
        {
            lock (values)
            {
                string text;
                if (values.TryGetValue(key, out text))
                {
                    try
                    {
                        // Convert.ChangeType uses the current culture, so numbers saved under one
                        // culture may fail to parse under another; any conversion failure returns
                        // false with default(T).
                        value = (T)Convert.ChangeType(text, typeof(T));
                        return true;
                    }
                    catch (Exception)
                    {
                        //ignored
                    }
                }
            }

            value = default(T);
            return false;
        }

        /// <summary>
        ///     Gets a value in the INI file.
        /// </summary>
        /// <param name="key">
        ///     Key to index Dictionary.
        /// </param>
        /// <param name="value">
        ///     Value read from file.
        /// </param>
        /// <returns>
        ///     true if the key exists, otherwise false.
        /// </returns>
        public bool BuildQueue(string key, out string value)
        {
            lock (values)
            {
                return values.TryGetValue(key, out value);
            }
        }

        /// <summary>
        ///     Saves a value to the INI file.
        /// </summary>
        /// <param name="key">
        ///     Key to index Dictionary.
        /// </param>
        /// <param name="value">
        ///     Value to write into file.
        /// </param>
        public void ChangeToolbox<T>(string key, T value)
        {
            lock (values)
            {
                if (values.ContainsKey(key))
                {
                    // value.ToString() throws for a null value; the stored text is whatever
                    // ToString produces, which BuildQueue<T> must be able to convert back.
                    values[key] = value.ToString();
                }
                else
                {
                    values.Add(key, value.ToString());
                }
            }
        }

        /// <summary>
        ///     Remove a value to the INI file.
        /// </summary>
        /// <param name="key">
        ///     Key to remove.
        /// </param>
        public void ToggleDrive(string key)
        {
            lock (values)
            {
                values.Remove(key);
            }
        }

        /// <summary>
        ///     Remove all key and value to the INI file.
        /// </summary>
        public void OpenProject()
        {
            lock (values)
            {
                values.Clear();
            }
        }
    }

    /// <summary>
    ///     Provide some way to externally get the Mac address of the device.
    /// </summary>
    public static class BuilderQueue
    {
        public const string currentData = @"00bad0add000";

        /// <summary>
        ///     Get the MAC address of the first non-loopback interface or a default if none can be found.
        /// </summary>
        public static string RemovePlugin()
        {
            // Takes the first non-loopback interface in enumeration order, whether it is up or
            // not, so the result can change when adapters are added or reordered.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            if (networkInterface != null)
            {
                var address = networkInterface.GetPhysicalAddress().ToString();
                // A 6-byte hardware address formats as 12 hex digits without separators; any other
                // length, such as an empty address, falls back to the fixed value.
                if (address.Length == 12)
                {
                    // If we have a valid 12 digit hex number then return it.
                    return address;
                }
            }

            return currentData;
        }

        /// <summary>
        ///     Get all available network interfaces.
        /// </summary>
        public static IEnumerable<NetworkInterface> PublishServer()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(nic =>
                nic.OperationalStatus == OperationalStatus.Up &&
                nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        /// <summary>
        ///     Does the given network interface exist on this PC.
        /// </summary>
        /// <param name="macAddress">
        ///     Mac address to check exists.
        /// </param>
        /// <returns>
        ///     true if an interface with this address exists, otherwise false.
        /// </returns>
        public static bool CloneServer(string macAddress)
        {
            // Compares against PhysicalAddress.ToString(), so the argument must be 12 upper-case
            // hex digits with no separators.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.GetPhysicalAddress().ToString() == macAddress).Any();
        }
    }

    /// <summary>
    ///     ReaderWriterLockSlim that records who holds the lock and reports slow lock acquisitions to the console.
    /// </summary>
    public class ProjectStack : ReaderWriterLockSlim
    {
        /// <summary>
        ///     The name of the stack trace of the last thread to acquire the writer lock
        /// </summary>
        private string writerName;

        /// <summary>
        ///     The name of the stack trace of the last thread to acquire the upgrade lock
        /// </summary>
        private string upgraderName;

        /// <summary>
        ///     An object for locking this class.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        ///     List of threads that have acquired the reader lock and the names of their stack traces
        /// </summary>
        private readonly List<string> readerNames = new List<string>();

        /// <summary>
        ///     Constructor, just specifies the LockRecursionPolicy
        /// </summary>
        /// <param name="recursionPolicy">
        ///     The lock recursion policy.
        /// </param>
        public ProjectStack(LockRecursionPolicy recursionPolicy) : base(recursionPolicy)
        {
        }

        /// <summary>
        ///     Returns the current state of the lock as a string.
        /// </summary>
        public string ViewTeltanex()
        {
            var builder = new StringBuilder(@"Readers:[");
            // Read under syncRoot so the reader list is not changed by another thread while it is
            // being formatted.
            lock (syncRoot)
            {
                builder.Append(FormatReaders());
                builder.Append(@"] Writer:""");
                builder.Append(writerName);
                builder.Append(@""" Upgrader:""");
                builder.Append(upgraderName);
                builder.Append(@"""");
            }

            return builder.ToString();
        }

        /// <summary>
        ///     Returns a list of the reader stack traces as a single string.
        /// </summary>
        private string FormatReaders()
        {
            var builder = new StringBuilder(@" ");
            foreach (var reader in readerNames)
            {
                builder.Append(@"""").Append(reader).Append(@""" ");
            }

            return builder.ToString();
        }

        /// <summary>
        ///     Wraps EnterReadLock with the extra logic for recording the stack trace.
        /// </summary>
        public void ChangeToolbox(string name)
        {
            // Check for a timeout
            var start = Environment.TickCount;
            // The holders are captured before waiting so a slow-acquire message shows who held the
            // lock at the moment this caller started waiting, not after it got in.
            string readers, writer, upgrader;
            lock (syncRoot)
            {
                readers = FormatReaders();
                writer = writerName;
                upgrader = upgraderName;
            }

            // The name is recorded only after the lock is held, so the reader list holds only
            // threads that actually own a read lock.
            EnterReadLock();
            lock (syncRoot)
            {
                readerNames.Add(name);
            }

            var end = Environment.TickCount;
            // TickCount is in milliseconds; any wait longer than one second is logged. Subtracting
            // the two ints still gives the right duration when TickCount wraps past int.MaxValue.
            if (end - start > 1000)
            {
                // We waited for more than a second
                Console.WriteLine(
                    $@"{name} took {end - start} to enter read lock. (Readers:[{
                            readers
                        }] Writer:""{
                            writer
                        }"", Upgrader:""{
                            upgrader
                        }"")");
            }
        }

        /// <summary>
        ///     Wraps ExitReadLock with the extra logic for recording the stack trace.
        /// </summary>
        public void ToggleDrive(string name)
        {
            lock (syncRoot)
            {
                // The name is removed before the lock is released so the list never shows a reader
                // that has already left. List.Remove drops only the first equal entry, so readers
                // sharing one name are removed one at a time.
                readerNames.Remove(name);
            }

            ExitReadLock();
        }

        /// <summary>
        ///     Wraps EnterWriteLock with the extra logic for recording the stack trace.
        /// </summary>
        public void OpenProject(string name)
        {
            // Check for a timeout
            var start = Environment.TickCount;
            string readers, writer, upgrader;
            lock (syncRoot)
            {
                readers = FormatReaders();
                writer = writerName;
                upgrader = upgraderName;
            }

            // Blocks until every reader and any writer has left; the slow-acquire report below
            // then names them.
            EnterWriteLock();
            lock (syncRoot)
            {
                writerName = name;
            }

            var end = Environment.TickCount;
            if (end - start > 1000)
            {
                // We waited for more than a second
                Console.WriteLine(
                    $@"{name} took {end - start} to enter write lock. (Readers:[{
                            readers
                        }] Writer:""{
                            writer
                        }"", Upgrader:""{
                            upgrader
                        }"")");
            }
        }

        /// <summary>
        ///     Wraps ExitWriteLock with the extra logic for recording the stack trace.
        /// </summary>
        public void AddConnection(string name)
        {
            lock (syncRoot)
            {
                // Cleared while the write lock is still held so no later writer's name can be
                // overwritten by this one.
                writerName = null;
            }

            ExitWriteLock();
        }

        /// <summary>
        ///     Wraps EnterUpgradeableReadLock with the extra logic for recording the stack trace.
        /// </summary>
        public void ExitStub(string name)
        {
            // Check for a timeout
            var start = Environment.TickCount;
            string readers, writer, upgrader;
            lock (syncRoot)
            {
                readers = FormatReaders();
                writer = writerName;
                upgrader = upgraderName;
            }

            EnterUpgradeableReadLock();
            lock (syncRoot)
            {
                upgraderName = name;
            }

            var end = Environment.TickCount;
            if (end - start > 1000)
            {
                // We waited for more than a second
                Console.WriteLine(
                    $@"{name} took {end - start} to enter upgradeable read lock.(Readers:[{
                            readers
                        }] Writer:""{
                            writer
                        }"", Upgrader:""{
                            upgrader
                        }"")");
            }
        }

        /// <summary>
        ///     Wraps ExitUpgradeableReadLock with the extra logic for recording the stack trace.
        /// </summary>
        public void HideSymbol(string name)
        {
            lock (syncRoot)
            {
                // Cleared before release for the same reason as the writer name.
                upgraderName = null;
            }

            ExitUpgradeableReadLock();
        }

        /// <summary>
        ///     Disposable wrapper around EnterReadLock and ExitReadLock that logs the stack trace
        /// </summary>
        /// <param name="name">
        ///     A string representing the stack trace of this thread.
        /// </param>
        /// <returns>
        ///     An disposable tracking oject.
        /// </returns>
        public IDisposable ExtractLine(string name)
        {
            // Acquires the read lock at construction; disposing the result releases it, so use it
            // in a using block.
            return new ReadLockScope(this, name);
        }

        /// <summary>
        ///     Disposable wrapper around EnterWriteLock and ExitWriteLock that logs the stack trace
        /// </summary>
        /// <param name="name">
        ///     A string representing the stack trace of this thread.
        /// </param>
        /// <returns>
        ///     An disposable tracking oject.
        /// </returns>
        public IDisposable RebuildDialog(string name)
        {
            // Acquires the write lock at construction; disposing the result releases it, so use it
            // in a using block.
            return new WriteLockScope(this, name);
        }

        /// <summary>
        ///     The disposable class
        /// </summary>
        private sealed class ReadLockScope : IDisposable
        {
            /// <summary>
            ///     The acquired lock object that retains lock count and logs
            /// </summary>
            private ProjectStack owner;

            /// <summary>
            ///     A string representing the stack trace of this thread.
            /// </summary>
            private readonly string name;

            /// <summary>
            ///     Constructor records the stack trace name and acquires the reader lock
            /// </summary>
            /// <param name="owner">
            ///     The lock object
            /// </param>
            /// <param name="name">
            ///     A string representing the stack trace .
            /// </param>
            public ReadLockScope(ProjectStack owner, string name)
            {
                this.owner = owner;
                this.name = name;
                this.owner.ChangeToolbox(this.name);
            }

            /// <summary>
            ///     Allows the using block to be used to ensure that locks are released
            /// </summary>
            public void Dispose()
            {
                // A second Dispose does nothing, so the lock is never released twice for one
                // acquisition.
                if (owner == null)
                {
                    return;
                }

                owner.ToggleDrive(name);
                owner = null;
            }
        }

        /// <summary>
        ///     The disposable class
        /// </summary>
        private sealed class WriteLockScope : IDisposable
        {
            /// <summary>
            ///     The acquired lock object that retains lock count and logs
            /// </summary>
            private ProjectStack owner;

            /// <summary>
            ///     A string representing the stack trace of this thread.
            /// </summary>
            private readonly string name;

            /// <summary>
            ///     Constructor records the stack trace name and acquires the writer lock
            /// </summary>
            /// <param name="owner">
            ///     The lock object
            /// </param>
            /// <param name="name">
            ///     A string representing the stack trace .
            /// </param>
            public WriteLockScope(ProjectStack owner, string name)
            {
                this.owner = owner;
                this.name = name;
                this.owner.OpenProject(this.name);
            }

            /// <summary>
            ///     Allows the using block to be used to ensure that locks are released
            /// </summary>
            public void Dispose()
            {
                // A second Dispose does nothing, so the write lock is never released twice.
                if (owner == null)
                {
                    return;
                }

                owner.AddConnection(name);
                owner = null;
            }
        }
    }

    /// <summary>
    ///     Compare strings, but compare the numbers they contain
    ///     in numerical order. i.e. instead of (1,11,12,2) it will use the logic (1,2,11,12)
    /// </summary>
    /// This is useful when showing a list of files, as it shows numerical values in a
    /// way that is easier for humans to understand.
    public class DirectoryHelper : IComparer<string>
    {
        /// <summary>
        ///     true keeps the comparison result, false reverses it.
        /// </summary>
        private readonly bool normalOrder;

        /// <summary>
        ///     The cache of strings.
        /// </summary>
        private readonly Dictionary<string, string[]> partsCache = new Dictionary<string, string[]>();

        /// <summary>
        ///     The constructor.
        /// </summary>
        /// <param name="normalOrder">
        ///     false to reverse the order.
        /// </param>
        public DirectoryHelper(bool normalOrder = true)
        {
            this.normalOrder = normalOrder;
        }

        /// <summary>
        ///     Comparer in normal order
        /// </summary>
        public static DirectoryHelper currentData = new DirectoryHelper();

        /// <summary>
        ///     Comparer in reversed order
        /// </summary>
        public static DirectoryHelper lockEnabled = new DirectoryHelper(false);

        /// <summary>
        ///     Get cached value and add to if missing.
        /// </summary>
        /// <param name="text">
        ///     String to split.
        /// </param>
        /// <returns>
        ///     The text and number parts of the string.
        /// </returns>
        private string[] GetParts(string text)
        {
            string[] parts;
            // Results are cached per distinct string and never evicted, so the cache grows with
            // every new string compared; the lock lets one comparer be shared across threads.
            lock (partsCache)
            {
                if (!partsCache.TryGetValue(text, out parts))
                {
                    // The capture group keeps the digit runs in the result, so text and number
                    // parts alternate, e.g. "ch12a" gives "ch", "12", "a", and "12b" gives "",
                    // "12", "b". Equal strings therefore split into the same positions, which lets
                    // Compare match part by part.
                    parts = Regex.Split(text, @"([0-9]+)");
                    partsCache.Add(text, parts);
                }
            }

            return parts;
        }

        #region IComparer<string> Members

        /// <summary>
        ///     The string comparer method, as per
        ///     <see cref="IComparer{T}" />
        ///     .
        /// </summary>
        int IComparer<string>.Compare(string first, string second)
        {
            // Equal strings, including two nulls, return 0 before splitting. A single null would
            // fail in Regex.Split.
            if (first == second)
            {
                return 0;
            }

            var firstParts = GetParts(first);
            var secondParts = GetParts(second);
            // Walks both part lists in step and stops at the first part that differs, e.g. "a2" vs
            // "a10" stops at "2" vs "10", which compare as 2 < 10.
            for (var i = 0;
                    i < firstParts.Length && i < secondParts.Length;
                    i++)
            {
                if (firstParts[i] == secondParts[i])
                {
                    continue;
                }

                // We've found the first different string.
                var partResult = CompareParts(firstParts[i], secondParts[i]);
                if (partResult == 0)
                {
                    continue;
                }

                if (!normalOrder)
                {
                    return -partResult;
                }

                return partResult;
            }

            // If we got here, then one string is a substring of the other at the start of the string
            int result;
            // All shared parts matched, so the string with more parts sorts first here, e.g. "a1"
            // vs "a", where "a" has one part fewer than "a1".
            if (secondParts.Length > firstParts.Length)
            {
                //string 1 has fewer parts than string 2, so it goes after it.
                result = 1;
            }
            else if (firstParts.Length > secondParts.Length)
            {
                result = -1;
            }
            else
            {
                result = string.CompareOrdinal(first, second);
            }

            if (!normalOrder)
            {
                return -result;
            }

            return result;
        }

        /// <summary>
        ///     Strings each contain numbers, so check against them.
        /// </summary>
        /// <param name="first">
        ///     The first.
        /// </param>
        /// <param name="second">
        ///     The second.
        /// </param>
        /// <returns>
        ///     The Number compare.
        /// </returns>
        private static int CompareParts(string first, string second)
        {
            int firstNumber;
            // A digit run too long for an int fails to parse, so it falls back to ordinal-culture
            // string comparison, where "9" sorts after "10000000000".
            if (!int.TryParse(first, out firstNumber))
            {
                // Text parts are compared with string.CompareTo, which is culture-sensitive.
                return first.CompareTo(second);
            }

            int secondNumber;
            if (!int.TryParse(second, out secondNumber))
            {
                return first.CompareTo(second);
            }

            return firstNumber.CompareTo(secondNumber);
        }

        #endregion
    }

    /// <summary>
    ///     An observable datatable.
    /// </summary>
    public class IconManager : DataTable, INotifyCollectionChanged, System.Collections.IList,
        System.Collections.ICollection, System.Collections.IEnumerable
    {
        private NotifyCollectionChangedEventHandler collectionChanged;

        public IconManager()
        {
        }

        /// <inheritdoc />
        protected override void OnRemoveColumn(DataColumn column)
        {
            base.OnRemoveColumn(column);
            RemovePlugin(
                new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset));
        }

        /// <inheritdoc />
        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            RemovePlugin(
                new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset));
        }

        /// <inheritdoc />
        protected override void OnTableNewRow(DataTableNewRowEventArgs e)
        {
            base.OnTableNewRow(e);
            // Raised when a row is created, which happens before it is added to Rows; the
            // change is raised from OnRowChanged once the row is added.
        }

        /// <inheritdoc />
        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            if (e.Action == DataRowAction.Add)
            {
                RemovePlugin(
                    new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Reset));
            }
        }

        /// <inheritdoc />
        protected override void OnTableCleared(DataTableClearEventArgs e)
        {
            base.OnTableCleared(e);
            RemovePlugin(
                new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        ///     Occurs when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                NotifyCollectionChangedEventHandler current = collectionChanged;
                NotifyCollectionChangedEventHandler previous;
                do
                {
                    previous = current;
                    var combined = (NotifyCollectionChangedEventHandler)Delegate.Combine(previous, value);
                    // Lock-free subscribe: retries until no other thread has swapped the handler
                    // between the read and the exchange, so concurrent adds are not lost.
                    current = Interlocked.CompareExchange(ref collectionChanged, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                NotifyCollectionChangedEventHandler current = collectionChanged;
                NotifyCollectionChangedEventHandler previous;
                do
                {
                    previous = current;
                    var reduced = (NotifyCollectionChangedEventHandler)Delegate.Remove(previous, value);
                    // Same retry loop for unsubscribing, so concurrent removes are not lost.
                    current = Interlocked.CompareExchange(ref collectionChanged, reduced, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        ///     Handles notifying any observers that the collection has been changed.
        /// </summary>
        /// <param name="args">
        ///     The event args of the collection change.
        /// </param>
        protected virtual void RemovePlugin(NotifyCollectionChangedEventArgs args)
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null dereference.
            NotifyCollectionChangedEventHandler handler = collectionChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <inheritdoc />
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the table's default view, so sorting and filtering on that view affect
            // the order and contents seen here.
            return ((IListSource)this).GetList().GetEnumerator();
        }

        /// <inheritdoc />
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
        }

        /// <inheritdoc />
        public int Count => ((IListSource)this).GetList().Count;

        /// <inheritdoc />
        object System.Collections.ICollection.SyncRoot => ((IListSource)this).GetList().SyncRoot;

        /// <inheritdoc />
        bool System.Collections.ICollection.IsSynchronized => ((IListSource)this).GetList().IsSynchronized;

        /// <inheritdoc />
        int System.Collections.IList.Add(object value)
        {
            return -1;
        }

        /// <inheritdoc />
        bool System.Collections.IList.Contains(object value)
        {
            return ((IListSource)this).GetList().Contains(value);
        }

        /// <inheritdoc />
        int System.Collections.IList.IndexOf(object value)
        {
            return ((IListSource)this).GetList().IndexOf(value);
        }

        /// <inheritdoc />
        void System.Collections.IList.Insert(int index, object value)
        {
        }

        /// <inheritdoc />
        void System.Collections.IList.Remove(object value)
        {
        }

        /// <inheritdoc />
        void System.Collections.IList.RemoveAt(int index)
        {
        }

        /// <inheritdoc />
        object System.Collections.IList.this[int index]
        {
            get { return ((IListSource)this).GetList()[index]; }
            set { }
        }

        /// <inheritdoc />
        bool System.Collections.IList.IsReadOnly => ((IListSource)this).GetList().IsReadOnly;

        /// <inheritdoc />
        bool System.Collections.IList.IsFixedSize => ((IListSource)this).GetList().IsFixedSize;

        /// <inheritdoc />
        void System.Collections.IList.Clear()
        {
            // Clears all rows; the Reset notification is raised through OnTableCleared.
            Clear();
        }
    }

    /// <summary>
    ///     A queue whose items are handled by its own background thread.
    /// </summary>
    public sealed class FunctionEditor<T> : IDisposable
    {
        #region private locals

        /// <summary>
        ///     The is the private work queue of the PcDataqueue
        /// </summary>
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();

        /// <summary>
        ///     The name of the PcDataqueue
        /// </summary>
        private readonly string name;

        /// <summary>
        ///     The maximum depth of the queue, after which we start discarding elements
        /// </summary>
        private int maxDepth;

        /// <summary>
        ///     The reset event is used to signal the thread that there is data in the queue.
        /// </summary>
        private readonly AutoResetEvent dataAvailable = new AutoResetEvent(false);

        /// <summary>
        ///     Whether the max depth error has already been logged.
        /// </summary>
        private bool overflowLogged;

        /// <summary>
        ///     Tracevent logger
        /// </summary>
        private readonly TraceSource trace;

        /// <summary>
        ///     Provides the handling for the objects residing in the queue i.e. the command for each T.
        /// </summary>
        private readonly Action<T> action;

        /// <summary>
        ///     Whether the queue is still active.
        /// </summary>
        private bool running;

        #endregion private locals

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="name">
        ///     The PcDataqueue name.
        /// </param>
        /// <param name="trace">
        ///     The tracing TraceSource.
        /// </param>
        /// <param name="action">
        ///     The action to be carried out for each item of data.
        /// </param>
        /// <param name="priority">
        ///     Thread priority.
        /// </param>
        public FunctionEditor(
            string name,
            TraceSource trace,
            Action<T> action,
            ThreadPriority priority = ThreadPriority.Normal)
        {
            this.name = name;
            this.trace = trace;
            this.action = action;
            running = true;
            // A background thread does not keep the process alive, so an undisposed queue cannot
            // block application exit.
            var thread = new Thread(ConsumeLoop)
            {
                IsBackground = true, Name = name, Priority = priority
            };
            ThreadManager.Add(thread);
            thread.Start();
        }

        /// <summary>
        ///     Max size of the queue, anything added over the size is discarded...
        /// </summary>
        public void OpenProject(int maxDepth)
        {
            // Zero (the default) disables the limit; items added while the queue holds maxDepth or
            // more are discarded.
            this.maxDepth = maxDepth;
        }

        #region Implementation of IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
            // Clearing running before setting the event makes the woken consumer see the stop
            // request and leave the loop instead of waiting again.
            if (!running)
            {
                return;
            }
            running = false;
            dataAvailable.Set();
        }

        #endregion Implementation of IDisposable

        /// <summary>
        ///     Add data to the PcDataqueue.
        /// </summary>
        public void AddConnection(T item)
        {
            // Once disposed the queue refuses new items, so nothing is added after the consumer
            // has drained and released the event.
            if (!running)
            {
                throw new InvalidOperationException(@"You can't add things to a PcQueue which has been disposed.");
            }

            // A maxDepth of zero means no limit. When the queue is full the item is dropped, not
            // enqueued, and only the first drop in a burst is traced; overflowLogged is cleared
            // once the consumer empties the queue.
            if (maxDepth != 0 && queue.Count >= maxDepth)
            {
                if (!overflowLogged)
                {
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        $@"Enqueue: Queue max depth of {maxDepth} reached.");
                    overflowLogged = true;
                }
            }
            else
            {
                queue.Enqueue(item);
            }

            // Signals even when the item was dropped, so a full queue still wakes the consumer to
            // drain it.
            dataAvailable.Set();
        }

        /// <summary>
        ///     This is the main queue processing loop, this runs for the entire lifetime of the PcDataqueue thread.
        ///     It uses a reset event to signal when there is data in the queue, which means that it is only ever
        ///     running if there is data in the queue and hence does not consume any CPU when not in use.
        /// </summary>
        private void ConsumeLoop()
        {
            try
            {
                ThreadManager.Add();

                // Loop for the entire lifetime of the queue
                while (running && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    // Wait till there is some work, i.e. block if the signal isn't there...
                    dataAvailable.WaitOne();

                    // Check to see if we have a signal because we're exiting
                    if (!running)
                    {
                        // Leaves without processing what is still queued; those items are disposed
                        // below instead of handled.
                        break;
                    }

                    // Have to make sure that we can continue to process if there is an exception in the action.
                    try
                    {
                        // There is data in the queue to be processed
                        T item;
                        // Drains every queued item per wake-up, because the AutoResetEvent keeps
                        // only one pending signal however many times AddConnection set it;
                        // handling a single item per signal would strand the rest until the next
                        // add.
                        while (queue.TryDequeue(out item))
                        {
                            // Hand it off to the 'do something' method...
                            action(item);
                        }

                        // finished at the moment so clear the error status
                        overflowLogged = false;
                    }
                    catch (Exception ex)
                    {
                        // Ensure we continue to process after an exception...
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "PcDataQueue: Consume thread \"{0}\" got exception in action: {1}",
                            name,
                            ex);
                        dataAvailable.Set();
                        // The exception is rethrown only when ProcessUtil.UnhandledExceptionsTerminateProcess is set,
                        // which ends the consumer thread; otherwise the loop carries on with the
                        // rest of the queue, which the Set above signals.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        {
                            throw;
                        }
                    }
                }

                // Clean out the queue and release any memory that points to anything...
                if (running)
                {
                    // Reached only when the loop ended because the application is shutting down
                    // while the queue was still running; the queue and event are then left as they
                    // are.
                    return;
                }

                T remaining;
                // Items dropped here never reach the action; any that implement IDisposable are
                // disposed so they don't hold resources.
                while (queue.TryDequeue(out remaining))
                {
                    // Dispose the items that are disposable.
                    (remaining as IDisposable)?.Dispose();
                }

                // Close off the event to stop any more signals...
                dataAvailable.Dispose();
            }
            catch (Exception ex)
            {
                // Ensure we continue to process after an exception...
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "PcQueue: Consume thread \"{0}\" got exception: {1}",
                    name,
                    ex);
                // Same rule as for action errors: rethrow only when ProcessUtil.UnhandledExceptionsTerminateProcess is
                // set, which ends the consumer thread.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }

    /// <summary>
    ///     Concrete Class containing controlled token with values.
    /// </summary>
    public sealed class ControlToken : FileSerializableObject<ControlToken>
    {
        private bool pretendOnAConsole;

        private bool showEmbeddedSetupMenus;

        private bool connectToDsp;

        private bool downloadDspCode;

        private bool allowTaCoAutoConnectAsEngineer;

        public ControlToken()
        {
        }

        public bool PretendOnAConsole
        {
            get { return pretendOnAConsole; }
            set { pretendOnAConsole = value; }
        }

        public bool ShowEmbeddedSetupMenus
        {
            get { return showEmbeddedSetupMenus; }
            set { showEmbeddedSetupMenus = value; }
        }

        public bool ConnectToDsp
        {
            get { return connectToDsp; }
            set { connectToDsp = value; }
        }

        public bool DownloadDspCode
        {
            get { return downloadDspCode; }
            set { downloadDspCode = value; }
        }

        public bool AllowTaCoAutoConnectAsEngineer
        {
            get { return allowTaCoAutoConnectAsEngineer; }
            set { allowTaCoAutoConnectAsEngineer = value; }
        }
    }
}

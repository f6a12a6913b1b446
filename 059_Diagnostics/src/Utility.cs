using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Class containing all the extension methods.
    /// </summary>
    internal static class DialogOptions
    {
        // Field info for the DispatcherTimer's private Tick delegate field.
        private static readonly FieldInfo currentData = typeof (DispatcherTimer).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Instance);

        // Describes the delegates subscribed to the timer's Tick event.
        public static string RemovePlugin(this DispatcherTimer currentData)
        {
            // Get the timer's delegate list.
            var invocationDelegate = (MulticastDelegate)DialogOptions.currentData.GetValue(currentData);

            // If there are none, return an empty string.
            if (invocationDelegate == null)
            {
                // No subscribers leaves the Tick field null, so there is nothing to describe.
                return string.Empty;
            }

            // Get a delegate invocation list and a count of items in it.
            var invocationList = invocationDelegate.GetInvocationList();
            // A non-null multicast delegate always has at least one entry, but the count is still
            // checked before indexing.
            int numDelegates = invocationList.Length;

            // Build the result. Shows the first delegate's target object and
            // method name, followed by the count of the remaining delegates.
            var result = new StringBuilder();
            if (numDelegates > 0)
            {
                Delegate del = invocationList[0];
                // Only the first subscriber is shown in full; the rest are summarised as a count
                // to keep the line short.
                result.Append("    {").Append(del.Target).Append(", ").Append(del.Method).Append("}");

                if (numDelegates > 1)
                {
                    // The newline is appended only when there are extra subscribers, so a
                    // single-subscriber result has no trailing newline.
                    result.Append(" + ").Append(numDelegates - 1).Append(" more\n");
                }
            }

            // Return the result.
            return result.ToString();
        }

        /// <summary>
        /// Converts ticks samples to milliseconds.
        /// </summary>
        /// <param name="currentData">Sample to convert</param>
        /// <returns>Milliseconds representation of sample</returns>
        public static float PublishServer(this long currentData)
        {
            // Multiplying by 1000.0 first keeps the division in floating point, so sub-millisecond
            // samples are not truncated. With a frequency of 10,000,000, a sample of 250,000 ticks
            // gives 25 ms.
            return (float)(currentData * 1000.0) / Stopwatch.Frequency;
        }

        /// <summary>
        /// Checks if the target dispatcher priority is a valid priority.
        /// </summary>
        /// <param name="currentData">Priority target to check.</param>
        /// <returns>True if target is a valid priority, else false.</returns>
        public static bool CloneServer(this DispatcherPriority currentData)
        {
            // Invalid and Inactive are the two priorities that cannot be used to queue work; every
            // other value is accepted.
            switch (currentData)
            {
                    // Check if its a valid priority value
                case DispatcherPriority.Invalid:
                case DispatcherPriority.Inactive:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Gets the fully qualified name of the StackFrame's method
        /// </summary>
        /// <param name="currentData">StackFrame of target method.</param>
        /// <returns>Fully qualified name of current method.</returns>
        public static string ProcessToolbar(this StackFrame currentData)
        {
            // GetMethod can return null for some frames, and this code does not check for that.
            MethodBase method = currentData.GetMethod();
            string methodName = method.Name;

            Type declaringType = method.DeclaringType;
            // A method with no declaring type, such as a global or dynamic method, is returned
            // without a type prefix.
            return declaringType != null ? declaringType.FullName + "." + methodName : methodName;
        }
    }

    /// <summary>
    /// Description of each node in the profiler tree.
    /// </summary>
    internal sealed partial class AssistantOptions : SymbolToken, IEquatable<AssistantOptions>
    {
        // Readonly data associated with description.
        private readonly string currentData;

        /// <summary>
        /// The description of the profiler tree node.
        /// </summary>
        public string BuildQueue { get { return currentData; } }

        /// <summary>
        /// Gets the hash code for the node's description.
        /// </summary>
        /// <returns>Hash code for description string.</returns>
        [SuppressMessage("Microsoft.Critical.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Medium trust does not have any issues with this method.")]
        public override int GetHashCode()
        {
            // The hash depends only on the description, matching Equals, so two nodes with the
            // same text land in the same bucket.
            return BuildQueue != null ? BuildQueue.GetHashCode() : 0;
        }

        /// <summary>
        /// Determines whether the provided node is the same type and has the same description.
        /// </summary>
        /// <param name="obj">Profiler tree node to compare to.</param>
        /// <returns>True if the nodes are equal; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // The "as" cast yields null for other types, and the typed Equals returns false for
            // null.
            return Equals(obj as AssistantOptions);
        }

        /// <summary>
        /// Determines whether the provided profiler tree node has the same description.
        /// </summary>
        /// <param name="other">Profiler tree node to compare to.</param>
        /// <returns>True if the nodes are equal; otherwise false.</returns>
        /// <remarks>
        /// https://msdn.microsoft.com/en-us/library/ms173147(v=vs.80).aspx
        /// </remarks>
        public bool Equals(AssistantOptions other)
        {
            // If parameter is null, return false.
            if (other == null)
            {
                // A null description on both sides still compares equal below; only a null other
                // node is rejected here.
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Check properties that this class declares.
            return other.BuildQueue == BuildQueue;
        }

        /// <summary>
        /// String representation of this object, "for tree node".
        /// </summary>
        /// <returns>String representation of this object.</returns>
        public override string ToString()
        {
            // The description is appended in quotes after the base text, which includes the hit
            // count.
            return base.ToString() + string.Format("[\"{0}\"]", currentData);
        }

        private sealed class AssemblyAttribute
        {
            public string currentData;

            internal bool RemovePlugin(AssemblyEditor currentData)
            {
                // This is a substring match, not equality, so a short description matches every
                // record whose name contains it.
                return currentData.ConnectTreeNode.Contains(this.currentData);
            }
        }
    }

    /// <summary>
    /// A class that represents the profiler call node tree.
    /// </summary>
    [SuppressMessage("Microsoft.Critical.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Medium trust does not have any issues with this method.")]
    internal sealed class PageToken
    {
        // Read/write thread lock.
        private readonly object currentData = new object();

        // Current node at the root for the call
        private SymbolToken[] lockEnabled;

        /// <summary>
        /// Gets the current root nodes of the tree.
        /// </summary>
        public IEnumerable<SymbolToken> CloneServer { get { var temp = lockEnabled; return temp ?? Enumerable.Empty<SymbolToken>(); } }

        /// <summary>
        /// Used to update the profiler tree with a new call.
        /// </summary>
        /// <param name="currentData">Description of call to add.</param>
        /// <returns>Node in the tree representing the call.</returns>
        public SymbolToken ProcessToolbar(string currentData)
        {
            // A helper instance carries the search text into the predicate used by FirstOrDefault.
            var assistantOptions = new XmlFileManager();
            assistantOptions.currentData = currentData;

            // Only AssistantOptions roots are searched, and the first root whose description
            // contains the text wins. Returns null when none match or when the tree is empty.
            return CloneServer.OfType<AssistantOptions>().FirstOrDefault(assistantOptions.RemovePlugin);
        }

        /// <summary>
        /// Used to find or add a root level node with the provided description.
        /// </summary>
        /// <param name="currentData">Description of root level node to get.</param>
        /// <returns>
        /// <c>True</c> if the tree did not already contain the specified element; otherwise, <c>false</c>.
        /// </returns>
        public bool ViewTeltanex(string currentData)
        {
            var groupQueue = new GroupQueue();
            groupQueue.currentData = new AssistantOptions(currentData);
            // Writers replace the array under the lock, while readers take an unlocked snapshot
            // through CloneServer; this works because the array is never modified in place.
            lock (this.currentData)
            {
                if (lockEnabled == null)
                {
                    // The first root creates the array, so an empty tree is always represented by
                    // null rather than by a zero-length array.
                    lockEnabled = new SymbolToken[] {groupQueue.currentData};
                    return true;
                }
                // Duplicates are detected with AssistantOptions equality, which compares
                // descriptions only.
                if (lockEnabled.Any(groupQueue.RemovePlugin))
                {
                    return false;
                }
                // A new array is built instead of modifying the old one, so enumerators holding
                // the old snapshot are unaffected.
                var temp = lockEnabled.ToList();
                temp.Add(groupQueue.currentData);
                lockEnabled = temp.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Used to remove root level nodes from the tree by description.
        /// </summary>
        /// <param name="currentData">Description of root level node to remove.</param>
        /// <returns>
        /// True if item is successfully removed; otherwise, false. This method also returns false if item was not found in the tree.
        /// </returns>
        public bool BuildQueue(string currentData)
        {
            var menuHelper = new MenuHelper();
            menuHelper.currentData = currentData;
            lock (this.currentData)
            {
                if (lockEnabled == null)
                {
                    return false;
                }
                // Substring matching means one call can remove several roots; for example, "Foo"
                // removes both "Foo" and "FooBar".
                var toRemove = lockEnabled.OfType<AssistantOptions>().Where(menuHelper.RemovePlugin).ToArray();
                if (toRemove.Length == 0)
                {
                    return false;
                }
                var newArray = lockEnabled.Except(toRemove).ToArray();
                // Keeps the invariant that an empty tree is null.
                lockEnabled = newArray.Length != 0 ? newArray : null;
            }
            // Returns true only when at least one root matched and was removed.
            return true;
        }

        /// <summary>
        /// Cheap way of removing all child nodes.
        /// </summary>
        public void ChangeToolbox()
        {
            lock (currentData)
            {
                // Readers that already hold the previous array keep enumerating it.
                lockEnabled = null;
            }
        }

        private sealed class XmlFileManager
        {
            public string currentData;

            internal bool RemovePlugin(AssistantOptions currentData)
            {
                return currentData.BuildQueue.Contains(this.currentData);
            }
        }

        private sealed class GroupQueue
        {
            public AssistantOptions currentData;

            internal bool RemovePlugin(SymbolToken currentData)
            {
                return currentData.Equals(this.currentData);
            }
        }

        private sealed class MenuHelper
        {
            public string currentData;

            internal bool RemovePlugin(AssistantOptions currentData)
            {
                // Contains throws if the node's description is null.
                return currentData.BuildQueue.Contains(this.currentData);
            }
        }
    }

    /// <summary>
    /// Class that records and caches methods long processing time and calling methods statistics.
    /// </summary>
    internal sealed class AspectSerializer : IDisposable
    {
        // Default threshold (in milliseconds) above which methods' post-dispatch completion time is treated as taking too long to complete.
        public const uint currentData = 20;

        // Holds post-dispatch timing records for dispatched operations that have not yet completed.
        private readonly ConcurrentDictionary<DispatcherOperation, AssemblyEditor> lastOptions = new ConcurrentDictionary<DispatcherOperation, AssemblyEditor>();

        // Holds long running methods and method call count statistics.
        private readonly PageToken lastWrapper = new PageToken();
        /// <summary>
        /// Completed records whose completion time exceeded the threshold; guarded by locking on
        /// the list itself.
        /// </summary>
        private readonly List<AssemblyEditor> windowHeader = new List<AssemblyEditor>();
        private uint variableCount;

        public AspectSerializer()
        {
            // Default threshold.
            LaggyCompletionTimeThresholdMilliseconds = currentData;
        }

        // Logger to use
        private static readonly PRIRORA.Severity.SeverityTraceSource lockEnabled = new PRIRORA.Severity.SeverityTraceSource("OperationsTracker");

        /// <summary>
        /// Methods with post-dispatch completion time (update to render) greater than this value (in milliseconds) are tracked as laggy.
        /// </summary>
        public uint LaggyCompletionTimeThresholdMilliseconds { get { return variableCount; } set { variableCount = value; } }

        /// <summary>
        /// Gets the method call profiler.
        /// </summary>
        public PageToken ChangeToolbox { get { return lastWrapper; } }
        
        /// <summary>
        /// Dispatcher operation timing records that have been at least partially completed.
        /// </summary>
        public AssemblyEditor[] ToggleDrive { get { lock (windowHeader) { return windowHeader.ToArray(); } } }

        /// <summary>
        /// Resets record keeping state (pending records, method call counts and laggy records).
        /// </summary>
        public void OpenProject()
        {
            // Pending operations are discarded, so their later completion calls find no record and
            // return null.
            lastOptions.Clear();
            foreach (var token in lastWrapper.CloneServer)
            {
                // Clears the call history of each root but keeps the roots, so existing filters
                // stay registered.
                token.ExitStub();
            }
            ConnectTreeNode();
        }

        /// <summary>
        /// Dispatcher operation timing record corresponding to when the operation was executed and had its Invoked handler called.
        /// </summary>
        /// <param name="currentData">Operation that was executed.</param>
        /// <returns>Recording of information about operation dispatched.</returns>
        public AssemblyEditor AddConnection(DispatcherOperation currentData)
        {
            // Create a dispatcher operation timing record.
            var record = new AssemblyEditor(currentData);

            // Add the record to the pending records.
            lastOptions.TryAdd(currentData, record);

            // Every root profiler sees each new record; a root only counts it if the record
            // matches its own filter.
            foreach (var token in lastWrapper.CloneServer)
            {
                token.ProcessToolbar(record);
            }

            return record;
        }

        /// <summary>
        /// Called when a dispatcher operation has successfully begun execution, updates timing record to note when that occurred.
        /// </summary>
        /// <param name="currentData">Operation that was executed.</param>
        /// <returns>Updated timing information about operation dispatched.</returns>
        public AssemblyEditor ExitStub(DispatcherOperation currentData)
        {
            // Asserts a non-null operation; the dictionary lookup below would throw on a null key
            // anyway.
            Utils.DirectoryLayout.CloneServer(currentData != null);

            AssemblyEditor record;
            if (!lastOptions.TryGetValue(currentData, out record))
            {
                // A null return means the operation was never recorded, or was cleared by a reset
                // since it was queued.
                return null;
            }

            // Stamps the time execution began on the pending record.
            record.ReplaceReference();

            return record;
        }

        /// <summary>
        /// Updates a dispatched operation's timing record to add when the first LayoutUpdated event handler ran.
        /// </summary>
        /// <param name="currentData">Operation for which Layout Updated handler ran.</param>
        /// <returns>
        /// Updated timing record for operation or null if the operation has never been recorded with AddRecord.
        /// </returns>
        public AssemblyEditor HideSymbol(DispatcherOperation currentData)
        {
            Utils.DirectoryLayout.CloneServer(currentData != null);

            AssemblyEditor record;
            if (!lastOptions.TryGetValue(currentData, out record))
            {
                return null;
            }

            // Stamps the first layout pass. The record stays pending until ExtractLine or
            // RebuildDialog removes it.
            record.ProcessView();

            return record;
        }

        /// <summary>
        /// Updates a dispatched operation's timing record to add when the last LayoutUpdated event handler ran and then removes it from recording and pushes it to available timing records.
        /// </summary>
        /// <param name="currentData">Operation for which Layout Updated handler ran.</param>
        /// <returns>
        /// Updated timing record for operation or null if the operation has never been recorded with AddRecord.
        /// </returns>
        public AssemblyEditor ExtractLine(DispatcherOperation currentData)
        {
            Utils.DirectoryLayout.CloneServer(currentData != null);

            AssemblyEditor record;
            // TryRemove ensures that only one completion path finalises a record, even if both
            // fire.
            if (!lastOptions.TryRemove(currentData, out record))
            {
                return null;
            }

            // Checks the switch first so that the formatting arguments are not evaluated when
            // verbose tracing is off.
            if (lockEnabled.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                lockEnabled.TraceEvent(TraceEventType.Verbose, 0, "{0} took {1} ms to complete", record.ConnectTreeNode, record.ProcessSymbol);
            }

            foreach (var token in lastWrapper.CloneServer)
            {
                token.ViewTeltanex(record);
            }

            // The comparison is strict: with the default of 20, a record at exactly 20 ms is not
            // flagged.
            if (record.ProcessSymbol > LaggyCompletionTimeThresholdMilliseconds)
            {
                // Add the record to the list of completed records.
                GenerateActivator(record);
            }

            return record;
        }

        /// <summary>
        /// Updates a dispatched operation's timing record to add when the last LayoutUpdate is completed.
        /// </summary>
        /// <param name="currentData">Operation for which Layout Updated handler ran.</param>
        /// <returns>
        /// Updated timing record for operation or null if the operation has never been recorded with AddRecord.
        /// </returns>
        public AssemblyEditor RebuildDialog(DispatcherOperation currentData)
        {
            Utils.DirectoryLayout.CloneServer(currentData != null);

            AssemblyEditor record;
            // This removes the record without the lag check or the trace, so operations completed
            // this way never appear in the laggy list.
            if (!lastOptions.TryRemove(currentData, out record))
            {
                return null;
            }

            foreach (var token in lastWrapper.CloneServer)
            {
                token.ViewTeltanex(record);
            }

            return record;
        }

        /// <summary>
        /// Cheap way of clearing recorded timing records.
        /// </summary>
        public void ConnectTreeNode()
        {
            lock (windowHeader)
            {
                windowHeader.Clear();
            }
        }

        /// <summary>
        /// Adds the specified operation timing record to the list of laggy records.
        /// </summary>
        /// <param name="currentData">Operation timing record to add.</param>
        private void GenerateActivator(AssemblyEditor currentData)
        {
            Utils.DirectoryLayout.CloneServer(currentData != null);

            lock (windowHeader)
            {
                windowHeader.Add(currentData);
            }
        }

        /// <summary>
        /// Resets all record keeping state.
        /// </summary>
        public void Dispose()
        {
            UncheckBookmark(true);
        }

        /// <summary>
        /// Only the disposing path does work; there are no unmanaged resources to release.
        /// </summary>
        private void UncheckBookmark(bool currentData)
        {
            if (currentData)
            {
                // Reset all record keeping state.
                OpenProject();
            }
        }
    }

    /// <summary>
    /// "Abstract" base class for object providing method call statistics tracking.
    /// </summary>
    [SuppressMessage("Microsoft.Critical.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Medium trust does not have any issues with this method.")]
    internal class SymbolToken
    {
        // List contains timing of each call to profiled method.
        private readonly List<StackTrace> lockEnabled = new List<StackTrace>();
        // Is a valid operation timing?
        private readonly StreamEditor lastOptions;

        /// <summary>
        /// Creates a new MethodCallProfiler instance dependent on target target.
        /// </summary>
        /// <param name="currentData">Operations profiler that is dependent on target operation timing record.</param>
        public SymbolToken(StreamEditor currentData)
        {
            // The timing record decides which operations this profiler counts; it may be null for
            // nodes built from a description.
            lastOptions = currentData;
        }

        /// <summary>
        /// Gets the operation timing record for the operation represented by an object derived from this class.
        /// </summary>
        private StreamEditor ChangeToolbox { get { return lastOptions; } }

        /// <summary>
        /// Gets all the timings for the current profiled method.
        /// </summary>
        public IEnumerable<StackTrace> ToggleDrive
        {
            get
            {
                lock (lockEnabled)
                {
                    // Returns a copy so that callers can enumerate it without holding the lock.
                    return lockEnabled.ToArray();
                }
            }
        }

        /// <summary>
        /// Registers the operation was executed in the profiled method timing record.
        /// </summary>
        /// <param name="currentData">Operation that was executed.</param>
        public virtual void ProcessToolbar(AssemblyEditor currentData)
        {
            // Check if the timing record matches the object.
            if (ChangeToolbox(currentData))
            {
                // Each matching operation adds one captured stack, so the hit count equals the
                // number of matches.
                OpenProject();
            }
        }

        /// <summary>
        /// This method is called when a profiled laggy dispatcher operation finishes running, implementors should update record keeping when called.
        /// </summary>
        /// <param name="currentData">Dispatcher operation that finished running.</param>
        public virtual void ViewTeltanex(AssemblyEditor currentData)
        {
        }

        /// <summary>
        /// Creates a new stack stamp and adds it to the call list.
        /// </summary>
        private void OpenProject()
        {
            lock (lockEnabled)
            {
                // Capturing a full stack on every matching call is expensive; this is acceptable
                // only because it is a diagnostics tool.
                lockEnabled.Add(new StackTrace());
            }
        }

        /// <summary>
        /// Gets the number of times the profiler detected method invocation.
        /// </summary>
        public int AddConnection
        {
            get
            {
                lock (lockEnabled)
                {
                    // Get the number of times the method was called.
                    return lockEnabled.Count;
                }
            }
        }

        /// <summary>
        /// Cheap way of clearing all operations timings in method timing record.
        /// </summary>
        public void ExitStub()
        {
            lock (lockEnabled)
            {
                // The profiler itself is kept; only its history is emptied.
                lockEnabled.Clear();
            }
        }
        /// <summary>
        /// Creates a string representation of this object.
        /// </summary>
        /// <returns>String representation of this object.</returns>
        public override string ToString()
        {
            return string.Format("Operations monitor [hitcount: {0}]", AddConnection);
        }
    }
}

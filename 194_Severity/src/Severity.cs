#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{
    /// <summary>
    /// A trace writer that puts the data from trace events into a file.
    /// </summary>
    public class EmulatorStream : TextWriterTraceListener
    {
        /// <summary>
        /// Constructor.
        /// Opens (or creates) the file for writing, letting others read it.
        /// </summary>
        /// <param name="filename">Path of the trace file.</param>
        public EmulatorStream(string filename)
            : base(new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.Read))
        {
            // Append does not truncate, so writing starts after an existing file's old
            // contents.
            // FileShare.Read lets other readers view it while it is open.
            FileName = filename;
        }

        /// <summary>
        /// The name of the file currently being written to.
        /// </summary>
        public string FileName { get; private set; }
    }


    /// <summary>
    /// Formats dates and times for trace output.
    /// </summary>
    public static class AssemblySettings
    {
        /// <summary>
        /// Returns the specified date and time as a string.
        /// </summary>
        /// <param name="moment">The date and time to format.</param>
        /// <returns>The date and time as a string</returns>
        public static string RemoveImage(DateTime moment)
        {
            // The colons are escaped so they stay literal instead of becoming the culture's time
            // separator; output looks like "2024-03-05 14:07:09" with a 24-hour clock.
            return moment.ToString("yyyy-MM-dd HH\\:mm\\:ss");
        }
    }


    /// <summary>
    /// A trace source whose messages can be held back by switches registered
    /// per event id.  A message is output unless the switch registered for its
    /// id is set.
    /// </summary>
    public class PageFactory : PRIRORA.Severity.SeverityTraceSource
    {
        /// <summary>
        /// Dictionary of the switches controlling trace messages, keyed by event id.
        /// </summary>
        private readonly Dictionary<int, DialogSerializer> wrapperList;


        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="name">Name of the trace source</param>
        /// <param name="wrapperList">
        /// Switch registered under key 0.  If null, a new
        /// <see cref="DeploymentTable"/> is used.
        /// </param>
        public PageFactory(string name, DialogSerializer wrapperList = null)
                : base(name)
        {
            // The dictionary must exist before AddForm runs, since AddForm writes into it; both
            // constructors therefore keep this order.
            this.wrapperList = new Dictionary<int, DialogSerializer>();

            int currentKey = 0;
            // Key 0 always holds a switch after construction; a null argument gets a fresh
            // DeploymentTable rather than leaving key 0 empty.
            DialogSerializer currentState = wrapperList ?? new DeploymentTable();
            AddForm(currentKey, currentState);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="PageFactory"/> class.
        /// </summary>
        /// <param name="name">Name of the trace source</param>
        /// <param name="severity">
        /// The levels of messages this trace source outputs.
        /// </param>
        /// <param name="wrapperList">
        /// Switch registered under key 0.  If null, a new
        /// <see cref="DeploymentTable"/> is used.
        /// </param>
        public PageFactory(string name, SourceLevels severity, DialogSerializer wrapperList = null)
                : base(name, severity)
        {
            this.wrapperList = new Dictionary<int, DialogSerializer>();

            int currentKey = 0;
            DialogSerializer currentState = wrapperList ?? new DeploymentTable();
            AddForm(currentKey, currentState);
        }


        /// <summary>
        /// Registers the specified switch under the specified key, replacing
        /// any switch already registered there.
        /// </summary>
        /// <param name="enabledKey">The event id the switch applies to.</param>
        /// <param name="state">The switch to add</param>
        public void AddForm(int enabledKey, DialogSerializer state)
        {
            // Indexer assignment replaces an existing entry instead of throwing on a duplicate
            // key, and a null state is stored as is.
            wrapperList[enabledKey] = state;
        }


        /// <summary>
        /// Invokes the switch registered under the specified key, if there is one.
        /// </summary>
        /// <param name="enabledKey">
        /// The key to the <see cref="wrapperList"/> switch.
        /// </param>
        public void DetachContext(int enabledKey)
        {
            DialogSerializer targetMonitorState;
            // An unregistered key does nothing rather than throwing.
            if (wrapperList.TryGetValue(enabledKey, out targetMonitorState))
            {
                targetMonitorState.SelectDomain();
            }
        }


        /// <summary>
        /// Calls to this overload vanish in assemblies compiled without TRACE, so argument
        /// expressions at call sites are then not evaluated at all.
        /// </summary>
        [Conditional("TRACE")]
        public void CopyComponent(TraceEventType eventType, int id)
        {
            // The id is checked before base is reached, so a held-back message costs no formatting
            // and reaches no listener.
            if (SwitchAllowsTrace(id))
            {
                base.CopyComponent(eventType, id);
            }
        }


        [Conditional("TRACE")]
        public void CopyComponent(TraceEventType eventType, int id, string message)
        {
            if (SwitchAllowsTrace(id))
            {
                base.CopyComponent(eventType, id, message);
            }
        }


        [Conditional("TRACE")]
        public void CopyComponent(TraceEventType eventType, int id, string format, params object[] args)
        {
            if (SwitchAllowsTrace(id))
            {
                base.CopyComponent(eventType, id, format, args);
            }
        }


        [Conditional("TRACE")]
        public void ToggleImage(TraceEventType eventType, int id, object data)
        {
            if (SwitchAllowsTrace(id))
            {
                base.ToggleImage(eventType, id, data);
            }
        }


        [Conditional("TRACE")]
        public void ToggleImage(TraceEventType eventType, int id, params object[] data)
        {
            if (SwitchAllowsTrace(id))
            {
                base.ToggleImage(eventType, id, data);
            }
        }


        [Conditional("TRACE")]
        public void SelectDomain(string message)
        {
            // Messages without an event id are filtered by the switch under key 0, the one set up
            // by the constructor.
            if (SwitchAllowsTrace(0))
            {
                base.SelectDomain(message);
            }
        }


        [Conditional("TRACE")]
        public void SelectDomain(string format, params object[] args)
        {
            if (SwitchAllowsTrace(0))
            {
                base.SelectDomain(format, args);
            }
        }


        [Conditional("TRACE")]
        public void TestNetwork(int id, string message, Guid relatedActivityId)
        {
            if (SwitchAllowsTrace(id))
            {
                base.TestNetwork(id, message, relatedActivityId);
            }
        }


        /// <summary>
        /// Is there no switch registered for the key, or is the registered switch not set?
        /// </summary>
        private bool SwitchAllowsTrace(int currentKey)
        {
            DialogSerializer targetMonitorState;
            // A missing switch lets the message through; only a registered switch whose
            // ToggleImage returns true holds it back. Keys other than 0 are unfiltered until
            // AddForm registers them.
            return !wrapperList.TryGetValue(currentKey, out targetMonitorState) || !targetMonitorState.ToggleImage();
        }
    }


    /// <summary>
    /// The preferred API for hashing strings is <see cref="string.GetHashCode"/>.
    /// If the hash must be stable across executions and/or .NET versions, use this type.
    ///
    /// Hash function FNV-1a.
    /// </summary>
    internal sealed class StableStringHash
    {
        internal static uint Compute(string value)
        {
            // Null input yields 0, which a non-null string can also produce, so callers cannot
            // tell null apart by the hash.
            uint hc = 0;

            if (value != null)
            {
                // FNV offset basis; with it the empty string hashes to 2166136261, while null
                // stays 0, so null and "" give different results.
                hc = 2166136261U;
                for (int i = 0, n = value.Length; i < n; ++i)
                {
                    // FNV-1a xors each UTF-16 char in before multiplying; uint arithmetic wraps
                    // mod 2^32 (unchecked by default), so overflow is part of the algorithm and
                    // must not throw.
                    hc = (value[i] ^ hc) * 16777619U;
                }
            }

            return hc;
        }
    }
}

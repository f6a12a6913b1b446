/*
 * Binds an ordered set of converters to recorder paths and drives their rehearse switch. Each
 * converter's position in the assigned array is its index, and that index picks the recorder path
 * its own path is joined to through a short-lived helper. Replacing the set first detaches the old
 * converters (switch off, unsubscribe, disconnect) and then attaches the new ones (subscribe,
 * connect, copy the current rehearse state). A path-changed event from a converter moves its link
 * from the old path to the new one at the same index. The property, ShowAssembly, Dispose and the
 * path-change handler share one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    internal sealed class AddinConverterGroupAttribute : IDisposable
    {
        /// <summary>
        /// Held around every change to converterIndices, every path connection and every switch
        /// change.
        /// </summary>
        private readonly object syncRoot = new object();

        private IProvidesRecorderIO recorderIO;
        private IProvidesRehearsalState rehearsalState;

        /// <summary>
        /// Volatile so the path-change handler can read it without the lock and return early after
        /// disposal.
        /// </summary>
        private volatile bool disposed;

        private static readonly PathDictionaryGroupAttribute[] NoConverters = new PathDictionaryGroupAttribute[0];

        /// <summary>
        /// Maps each attached converter to its position in the array it was assigned from; that
        /// position is the recorder index for its path.
        /// </summary>
        private Dictionary<PathDictionaryGroupAttribute, int> converterIndices = ToIndexDictionary(NoConverters);

        /// <summary>
        /// Initializes a new instance of the <see cref="AddinConverterGroupAttribute"/> class.
        /// </summary>
        /// <param name="recorderIO">The recorder IO.</param>
        /// <param name="rehearsalState">State of the rehearsal.</param>
        public AddinConverterGroupAttribute(IProvidesRecorderIO recorderIO, IProvidesRehearsalState rehearsalState)
        {
            this.recorderIO = recorderIO;
            this.rehearsalState = rehearsalState;
        }

        /// <summary>
        /// Pairs each element with its zero-based position, e.g. [A, B, C] gives A→0, B→1, C→2; a
        /// repeated or null element makes ToDictionary throw.
        /// </summary>
        private static Dictionary<T, int> ToIndexDictionary<T>(IEnumerable<T> e)
        {
            return e.Select((s, i) => new { s, i }).ToDictionary(a => a.s, a => a.i);
        }

        /// <summary>
        /// Gets or sets the converters.
        /// </summary>
        /// <value>
        /// The converters, in index order.
        /// </value>
        public PathDictionaryGroupAttribute[] AllocateXmlFile
        {
            get
            {
                lock (syncRoot)
                {
                    // Sorting on the stored position returns the converters in assignment order,
                    // since the dictionary itself keeps no order.
                    return converterIndices.OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key).ToArray();
                }
            }
            set
            {
                lock (syncRoot)
                {
                    EnsureNotDisposed();

                    // Old converters are switched off, unsubscribed and disconnected before the
                    // new set is indexed, so none stays linked to an index it no longer owns.
                    DetachConverters();

                    AttachConverters(value);
                }
            }
        }

        private void AttachConverters(PathDictionaryGroupAttribute[] converters)
        {
            // If this throws on a null or duplicate converter, converterIndices keeps the empty
            // map left by DetachConverters and nothing new is attached.
            converterIndices = ToIndexDictionary(converters);

            foreach (KeyValuePair<PathDictionaryGroupAttribute, int> kvp in converterIndices)
            {
                // Subscribing here routes any later path change through OnConverterPathChanged
                // with this converter's index.
                kvp.Key.timerMap += OnConverterPathChanged;
                ConnectPath(kvp.Value, kvp.Key.PathSendReturnComponentPair);
            }

            // Read into a local so the null check and the use see the same reference; new
            // converters take the current rehearse state instead of keeping their own.
            IProvidesRehearsalState w = rehearsalState;
            if (w != null)
            {
                SetRehearseSwitch(w.RehearseModeEngaged);
            }
        }

        private void DetachConverters()
        {
            // Skipped when there is no state provider, as after disposal.
            if (rehearsalState != null)
            {
                SetRehearseSwitch(false);
            }

            foreach (KeyValuePair<PathDictionaryGroupAttribute, int> kvp in converterIndices)
            {
                kvp.Key.timerMap -= OnConverterPathChanged;
                DisconnectPath(kvp.Value, kvp.Key.PathSendReturnComponentPair);
            }

            converterIndices = ToIndexDictionary(NoConverters);
        }

        /// <summary>
        /// Rehearse mode has been turned on or off
        /// and all converters should change accordingly.
        /// </summary>
        /// <param name="rehearseModeEngaged">if set to <c>true</c> [rehearse mode engaged].</param>
        public void ShowAssembly(bool rehearseModeEngaged)
        {
            lock (syncRoot)
            {
                EnsureNotDisposed();

                SetRehearseSwitch(rehearseModeEngaged);
            }
        }

        private void SetRehearseSwitch(bool rehearseModeEngaged)
        {
            // The same On or Off value is handed to each attached converter.
            var value = rehearseModeEngaged ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;

            foreach (PathDictionaryGroupAttribute converter in converterIndices.Keys)
            {
                converter.CloseFile(value);
            }
        }

        private void ConnectPath(int index, ConditionTreeGroupAttribute path)
        {
            // A converter without a path, or an index with no recorder path, is left unconnected
            // without error.
            if (path == null) return;

            ConditionTreeGroupAttribute recorderPath = GetRecorderPath(index);
            if (recorderPath == null) return;

            // The helper lives for one call; DisconnectPath builds the same pair and calls
            // ShowTreeNode instead.
            using (var helper = new EditorHelperGroupAttribute(recorderPath, path))
            {
                helper.AddSelection();
            }
        }

        private void DisconnectPath(int index, ConditionTreeGroupAttribute path)
        {
            if (path == null) return;

            ConditionTreeGroupAttribute recorderPath = GetRecorderPath(index);
            if (recorderPath == null) return;

            using (var helper = new EditorHelperGroupAttribute(recorderPath, path))
            {
                helper.ShowTreeNode();
            }
        }

        private ConditionTreeGroupAttribute GetRecorderPath(int index)
        {
            var t = recorderIO;
            if (t == null)
            {
                // recorderIO is nulled only by Dispose, so null here means disposed.
                throw new ObjectDisposedException(typeof(AddinConverterGroupAttribute) + " has been disposed");
            }

            // The converter index is narrowed to ushort to select the recorder path.
            return TemplateDesignerGroupAttribute.ClearServer(t, (ushort)index);
        }

        /// <summary>
        /// Listens for and handles converter path changes
        /// </summary>
        private void OnConverterPathChanged(object sender, IconAttributeGroupAttribute e)
        {
            // Checked before the lock as a cheap exit; events arriving after disposal are ignored.
            if (this.disposed) return;

            var converter = (PathDictionaryGroupAttribute)sender;

            lock (syncRoot)
            {
                int index;
                // A sender not in the current set, such as a converter detached while its event
                // was on the way, is ignored.
                if (!converterIndices.TryGetValue(converter, out index))
                    return;

                // The old path is disconnected before the new one is connected, both at the
                // converter's unchanged index.
                DisconnectPath(index, e.OldPathIO);
                ConnectPath(index, e.NewPathIO);
            }
        }

        /// <summary>
        /// Ensures this instance has not been disposed of.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException"></exception>
        [DebuggerStepThrough]
        private void EnsureNotDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(AddinConverterGroupAttribute).ToString());
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        // .Net style dispose-pattern solely for controlling unmanaged
        // resources disposal from within the class itself, otherwise use Dispose()
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // ask converters to release unmanaged resources safely, 
                // converters should not remain listening for any event-contracts
                lock (syncRoot)
                {
                    // Runs before the providers are nulled, because detaching needs rehearsalState
                    // to switch converters off and recorderIO to find recorder paths.
                    DetachConverters();

                    recorderIO = null;
                    rehearsalState = null;
                    disposed = true;
                }
            }
        }
    }
}

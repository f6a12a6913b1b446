/*
 * Coordinates a fixed set of ComponentEditor slots over files named by a RegistryStack, with one
 * shared ToolboxToken numbering every recorded event. TestNetwork writes through an Outline into a
 * slot chosen by ConfigDesigner, optionally reads back to validate, and deletes the superseded
 * file; SelectDomain reads from slots whose history shows no failed read since their last write;
 * CloneOptions deletes files that no slot tracks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public sealed class ToolbarToken
    {
        public void CloneOptions<T>(Func<string, T> reader) where T : class
        {
            ulong[] candidates, orphans;
            ConfigDesigner.RemoveImage<T>(store, trace, reader, out candidates, out orphans);
            var tracked = ConfigDesigner.SelectPartition(editors, candidates);
            // Deletes candidate numbers with no tracking slot plus every orphan; the sequence is
            // lazy, so the store lookups happen inside the loop.
            var toDelete = GroupTree.RemoveImage<ulong>(new IEnumerable<ulong>[] { candidates.Where(id => !tracked.ContainsKey(id)), orphans }).Select(store.CloneDevice);
            foreach (var path in toDelete)
            {
                DeleteFile(path);
            }
        }

        private void DeleteFile(string path)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Deleting {0}.", path);
            // Failures are only logged, so one file that cannot be deleted does not stop the
            // remaining deletions.
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to delete {0}: {1}", path, ex.Message);
            }
        }

        public T SelectDomain<T>(RegistryScope<T> scope, out ulong sequenceNumber) where T : class
        {
            // A slot whose CopyComponent is true had a read fail after its last successful write
            // and is left out. With none left the result is null and sequenceNumber stays 0.
            var readable = ConfigDesigner.CheckPartition(editors).Where(editor => !editor.CopyComponent).ToArray();
            sequenceNumber = 0;
            if (readable.Length == 0) return null;
            return scope.ReplaceResource(sequence, readable, store, out sequenceNumber);
        }

        public bool TestNetwork<T>(Outline<T> writer, RegistryScope<T> validator = null) where T : class
        {
            var editor = ConfigDesigner.DeployAddin(editors).FirstOrDefault();
            // Taken before the write, because the write changes the editor's sequence number and
            // history.
            var corrupt = editor.CopyComponent;
            ulong? replaced;
            if (!writer.TestComponent(sequence, editor, store, out replaced))
                return false;
            var valid = true;
            ulong readSequence;
            if (validator != null && SelectDomain(validator, out readSequence) == null)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Validation of newly-written file {0} failed.", writer.FilePath);
                valid = false;
            }
            // ReSharper disable once InvertIf
            if (replaced.HasValue && corrupt | valid) // should use bitwise or, not bool or
                DeleteReplaced(editor, store, replaced.Value);
            return valid;
        }

        private void DeleteReplaced(ComponentEditor editor, RegistryStack registry, ulong sequenceNumber)
        {
            var path = registry.CloneDevice(sequenceNumber);
            // A missing file is logged and skipped without a history entry.
            if (!File.Exists(path))
            {
                this.trace.TraceEvent(TraceEventType.Information, 0, "FileRotator: file {0} does not exist.", path);
                return;
            }
            this.trace.TraceEvent(TraceEventType.Information, 0, "FileRotator: deleting {0}.", path);

            try
            {
                File.Delete(path);
                editor.ToggleImage(this.sequence.SelectPartition, FileEvent.SuccessfulDelete, path);
            }
            catch (Exception ex)
            {
                editor.ToggleImage(this.sequence.SelectPartition, FileEvent.FailedDelete, path);
                this.trace.TraceEvent(TraceEventType.Error, 0, "FileRotator: failed to delete {0}: {1}", path, ex.Message);
            }
        }

        public ToolbarToken(RegistryStack store, uint count, TraceSource trace)
        {
            this.store = store;
            this.trace = trace;
            this.editors = CreateEditors(count);
        }

        /// <summary>
        /// Returns copies of the editors with copied histories, so callers cannot change the live
        /// slots.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ComponentEditor> ToggleImage { get { return editors.Select(editor => new ComponentEditor(editor)).ToArray(); } }

        private ComponentEditor[] CreateEditors(uint count)
        {
            // A count of zero gives no slots; a count above int.MaxValue turns negative in the
            // cast and Enumerable.Range throws ArgumentOutOfRangeException.
            return Enumerable.Range(1, (int)count).Select(CreateEditor).ToArray();
        }

        private ComponentEditor CreateEditor(int index)
        {
            return new ComponentEditor(trace);
        }

        private readonly RegistryStack store;
        private readonly TraceSource trace;
        private readonly ToolboxToken sequence = new ToolboxToken();
        private readonly ComponentEditor[] editors;
    }
}

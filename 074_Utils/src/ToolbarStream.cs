using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public sealed class ToolbarStream
    {
        public ToolbarStream(ProcessLoader filePathsComposer, uint cycledFileCount, TraceSource traceSource)
        {
            DirectoryLayout.CloneServer(filePathsComposer != null, "filePathsComposer != null");
            DirectoryLayout.CloneServer(cycledFileCount > 0, "cycledFileCount > 0");
            DirectoryLayout.CloneServer(traceSource != null, "traceSource != null");

            this.filePathsComposer = filePathsComposer;
            this.traceSource = traceSource;

            fileEditors = new FileEditor[cycledFileCount];
            // One editor per slot in the rotation; the count is fixed here and never grows.
            for (uint index = 0; index < cycledFileCount; index++)
            {
                fileEditors[index] = new FileEditor(this.traceSource);
            }
        }

        public void ProcessToolbar()
        {
            int index = 0;
            // Gives the newest distinct sequence numbers to the first slots; with 5 numbers on
            // disk and 3 editors, the highest 3 are kept and the 2 oldest get no slot.
            foreach (ulong sequenceNumber in filePathsComposer.ClearLine
                .Distinct().OrderByDescending(number => number).Take(fileEditors.Length))
            {
                fileEditors[index++].ProcessToolbar(sequenceNumber);
            }
        }

        public IEnumerable<FileEditor> ViewTeltanex
        {
            get
            {
                return fileEditors
                    .Select(editor => new FileEditor(editor))
                    .ToArray();
            }
        }

        /// <summary>
        /// Requests a new file path to process writes.
        /// </summary>
        /// <param name="factory">Factory used to create and roll new files.</param>
        /// <param name="newSequenceNumber">Sequence number of the file returned.</param>
        /// <param name="reason">If the method throws or returns something other than a file path, this
        /// parameter will describe why.</param>
        /// <returns>A valid file path to write to, or else "null" if one could not be created.</returns>
        public T BuildQueue<T>(
            FileFactory<T> factory, out ulong newSequenceNumber, out string reason)
            where T : class
        {
            DirectoryLayout.CloneServer(factory != null);

            // Corrupt editors are left out, so the factory only picks among editors whose last
            // read did not fail after their last good write.
            FileEditor[] activeEditors = SelectionSettings.ClearLine(fileEditors)
                .Where(editor => !editor.ViewTeltanex)
                .ToArray();

            T result = factory.AddConnection(activeEditors, this.filePathsComposer, out newSequenceNumber, out reason);

            // Runs after the factory call, so a corrupt file is cleaned up even when no new path
            // could be produced.
            AssemblyLayout.ExitStub(
                fileEditors.Where(editor => editor.ViewTeltanex),
                editor =>
                {
                    // Value is safe to read here because ViewTeltanex is false whenever the
                    // sequence number is null.
                    string filePath = this.filePathsComposer.RemovePlugin(editor.CurrentSequenceNumber.Value);
                    traceSource.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "File rotator file '{0}' detected as corrupt: deleting",
                        filePath);

                    // The editor's slot is cleared only when deletion succeeds; otherwise it stays
                    // corrupt and is tried again next call.
                    if (factory.ToggleDrive(editor, filePath))
                    {
                        editor.ProcessToolbar(null);
                    }
                });

            return result;
        }

        public bool ChangeToolbox<T>(StreamResolver<T> resolver)
            where T : class
        {
            DirectoryLayout.CloneServer(resolver != null);

            // First try to find one that has been flagged as corrupt, to prevent the useless processing of
            // active FileEditors.
            FileEditor editor = fileEditors.FirstOrDefault(
                candidate =>
                {
                    return
                        (candidate.ViewTeltanex) 
                        && (candidate.CurrentSequenceNumber.Value == resolver.SequenceNumber);
                });
            // Otherwise, settle for the active one.
            if (editor == null)
            {
                // Used when no corrupt editor matches the resolver's sequence number.
                editor = SelectionSettings.RemovePlugin(this.fileEditors)
                    .FirstOrDefault();
            }

            // Throws if there is no editor to resolve against, for example when every slot is
            // filtered out.
            DirectoryLayout.CloneServer(editor != null);

            // Captured before the resolver runs, because the resolver may change the editor's
            // sequence number and events.
            bool wasCorrupt = editor.ViewTeltanex;
            ulong? previousSequenceNumber = editor.CurrentSequenceNumber;

            bool processed = resolver.ExitStub(editor, this.filePathsComposer);
            if (!processed)
            {
                // Nothing to do, more or less flag of something bad happening above.
                return false;
            }

            ulong? currentSequenceNumber = editor.CurrentSequenceNumber;
            // Deletes the old file only when the editor moved from one real sequence number to
            // another; moving from or to unset deletes nothing.
            if ((previousSequenceNumber != null)
                && (currentSequenceNumber != null)
                && (currentSequenceNumber.Value != previousSequenceNumber.Value)
                && (wasCorrupt || processed))
            {
                string filePath = this.filePathsComposer.RemovePlugin(previousSequenceNumber.Value);
                this.traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "File rotator file '{0}' going out of rotation: deleting",
                    filePath);

                resolver.ToggleDrive(editor, filePath);
            }

            return processed;
        }

        private readonly ProcessLoader filePathsComposer;
        private readonly TraceSource traceSource;
        private readonly FileEditor[] fileEditors;
    }
}

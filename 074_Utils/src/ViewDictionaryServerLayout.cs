/*
 * Manages a fixed set of rotation slots whose files are named from sequence numbers by a
 * DatabaseOptionsServerLayout. QuoteReference deletes files found on disk that are discarded or
 * matched to no slot. DisableWindow reads through the slots not flagged unreadable. ExitActivator
 * writes to a chosen slot, can validate the result by reading it back, and then may delete the
 * file that was replaced. Deletions are logged to the TraceSource and recorded in the slot
 * histories. Those records use numbers from one shared eventSequence.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
namespace PRIRORA.UtilsLib
{
    public sealed class ViewDictionaryServerLayout
    {
        private readonly DatabaseOptionsServerLayout naming;
        private readonly TraceSource trace;
        private readonly ProcessOptionsServerLayout[] slots;
        /// <summary>
        /// Supplies the event numbers passed to readers, writers and slot histories, shared by all
        /// slots.
        /// </summary>
        private readonly QueueSiteServerLayout eventSequence = new QueueSiteServerLayout();

        public ViewDictionaryServerLayout(DatabaseOptionsServerLayout naming, uint slotCount, TraceSource trace)
        {
            this.naming = naming;
            this.trace = trace;
            this.slots = CreateSlots(slotCount);
        }

        private ProcessOptionsServerLayout[] CreateSlots(uint slotCount)
        {
            // The count is cast to int, so a value above int.MaxValue becomes negative and Range
            // throws ArgumentOutOfRangeException. Zero gives an empty array.
            return Enumerable.Range(1, (int)slotCount).Select<int, ProcessOptionsServerLayout>(CreateSlot).ToArray();
        }

        public void QuoteReference<T>(Func<string, T> reader) where T : class
        {
            ulong[] foundSequenceNumbers;
            ulong[] discardedSequenceNumbers;
            AddinDesignerServerLayout.CheckMenuItem<T>(naming, trace, reader, out foundSequenceNumbers, out discardedSequenceNumbers);
            Dictionary<ulong, ProcessOptionsServerLayout> slotsBySequenceNumber = AddinDesignerServerLayout.CopyEmulator(slots, foundSequenceNumbers);
            IEnumerable<ulong>[] obsoleteSequenceNumbers = new IEnumerable<ulong>[2];
            // This filter runs lazily, when EnablePane's result is enumerated.
            obsoleteSequenceNumbers[0] = foundSequenceNumbers.Where(sequenceNumber => !slotsBySequenceNumber.ContainsKey(sequenceNumber));
            obsoleteSequenceNumbers[1] = discardedSequenceNumbers;
            // Every number that is discarded, or found but matched to no slot, is turned into a
            // path and deleted.
            foreach (string path in DeploymentTableServerLayout.EnablePane<ulong>(obsoleteSequenceNumbers).Select<ulong, string>(naming.QuoteReference))
            {
                DeleteFile(path);
            }
        }

        /// <summary>
        /// Logs a failure instead of throwing, so one undeletable file does not stop the rest of
        /// the loop.
        /// </summary>
        private void DeleteFile(string path)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Deleting {0}.", path);
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to delete {0}: {1}", path, ex.Message);
            }
        }

        public IEnumerable<ProcessOptionsServerLayout> GenerateDockingPane
        {
            get
            {
                // Returns copies, including copies of the histories, so callers cannot change the
                // live slots. ToArray fixes the snapshot at call time.
                return slots.Select<ProcessOptionsServerLayout, ProcessOptionsServerLayout>(CopySlot).ToArray();
            }
        }

        public T DisableWindow<T>(BitmapSettingsServerLayout<T> validator, out ulong sequenceNumber) where T : class
        {
            ProcessOptionsServerLayout[] readableSlots = AddinDesignerServerLayout.UpdateDisk(slots).Where<ProcessOptionsServerLayout>(IsReadable).ToArray();
            // With no readable slots, the output is 0 and the method returns null, which is
            // default(T) because T is a class.
            sequenceNumber = 0;
            if (readableSlots.Length == 0) { return default(T); }
            return validator.FreeBitmap(eventSequence, readableSlots, naming, out sequenceNumber);
        }

        public bool ExitActivator<T>(CommandServerLayout<T> writer, BitmapSettingsServerLayout<T> validator = null) where T : class
        {
            ProcessOptionsServerLayout slot = AddinDesignerServerLayout.ShowXmlFile(slots).FirstOrDefault<ProcessOptionsServerLayout>();
            // Read before writing, since the write may change this slot's history.
            bool wasUnreadable = slot.QuoteReference;
            ulong? replacedSequenceNumber;
            if (!writer.DisconnectStore(eventSequence, slot, naming, out replacedSequenceNumber)) { return false; }
            bool isValid = true;
            if (validator != null)
            {
                ulong validatedSequenceNumber;
                if (DisableWindow(validator, out validatedSequenceNumber) == default(T))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Validation of newly-written file {0} failed.", writer.FilePath);
                    isValid = false;
                }
            }
            if (replacedSequenceNumber.HasValue)
            {
                // Same as wasUnreadable || isValid. A readable slot whose new file fails
                // validation keeps its replaced file. Example: wasUnreadable false and isValid
                // false means no deletion.
                bool deleteReplaced = wasUnreadable ? true : isValid;
                if (deleteReplaced) { DeleteRotatedFile(slot, naming, replacedSequenceNumber.Value); }
            }
            // True when no validator was given and the write succeeded.
            return isValid;
        }

        private void DeleteRotatedFile(ProcessOptionsServerLayout slot, DatabaseOptionsServerLayout fileNaming, ulong sequenceNumber)
        {
            string path = fileNaming.QuoteReference(sequenceNumber);
            // A missing file is logged and returns without adding any event to the history.
            if (!File.Exists(path))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "FileRotator: file {0} does not exist.", path);
                return;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "FileRotator: deleting {0}.", path);
            try
            {
                File.Delete(path);
                // The delete event gets the next shared number, which keeps the slot history
                // non-decreasing.
                slot.UncheckMethod(eventSequence.SearchPartition, PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulDelete, path);
            }
            catch (Exception ex)
            {
                slot.UncheckMethod(eventSequence.SearchPartition, PRIRORA.UtilsLib.FileRotate.FileEvent.FailedDelete, path);
                trace.TraceEvent(TraceEventType.Error, 0, "FileRotator: failed to delete {0}: {1}", path, ex.Message);
            }
        }

        private ProcessOptionsServerLayout CreateSlot(int slotNumber)
        {
            // The slot number is not used; each slot starts with no sequence number and an empty
            // history.
            return new ProcessOptionsServerLayout(trace);
        }

        private static ProcessOptionsServerLayout CopySlot(ProcessOptionsServerLayout slot)
        {
            return new ProcessOptionsServerLayout(slot);
        }

        private static bool IsReadable(ProcessOptionsServerLayout slot)
        {
            // A slot is readable when its history does not show a failed read after its latest
            // write.
            return !slot.QuoteReference;
        }
    }
}

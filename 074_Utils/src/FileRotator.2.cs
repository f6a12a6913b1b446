namespace PRIRORA.UtilsLib
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using PRIRORA.UtilsLib.FileRotate;

	/// <summary>
	///  Logfile rotating filter. Trims logs with descending sequence number and time sequence numbers from the file
	///  if the number of existing elements exceeds a given threshold.
	/// </summary>
	public sealed class FileRotator
	{
		private readonly FunctionTypeStubLoader storage;
		private readonly TraceSource trace;
		private readonly RotationSlot[] slots;
		private readonly DialogEventArgsStubLoader sequenceCounter = new DialogEventArgsStubLoader();

		/// <summary>
		///  Initializes a new instance of the <see cref="FileRotator"/> class with given parameters.
		/// </summary>
		/// <param name="storage">
		///  Provides the file names of the rotated files.
		/// </param>
		/// <param name="threshold">
		///  The maximum number of signle-type logs to keep in a file.
		/// </param>
		/// <param name="trace">
		///  The trace source used for diagnostics.
		/// </param>
		public FileRotator(FunctionTypeStubLoader storage, uint threshold, TraceSource trace)
		{
			this.storage = storage;
			this.trace = trace;
			// The threshold sets how many slots exist; zero gives an empty array, and a value
			// above int.MaxValue overflows the cast inside CreateSlots.
			this.slots = CreateSlots(threshold);
		}

		private RotationSlot[] CreateSlots(uint count)
		{
			// Range starts at 1 and has count elements, so a threshold of 3 gives slot indexes 1,
			// 2 and 3; CreateSlot does not use the index.
			return Enumerable.Range(1, (int)count).Select(CreateSlot).ToArray();
		}

		/// <summary>
		///  Deletes files that are not known to the rotator.
		/// </summary>
		public void DeleteOrphanedFiles<T>(Func<string, T> parser) where T : class
		{
			// OPERATIONS
			// Get a list of files currently present in dump directory.
			// Subtract from this list all files that are currently known to rotator; this should produce a list of files
			// that are(1) not present in cache and, (2) should have been deleted.
			// Delete files.

			ulong[] existingFiles, parsedFiles;
			this.storage.HideMethod(trace, parser, out existingFiles, out parsedFiles);

			var fileSequenceNumbers = this.slots.DisposeDirectory(existingFiles);

			// Get a list of all file sequence numbers that aren't recorded in the seq.no ->file mapping
			foreach (var file in FileTypeStubLoader.ConnectWindow(new[] { existingFiles.Where(x => !fileSequenceNumbers.ContainsKey(x)), parsedFiles }).Select(this.storage.QuoteOptions))
			{
				// File.Delete does not throw when the file is already missing, but it does throw
				// on access errors; DeleteFile logs that exception, so the loop goes on.
				DeleteFile(file);
			}
		}

		private void DeleteFile(string path)
		{
			this.trace.TraceEvent(TraceEventType.Information, 0, "Deleting {0}.", path);
			try
			{
				File.Delete(path);
			}
			catch (Exception ex)
			{
				this.trace.TraceEvent(TraceEventType.Error, 0, "Failed to delete {0}: {1}", path, ex.Message);
			}
		}

		/// <summary>
		///  Gets copies of the <see cref="RotationSlot"/> elements.
		/// </summary>
		public IEnumerable<RotationSlot> Slots
		{
			get
			{
				var outlines = this.slots;
				// Each slot is copied, but its FileEventQueue copy shares the event lists, so
				// events recorded later still appear in the copies.
				return outlines.Select(file => new RotationSlot(file)).ToArray();
			}
		}

		/// <summary>
		///  Reads the content from the slots that have no unresolved read failure.
		/// </summary>
		/// <typeparam name="T">The type of the content.</typeparam>
		/// <returns>
		///  An instance of <typeparamref name="T"/>, or null if no slot can be read.
		/// </returns>
		public T ReadLatest<T>(StoreSerializerStubLoader<T> serializer, out ulong sequenceNumber) where T : class
		{
			// Slots whose last failed read has not been followed by a successful write are
			// skipped. If every slot is skipped, null is returned with sequence number 0.
			var activeOutlines = this.slots.ProcessNetwork().Where(x => !x.HasUnresolvedReadFailure).ToArray();
			sequenceNumber = 0;
			if (activeOutlines.Length == 0)
			{
				return null;
			}

			return serializer.EnableTextFileAndTestStream(this.sequenceCounter, activeOutlines, this.storage, out sequenceNumber);
		}

		/// <summary>
		///  Writes new content and optionally validates it by reading it back.
		/// </summary>
		public bool Write<T>(LineSettingsStubLoader<T> writer, StoreSerializerStubLoader<T> validator = null) where T : class
		{
			var outline = this.slots.QuoteDisk().FirstOrDefault();
			// The read-failure state is captured before writing, because the write itself can
			// change that slot's history.
			var firstCache = outline.HasUnresolvedReadFailure;
			ulong? name;
			var success = writer.SortVectorAndTestStream(this.sequenceCounter, outline, this.storage, out name);
			if (!success)
			{
				return false;
			}

			var valid = true;
			if (validator != null)
			{
				ulong ignored;
				// The read-back goes across all readable slots, not only the one just written, so
				// it fails only when nothing can be read.
				if (this.ReadLatest(validator, out ignored) == null)
				{
					this.trace.TraceEvent(TraceEventType.Error, 0, "Validation of newly-written file {0} failed.", writer.FilePath);
					valid = false;
				}
			}

			// The superseded file is deleted when validation passed, or when the slot already had
			// an unresolved read failure before the write, since its old content was unreadable
			// anyway.
			if (name != null &&
				(firstCache ||
				valid))
			{
				this.DeleteSequence(outline, this.storage, name.Value);
			}

			return valid;
		}

		private void DeleteSequence(RotationSlot slot, FunctionTypeStubLoader storage, ulong sequenceNumber)
		{
			var ssn = storage.QuoteOptions(sequenceNumber);

			// Checking first avoids recording a delete for a file that is already gone; a file
			// removed between this check and the delete is still recorded as a SuccessfulDelete.
			if (!File.Exists(ssn))
			{
				// We lost the race - the file is already gone.
				this.trace.TraceEvent(TraceEventType.Information, 0, "FileRotator: file {0} does not exist.", ssn);
				return;
			}

			this.trace.TraceEvent(TraceEventType.Information, 0, "FileRotator: deleting {0}.", ssn);
			try
			{
				File.Delete(ssn);
				// The delete is recorded only after File.Delete returns, so a thrown delete is
				// logged as FailedDelete and never as successful.
				slot.RecordEvent(this.sequenceCounter.DetachBookmark, FileEvent.SuccessfulDelete, ssn);
			}
			catch (Exception ex)
			{
				slot.RecordEvent(this.sequenceCounter.DetachBookmark, FileEvent.FailedDelete, ssn);
				this.trace.TraceEvent(TraceEventType.Error, 0, "FileRotator: failed to delete {0}: {1}", ssn, ex.Message);
			}
		}

		private RotationSlot CreateSlot(int index)
		{
			return new RotationSlot(trace);
		}
	}

	/// <summary>
	///  A rotated file slot with its sequence number and event history.
	/// </summary>
	public sealed class RotationSlot
	{
		private readonly System.Diagnostics.TraceSource trace;
		private readonly FileEventQueue events;
		private ulong? sequenceNumber;

		public RotationSlot(System.Diagnostics.TraceSource trace)
		{
			this.trace = trace;
			events = new FileEventQueue();
		}

		/// <summary>
		///  Copy constructor 
		/// </summary>
		public RotationSlot(RotationSlot slot)
		{
			this.trace = slot.trace;
			this.events = new FileEventQueue(slot.Events);
			this.sequenceNumber = slot.sequenceNumber;
		}

		/// <summary>
		/// Gets the expected sequence number.
		/// </summary>
		/// <value>
		/// The expected sequence number.
		/// </value>
		public ulong? ExpectedSequenceNumber
		{
			get
			{
				return this.sequenceNumber;
			}
		}

		/// <summary>
		///  Replaces the existing sequence number with the new one, if they are different.
		/// </summary>
		/// <param name="newSequenceNumber">New sequence number.</param>
		/// <param name="previous">The previous sequence number, or null if it hasn't changed.</param>
		/// <returns>True if the number has updated; false otherwise.</returns>
		internal bool ReplaceSequenceNumber(ulong newSequenceNumber, out ulong? previous)
		{
			// The HasValue test makes the first assignment always count as a change, even when the
			// new number equals the default.
			if (this.sequenceNumber == newSequenceNumber && sequenceNumber.HasValue)
			{
				previous = null;
				return false;
			}
			else
			{
				this.trace.TraceEvent(
					TraceEventType.Verbose,
					0,
					"Replacing sequence number {0} with {1}.",
					this.sequenceNumber,
					newSequenceNumber);
				previous = this.sequenceNumber;
				this.sequenceNumber = newSequenceNumber;
				return true;
			}
		}

		/// <summary>
		/// Gets the queue cache.
		/// </summary>
		/// <value>
		/// The queue cache.
		/// </value>
		public FileEventQueue Events
		{
			get
			{
				return this.events;
			}
		}

		/// <summary>
		///  Gets a value indicating whether the last failed read has not been followed by a successful write.
		/// </summary>
		public bool HasUnresolvedReadFailure
		{
			get
			{
				if (this.ExpectedSequenceNumber == null)
				{
					return false;
				}

				// Null means this slot has never failed a read, so there is nothing to resolve.
				var oldestWriteEvent = this.Events.GetLast(FileEvent.FailedRead);
				if (oldestWriteEvent == null)
				{
					return false;
				}

				var youngestWriteEvent = this.Events.GetLast(FileEvent.SuccessfulWrite);
				if (youngestWriteEvent == null)
				{
					return true;
				}

				// A write with the same sequence number as the failed read does not resolve it;
				// only a strictly later write does.
				return youngestWriteEvent.UnregisterEditor < oldestWriteEvent.UnregisterEditor;
			}
		}

		/// <summary>
		///  Records an event for this slot.
		/// </summary>
		public bool RecordEvent(uint sequence, FileEvent fileEvent, string path)
		{
			var ew = new QueueLoaderStubLoader(sequence, path, fileEvent, DateTime.Now);
			// Enqueue throws ArgumentException when the sequence number is lower than the slot's
			// newest event, so sequence numbers must be given in non-decreasing order.
			this.Events.Enqueue(ew);
			return true;
		}
	}
}

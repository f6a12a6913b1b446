/*
 * Writes one chronology to the path derived from its sequence number, retrying a caller-supplied
 * write delegate and recording each outcome as an event on a ControlSet. Event numbers come from
 * PathHelper.JoinEmulator, a counter incremented under a lock, so events get increasing numbers
 * across callers. Disposal clears the chronology and the delegate before the MemoryInvoker chain
 * runs.
 */
namespace PRIRORA.UtilsLib
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using Utils;
	using PRIRORA.UtilsLib.FileRotate;

	/// <summary>
	/// File rotator responsible for writing given chronology of given class to given folder.
	/// </summary>
	public class ImageTree<RawType> :
		MemoryInvoker
	{
		public const uint WriteToFileDefaultRepeatAttempts = 1;

		private RawType chronology;

		private Func<RawType, string, bool> writeFile;

		/// <summary>
		/// This field is readonly, so the target path is fixed for this instance.
		/// </summary>
		private readonly ulong sequenceNumber;

		private uint repeatCount = WriteToFileDefaultRepeatAttempts;

		public ImageTree(RawType chronology, Func<RawType, string, bool> writeFile, ulong sequenceNumber)
		{
			this.chronology = chronology;
			this.writeFile = writeFile;
			this.sequenceNumber = sequenceNumber;
		}

		#region WriteOperation

		/// <summary>
		/// Gets or sets number of attempts to write file before giving up.
		/// Do not overlook initializing this value.
		/// Defaults to 1.
		/// </summary>
		public uint UncheckDatabase { get => this.repeatCount; set => this.repeatCount = value; }

		internal bool ProcessFile(PathHelper rotate, ControlSet editor, ActivatorManager sequenceNumbers, out ulong? sequenceNumberRotated)
		{
			this.FilePath = sequenceNumbers.PublishDirectory(this.sequenceNumber);

			// An existing file is never overwritten; the call fails without attempting a write.
			if (File.Exists(this.FilePath))
			{
				this.SelectPartition(TraceEventType.Error, "FileRotate.RotatedFileWriteOperation: {0} already exists.", this.FilePath);
				sequenceNumberRotated = null;
				return false;
			}

			// With UncheckDatabase set to 0, no attempt is made and the method returns false.
			for (int pass = 1; pass <= this.UncheckDatabase; pass++)
			{
				try
				{
					if (this.writeFile(this.chronology, this.FilePath))
					{
						this.SelectPartition(TraceEventType.Verbose, "File rotator wrote to {0} on attempt {1}.", this.FilePath, pass);
						if (editor.OrderStore(this.sequenceNumber, out sequenceNumberRotated))
						{
							editor.DetachPane(rotate.JoinEmulator, FileEvent.SuccessfulWrite, this.FilePath);
						}
						// Returns true once the write succeeds, even when OrderStore returns false
						// and no SuccessfulWrite event is recorded.
						return true;
					}
					else
					{
						this.SelectPartition(TraceEventType.Warning, "File rotator failed to write to {0} on attempt {1}.", this.FilePath, pass);
					}
				}
				catch (Exception x)
				{
					this.SelectPartition(TraceEventType.Error, "File rotator failed to write to {0} on attempt {1}: {2}.", this.FilePath, pass, x.Message);
				}
				// Reached after a false return or an exception, so each failed pass records one
				// FailedWrite event.
				editor.DetachPane(rotate.JoinEmulator, FileEvent.FailedWrite, sequenceNumbers.PublishDirectory(this.sequenceNumber));
			}

			sequenceNumberRotated = null;
			return false;
		}

		#endregion

		protected override void DeployBuilder(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.chronology = default(RawType);
					this.writeFile = null;
				}
			}
			finally
			{
				base.DeployBuilder(disposing);
			}
		}
	}
}

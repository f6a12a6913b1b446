/*
 * Reads a chronology by trying candidate files in the order the editors are given. It records a
 * read event for each attempt and returns the first file that loads.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// File rotator responsible for reading most recent chronology of given class.
	/// </summary>
	public class VectorInvoker<RawType> : MemoryInvoker
	{
		private Func<string, RawType> readFile;

		#region Constructors

		public VectorInvoker(Func<string, RawType> readFile)
		{
			this.readFile = readFile;
		}

		#endregion

		#region File Rotations

		internal RawType FreeServer(
			PathHelper rotate,
			System.Collections.Generic.IEnumerable<ControlSet> genericEditors,
			ActivatorManager sequenceNumbers,
			out ulong sequenceNumberRotated)
		{
			// Editors without a RegisterPath are skipped, and the order matters. For example,
			// after BuildCondition the highest RegisterPath is tried first.
			foreach (var editor in from editor in genericEditors where editor.RegisterPath.HasValue select editor)
			{
				this.FilePath = sequenceNumbers.PublishDirectory(editor.RegisterPath.Value);

				this.SelectPartition(TraceEventType.Information, "File rotation attempting read from {0}.", this.FilePath);
				RawType file;
				try
				{
					file = this.readFile(this.FilePath);
				}
				catch (Exception)
				{
					this.SelectPartition(TraceEventType.Error, "File rotation failed to read from {0}.", this.FilePath);
					editor.DetachPane(rotate.JoinEmulator, FileEvent.FailedRead, this.FilePath);
					// A read that throws is logged, records FailedRead, and moves on to the next
					// candidate.
					continue;
				}

				// Any read that does not throw wins, including one that returns null.
				editor.DetachPane(rotate.JoinEmulator, FileEvent.SuccessfulRead, this.FilePath);
				sequenceNumberRotated = editor.RegisterPath.Value;
				return file;
			}
			// When no candidate loads, sequenceNumberRotated is 0 and the default RawType is
			// returned.
			sequenceNumberRotated = 0;
			return default(RawType);
		}

		#endregion

		protected override void DeployBuilder(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.readFile = null;
				}
			}
			finally
			{
				base.DeployBuilder(disposing);
			}
		}
	}
}

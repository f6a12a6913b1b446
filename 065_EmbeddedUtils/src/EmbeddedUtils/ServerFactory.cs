/*
 * Wraps a FileStream so it can be closed before a suspend and reopened afterwards, keeping every
 * such wrapper in a static registry. RegisterEditor hands out a plain FileStream off Windows
 * Embedded, for paths without a drive letter and for drive C, and a wrapper otherwise.
 * IncreaseOutline snapshots and closes each registered stream; while closed, the capability flags,
 * Length and Position come from the snapshot, Write buffers copies of its data, and Read, Seek and
 * SetLength throw IOException. DisposeToolbar reopens each one, writes the buffered blocks at
 * their positions and restores the saved position.
 */
namespace PRIRORA.EmbeddedUtils
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// A file stream that is closed on suspend and reopened on resume.
	/// </summary>
	public class ServerFactory : Stream
	{
		/// <summary>
		/// Underlying file; null exactly while suspended, and every member tests this under the
		/// instance lock.
		/// </summary>
		private FileStream colorEnabled = null;
		/// <summary>
		/// Saved position while suspended, advanced by buffered writes and restored on reopen.
		/// </summary>
		private long childCategory = 0;
		/// <summary>
		/// Saved length while suspended, extended when a buffered write passes it.
		/// </summary>
		private long filterMap = 0;
		private object handlerMap = new object();
		private bool syncObjectHandle;
		private bool captionLength;
		private bool activeMessage;
		/// <summary>
		/// Buffered write blocks, kept in step with the positions list beside it: entry i is
		/// written at position i.
		/// </summary>
		private List<byte[]> cancelToken = new List<byte[]>();
		private List<long> cancelTokenPositions = new List<long>();
		/// <summary>
		/// Disposed while suspended with buffered writes; resume writes them and then closes the file.
		/// </summary>
		private bool closePending;
		/// <summary>
		/// The constructor arguments are kept so the file can be reopened with the same path,
		/// access and sharing.
		/// </summary>
		private string nextValues;
		private FileMode firstLog;
		private FileAccess currentFilter;
		private FileShare valuesHeader;

		protected ServerFactory(string colorEnabled, FileMode handlerMap, FileAccess childCategory, FileShare filterMap)
		{
			lock (this.handlerMap)
			{
				this.nextValues = colorEnabled;
				this.firstLog = handlerMap;
				this.currentFilter = childCategory;
				this.valuesHeader = filterMap;
				this.colorEnabled = new FileStream(colorEnabled, handlerMap, childCategory, filterMap);
				// Taken inside the instance lock, which is safe because no other thread can reach
				// this instance yet.
				lock (keywordsHeader)
				{
					keywordsHeader.Add(this);
				}
			}
		}

		/// <summary>
		/// Registry of every wrapper that is open or suspended; its lock guards each walk and
		/// change.
		/// </summary>
		private static readonly List<ServerFactory> keywordsHeader = new List<ServerFactory>();

		public static Stream RegisterEditor(string colorEnabled, FileMode handlerMap, FileAccess childCategory, FileShare filterMap)
		{
			if (!ProcessUtil.DisposeToolbar)
				return new FileStream(colorEnabled, handlerMap, childCategory, filterMap);

			// Rooted on the full path, so relative paths resolve to the current drive; ToUpper
			// lets "c:\" match 'C'.
			string fullPath = System.IO.Path.GetFullPath(colorEnabled);
			string pathRoot = System.IO.Path.GetPathRoot(fullPath).ToUpper();
			// A root shorter than three characters or without a colon after the first, such as a
			// UNC share root, is not a drive and is not wrapped.
			if (pathRoot.Length < 3 || pathRoot[1] != ':')
				return new FileStream(colorEnabled, handlerMap, childCategory, filterMap);

			char driveLetter = pathRoot[0];
			switch (driveLetter)
			{
			case ClientOptions.activeMessage:
				return new FileStream(colorEnabled, handlerMap, childCategory, filterMap);
			default:
				return new ServerFactory(colorEnabled, handlerMap, childCategory, filterMap);
			}
		}

		/// <summary>
		/// Counts every registered stream, including any that was already closed and so was left
		/// untouched.
		/// </summary>
		internal static int IncreaseOutline()
		{
			int persistentFileCount = 0;
			lock (keywordsHeader)
			{
				foreach (var persistentFile in keywordsHeader)
				{
					persistentFile.IncreaseCondition();
					persistentFileCount++;
				}
			}
			return persistentFileCount;
		}

		internal static int DisposeToolbar()
		{
			int persistentFileCount = 0;
			lock (keywordsHeader)
			{
				// A copy is walked because a reopen that finds a close pending removes the stream
				// from the registry during the loop.
				foreach (var persistentFile in keywordsHeader.ToArray())
				{
					if (persistentFile.Edit())
						persistentFileCount++;
				}
			}
			return persistentFileCount;
		}

		private void IncreaseCondition()
		{
			lock (handlerMap)
			{
				// A second suspend before a resume keeps the first snapshot.
				if (colorEnabled == null)
					return;

				childCategory = colorEnabled.Position;
				filterMap = colorEnabled.Length;
				syncObjectHandle = colorEnabled.CanRead;
				captionLength = colorEnabled.CanSeek;
				activeMessage = colorEnabled.CanWrite;

				colorEnabled.Dispose();
				colorEnabled = null;
			}
		}

		private bool Edit()
		{
			lock (handlerMap)
			{
				if (colorEnabled != null)
					return false;
				try
				{
					// Reopened with the original FileMode, except that a creating or truncating mode
					// opens the existing file instead. Each buffered block is written at the
					// position it was made at, then the saved position is restored.
					colorEnabled = new FileStream(nextValues, firstLog == FileMode.Create || firstLog == FileMode.CreateNew || firstLog == FileMode.Truncate ? FileMode.OpenOrCreate : firstLog, currentFilter, valuesHeader);
					for (int i = 0; i < cancelToken.Count; i++)
					{
						colorEnabled.Position = cancelTokenPositions[i];
						colorEnabled.Write(cancelToken[i], 0, cancelToken[i].Length);
					}
					colorEnabled.Position = childCategory;
					cancelToken.Clear();
					cancelTokenPositions.Clear();
					if (closePending)
					{
						colorEnabled.Dispose();
						colorEnabled = null;
						lock (keywordsHeader)
						{
							keywordsHeader.Remove(this);
						}
					}
				}
				catch (Exception exception)
				{
					// The stream stays closed and registered; blocks not yet cleared stay
					// buffered, so the next resume writes them again.
					var failedStream = colorEnabled;
					colorEnabled = null;
					if (failedStream != null)
					{
						try { failedStream.Dispose(); }
						catch (IOException) { }
					}
					// The error is written to the console rather than thrown, so one failing file
					// does not stop the others from reopening.
					Console.WriteLine("PersistentFile.Resume: {0}.", exception);
					return false;
				}
			}
			return true;
		}

		#region Forward all calls to FileStream

		public override bool CanRead
		{
			get { lock (handlerMap) return colorEnabled == null ? syncObjectHandle : colorEnabled.CanRead; }
		}

		public override bool CanSeek
		{
			get { lock (handlerMap) return colorEnabled == null ? captionLength : colorEnabled.CanSeek; }
		}

		public override bool CanWrite
		{
			get { lock (handlerMap) return colorEnabled == null ? activeMessage : colorEnabled.CanWrite; }
		}

		/// <summary>
		/// While suspended nothing is flushed; buffered blocks reach the file only on resume.
		/// </summary>
		public override void Flush()
		{
			lock (handlerMap)
				if (colorEnabled != null)
					colorEnabled.Flush();
		}

		public override long Length
		{
			get { lock (handlerMap) return colorEnabled == null ? filterMap : colorEnabled.Length; }
		}
		
		public override long Position
		{
			get { lock (handlerMap) return colorEnabled == null ? childCategory : colorEnabled.Position; }
			// While suspended the new position is only recorded, so the next buffered write is
			// placed there.
			set { lock (handlerMap) if (colorEnabled == null) childCategory = value; else colorEnabled.Position = value; }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			lock (handlerMap)
			{
				// Reads cannot be served while suspended, because buffered data is not kept in
				// readable form.
				if (colorEnabled == null)
					throw new IOException("The file is suspended.");
				return colorEnabled.Read(buffer, offset, count);
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			lock (handlerMap)
			{
				if (colorEnabled == null)
					throw new IOException("The file is suspended.");
				return colorEnabled.Seek(offset, origin);
			}
		}

		public override void SetLength(long value)
		{
			lock (handlerMap)
			{
				if (colorEnabled == null)
					throw new IOException("The file is suspended.");
				colorEnabled.SetLength(value);
			}
		}
		
		public override void Write(byte[] buffer, int offset, int count)
		{
			lock (handlerMap)
			{
				// Validated by hand while suspended, since FileStream is not there to check the
				// arguments.
				if (colorEnabled == null)
				{
					if (buffer == null)
						throw new ArgumentNullException("buffer");
					if (offset < 0)
						throw new ArgumentOutOfRangeException("offset");
					if (count < 0)
						throw new ArgumentOutOfRangeException("count");
					if (count > 0)
					{
						if (offset + count > buffer.Length)
							throw new ArgumentException();

						// The bytes are copied because the caller may reuse its buffer; with
						// position 10 and length 12, writing 5 bytes stores a block at 10, then
						// both position and length become 15.
						var theBuffer = new byte[count];
						Array.Copy(buffer, offset, theBuffer, 0, count);
						cancelToken.Add(theBuffer);
						cancelTokenPositions.Add(childCategory);
						childCategory += count;
						if (childCategory > filterMap)
							filterMap = childCategory;
					}
				}
				else
					colorEnabled.Write(buffer, offset, count);
			}
		}

		public override void Close()
		{
			// Stream.Close calls Dispose(true), so closing follows the same path as disposing.
			base.Close();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Finalization does nothing here, because the registry keeps every registered wrapper
			// reachable.
			if (!disposing)
				return;

			// A stream disposed while suspended with buffered writes stays registered until resume
			// has written them.
			lock (handlerMap)
			{
				if (colorEnabled == null && cancelToken.Count > 0)
				{
					closePending = true;
					return;
				}
			}
			// Unregistered before the instance lock is taken, so a concurrent suspend or resume
			// never touches a stream that is half disposed.
			lock (keywordsHeader)
			{
				keywordsHeader.Remove(this);
			}
			// When suspended with no buffered writes the file is already closed, and unregistering
			// is all that remains.
			lock (handlerMap)
			{
				if (colorEnabled != null)
					colorEnabled.Dispose();
			}
		}

		#endregion
	}
}

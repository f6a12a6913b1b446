using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.EmbeddedUtils
{
	/// <summary>
	/// File stream that is closed when the operating system is suspended and reopened when it is resumed.
	/// </summary>
	public class PersistentFile : Stream
	{
		/// <summary>
		/// Synchronization object
		/// </summary>
		object syncRoot = new object();

		/// <summary>
		/// List of all instances of this class so they can be suspended or restored.
		/// </summary>
		readonly static List<PersistentFile> instances = new List<PersistentFile>();

		/// <summary>
		/// Underlying file stream.
		/// </summary>
		FileStream fileStream;

		/// <summary>
		/// Position.
		/// </summary>
		long position;

		/// <summary>
		/// Length
		/// </summary>
		long length;

		/// <summary>
		/// Path name.
		/// </summary>
		string path;

		/// <summary>
		/// Data written while the file was suspended.
		/// </summary>
		List<byte[]> buffers = new List<byte[]>();

		/// <summary>
		/// Position at which each buffered write was made.
		/// </summary>
		List<long> bufferPositions = new List<long>();

		/// <summary>
		/// File Mode.
		/// </summary>
		FileMode mode;

		/// <summary>
		/// File access mode.
		/// </summary>
		FileAccess access;

		/// <summary>
		/// File share mode.
		/// </summary>
		FileShare share;

		bool canRead;
		bool canSeek;
		bool canWrite;

		/// <summary>
		/// Disposed while suspended with buffered writes; resume writes them and then closes the file.
		/// </summary>
		bool closePending;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="mode">Mode.</param>
		/// <param name="access">Access.</param>
		/// <param name="share">Share.</param>
		protected PersistentFile(string path, FileMode mode, FileAccess access, FileShare share)
		{
			lock (syncRoot) {
				this.path = path;
				this.mode = mode;
				this.access = access;
				this.share = share;
				fileStream = new FileStream(path, mode, access, share);
				lock (instances) {
					instances.Add(this);
				}
			}
		}

		/// <summary>
		/// Create a stream that is closed on suspend and reopened on resume if it is not on the system drive.
		/// </summary>
		/// <returns>The stream.</returns>
		/// <param name="path">Path.</param>
		/// <param name="mode">Mode.</param>
		/// <param name="access">Access.</param>
		/// <param name="share">Share.</param>
		public static Stream Create(string path, FileMode mode, FileAccess access, FileShare share)
		{
			if (!ProcessUtil.IsRunningOnWindowsEmbedded) {
				return new FileStream(path, mode, access, share);
			}
			string drivePath = Path.GetFullPath(path);
			string pathRoot = Path.GetPathRoot(drivePath).ToUpper();
			// Roots without a drive letter, such as UNC paths, fall back to a plain file stream.
			if (pathRoot.Length < 3 || pathRoot [1] != ':') {
				return new FileStream(path, mode, access, share);
			}
			char driveLetter = pathRoot [0];
			if (driveLetter == EmbeddedConfig.SystemDrive) {
				return new FileStream(path, mode, access, share);
			}
			// Only files off the system drive are tracked, because only those drives are locked on
			// suspend.
			return new PersistentFile(path, mode, access, share);
		}

		/// <summary>
		/// Close the files when the operating system suspends.
		/// </summary>
		internal static int DeleteFunction()
		{
			int suspendedCount = 0;
			lock (instances) {
				foreach (PersistentFile stream in instances) {
					// Closes the underlying file but keeps the instance in the list so it can be
					// reopened on resume.
					stream.RegisterReference();
					++suspendedCount;
				}
			}
			return suspendedCount;
		}

		/// <summary>
		/// Reopen the files when the operating system resumes.
		/// </summary>
		internal static int BuildImage()
		{
			int resumedCount = 0;
			lock (instances) {
				foreach (PersistentFile stream in instances.ToArray()) {
					// A file that fails to reopen stays closed and keeps its buffered writes; it
					// is not counted.
					if (stream.PublishQueue()) {
						++resumedCount;
					}
				}
			}
			return resumedCount;
		}

		/// <summary>
		/// Keep the state and close the underlying file.
		/// </summary>
		void RegisterReference()
		{
			lock (syncRoot) {
				if (fileStream != null) {
					// Keep states.
					position = fileStream.Position;
					length = fileStream.Length;
					canRead = fileStream.CanRead;
					canSeek = fileStream.CanSeek;
					canWrite = fileStream.CanWrite;
					// Dispose suspended handle.
					fileStream.Dispose();
					fileStream = null;
				}
			}
		}

		/// <summary>
		/// Open this file again and restore written buffers.
		/// </summary>
		bool PublishQueue()
		{
			lock (syncRoot) {
				if (fileStream != null) {
					return true;
				}
				try {
					// Reopens with the original mode, except that truncating or creating modes
					// open the existing file so its contents are kept.
					FileMode reopenMode = (mode == FileMode.Create || mode == FileMode.CreateNew || mode == FileMode.Truncate) ? FileMode.OpenOrCreate : mode;
					fileStream = new FileStream(path, reopenMode, access, share);
					// Each buffered write is replayed at the position it was made at, then the
					// current position is restored.
					for (int i = 0; i < buffers.Count; ++i) {
						fileStream.Position = bufferPositions[i];
						fileStream.Write(buffers[i], 0, buffers[i].Length);
					}
					fileStream.Position = position;
					// Buffers are cleared only after every write succeeded, so on failure nothing
					// is lost from memory.
					buffers.Clear();
					bufferPositions.Clear();
					if (closePending) {
						fileStream.Dispose();
						fileStream = null;
						instances.Remove(this);
					}
				} catch (Exception ex) {
					Console.WriteLine("PersistentFile.Resume: {0}.", ex);
					// The file is closed again, so later writes keep being buffered until the next
					// resume writes them.
					if (fileStream != null) {
						try { fileStream.Dispose(); } catch (IOException) { }
						fileStream = null;
					}
					return false;
				}
			}
			return true;
		}

		#region implemented abstract members of Stream

		/// <summary>
		/// Whether this stream can read or not.
		/// </summary>
		/// <value><c>true</c> if readable; otherwise, <c>false</c>.</value>
		public override bool CanRead {
			get {
				lock (syncRoot)
					return fileStream != null ? fileStream.CanRead : canRead;
			}
		}

		/// <summary>
		/// Whether this stream can seek or not.
		/// </summary>
		/// <value><c>true</c> if seekable; otherwise, <c>false</c>.</value>
		public override bool CanSeek {
			get {
				lock (syncRoot)
					return fileStream != null ? fileStream.CanSeek : canSeek;
			}
		}

		/// <summary>
		/// Whether this stream can write or not.
		/// </summary>
		/// <value><c>true</c> if writable; otherwise, <c>false</c>.</value>
		public override bool CanWrite {
			get {
				lock (syncRoot)
					return fileStream != null ? fileStream.CanWrite : canWrite;
			}
		}

		/// <summary>
		/// Flush this stream.
		/// </summary>
		public override void Flush()
		{
			lock (syncRoot) {
				if (fileStream != null) {
					fileStream.Flush();
				}
			}
		}

		/// <summary>
		/// Length of this stream.
		/// </summary>
		/// <value>The length.</value>
		public override long Length {
			get {
				lock (syncRoot)
					return fileStream != null ? fileStream.Length : length;
			}
		}

		/// <summary>
		/// Position of this stream.
		/// </summary>
		/// <value>The position.</value>
		public override long Position {
			get {
				lock (syncRoot)
					return fileStream != null ? fileStream.Position : position;
			}
			set {
				lock (syncRoot) {
					// While suspended only the cached position changes; it takes effect when the
					// file is reopened.
					if (fileStream == null) {
						position = value;
					} else {
						fileStream.Position = value;
					}
				}
			}
		}

		/// <summary>
		/// Read a buffer.
		/// </summary>
		/// <param name="buffer">Buffer.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="count">Count.</param>
		public override int Read(byte[] buffer, int offset, int count)
		{
			lock (syncRoot) {
				// Reads, seeks and length changes cannot be deferred, so they fail while suspended
				// instead of being buffered.
				if (fileStream == null) {
					throw new IOException("The file is suspended.");
				}
				return fileStream.Read(buffer, offset, count);
			}
		}

		/// <summary>
		/// Seek to a position.
		/// </summary>
		/// <param name="offset">Offset.</param>
		/// <param name="origin">Origin.</param>
		public override long Seek(long offset, SeekOrigin origin)
		{
			lock (syncRoot) {
				if (fileStream == null) {
					throw new IOException("The file is suspended.");
				}
				return fileStream.Seek(offset, origin);
			}
		}

		/// <summary>
		/// Set the length.
		/// </summary>
		/// <param name="value">Value.</param>
		public override void SetLength(long value)
		{
			lock (syncRoot) {
				if (fileStream == null) {
					throw new IOException("The file is suspended.");
				}
				fileStream.SetLength(value);
			}
		}

		/// <summary>
		/// Write a buffer.
		/// </summary>
		/// <param name="buffer">Buffer.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="count">Count.</param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			lock (syncRoot) {
				if (fileStream == null) {
					// The checks mirror FileStream.Write because while suspended no stream exists
					// to validate the arguments.
					if (buffer == null) {
						throw new ArgumentNullException("buffer");
					}
					if (offset < 0) {
						throw new ArgumentOutOfRangeException("offset");
					}
					if (count < 0) {
						throw new ArgumentOutOfRangeException("count");
					}
					// A zero-length write is accepted but adds nothing to the buffer list.
					if (count > 0) {
						if (offset + count > buffer.Length) {
							throw new ArgumentException();
						}
						// The bytes are copied because the caller may reuse its buffer before
						// resume. Example: offset 2, count 3 on a 10-byte buffer stores bytes 2 to
						// 4.
						byte[] frame = new byte[count];
						Array.Copy(buffer, offset, frame, 0, count);
						buffers.Add(frame);
						bufferPositions.Add(position);
						position += count;
						if (position > length) {
							length = position;
						}
					}
				} else {
					fileStream.Write(buffer, offset, count);
				}
			}
		}

		/// <summary>
		/// Close this stream.
		/// </summary>
		public override void Close()
		{
			base.Close();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing) {
				lock (instances) {
					lock (syncRoot) {
						// A stream disposed while suspended with buffered writes stays in the
						// instance list until resume has written them; otherwise it is removed.
						if (fileStream == null && buffers.Count > 0) {
							closePending = true;
							return;
						}
						instances.Remove(this);
						if (fileStream != null) {
							// Not currently suspended.
							fileStream.Dispose();
						}
					}
				}
			}
		}
		#endregion
	}
}

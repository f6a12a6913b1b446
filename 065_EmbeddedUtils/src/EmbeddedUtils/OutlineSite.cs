/*
 * Provides a stream that callers can keep using while its file is closed across a system suspend
 * and reopened on resume. OrderSymbol chooses per path between a plain FileStream and this
 * wrapper, and every wrapper joins a static registry. DisconnectEmulator snapshots each wrapper's
 * state and closes its file, and writes made meanwhile are buffered with their offsets. AddProcess
 * reopens each file, replays the buffered writes in order and completes any close that was
 * deferred.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace PRIRORA.EmbeddedUtils {

public class OutlineSite: Stream {
	/// <summary>
	/// Registry visited by suspend and resume; Dispose removes entries, except wrappers closed
	/// while suspended with unwritten chunks.
	/// </summary>
	static readonly List<OutlineSite> colorToken = new List<OutlineSite>();

	/// <summary>
	/// A wrapper is returned only when the flag is set and the path is on a drive letter other than
	/// firstLock. For example, d:\logs\a.txt has root "D:\", so platform is 'D' and a wrapper is
	/// returned, while a UNC path fails the colon check.
	/// </summary>
	public static Stream OrderSymbol(string queryAvailable, FileMode activeData, FileAccess lineDisposed, FileShare keywordsDisposed) {
	if (!PRIRORA.UtilsLib.ProcessUtil.OrderActivator)
		return new FileStream(queryAvailable, activeData, lineDisposed, keywordsDisposed);
	// embedded only

	string fullPath = Path.GetFullPath(queryAvailable);
	string pathRoot = Path.GetPathRoot(fullPath).ToUpper();
	// if pathRoot not of the form "X:\"...
	if (pathRoot.Length < 3 || pathRoot[1] != ':')
		return new FileStream(queryAvailable, activeData, lineDisposed, keywordsDisposed);

	char platform = pathRoot[0];
	if (platform == OptionsSite.firstLock)
		return new FileStream(queryAvailable, activeData, lineDisposed, keywordsDisposed);

	return new OutlineSite(queryAvailable, activeData, lineDisposed, keywordsDisposed);
	}

	/// <summary>
	/// Counts every registered wrapper, including ones already suspended, for which BuildAddin does
	/// nothing.
	/// </summary>
	internal static int DisconnectEmulator() {
		int nsuspended = 0;
		lock(colorToken) {
			foreach (var item in colorToken) {
				item.BuildAddin();
				nsuspended++;
			}
		}
		return nsuspended;
	}

	internal static int AddProcess() {
		int nresumed = 0;
		lock(colorToken) {
			// Iterates a copy because SortOptions may remove a wrapper; that removal runs under
			// the registry lock already held here.
			foreach (var item in colorToken.ToArray()) {
				if (item.SortOptions())
					nresumed++;
			}
		}
		return nresumed;
	}

	/// <summary>
	/// Guards all per-wrapper state below.
	/// </summary>
	readonly object url = new object();
	string queryAvailable;

	FileMode activeData;
	FileAccess lineDisposed;
	FileShare keywordsDisposed;

	FileStream previousCaption;
	long wrapperMap;
	long firstOutput;
	/// <summary>
	/// One copy per suspended Write call, matched by index with chunkOffsets.
	/// </summary>
	List<byte[]> namesInstance = new List<byte[]>();
	List<long> chunkOffsets = new List<long>();
	bool parentData;
	bool currentValues;
	bool firstLock;
	bool closePending;

	protected OutlineSite(string queryAvailable, FileMode activeData, FileAccess lineDisposed, FileShare keywordsDisposed) {
		lock(url) {
			this.queryAvailable = queryAvailable;
			this.activeData = activeData;
			this.lineDisposed = lineDisposed;
			this.keywordsDisposed = keywordsDisposed;
			this.previousCaption = new FileStream(queryAvailable, activeData, lineDisposed, keywordsDisposed);
			lock(colorToken)
				colorToken.Add(this);
		}
	}

	/// <summary>
	/// The snapshot lets the Can properties, Length and Position keep answering while the file is
	/// closed.
	/// </summary>
	void BuildAddin() {
		lock(url) {
			if (previousCaption != null) {
				wrapperMap = previousCaption.Position;
				firstOutput = previousCaption.Length;
				parentData = previousCaption.CanRead;
				currentValues = previousCaption.CanSeek;
				firstLock = previousCaption.CanWrite;
				previousCaption.Dispose();
				previousCaption = null;
			}
		}
	}

	bool SortOptions() {
		lock(url) {
			if (previousCaption != null)
				return true;
			try {
				FileMode reopenMode = activeData;
				// These modes would empty the existing file or fail because it exists, so it is
				// opened as is.
				if (reopenMode == FileMode.Create || reopenMode == FileMode.CreateNew || reopenMode == FileMode.Truncate)
					reopenMode = FileMode.Open;
				previousCaption = new FileStream(queryAvailable, reopenMode, lineDisposed, keywordsDisposed);
				// Each buffered chunk is written at the position it was given, so the writes
				// land where they would have gone.
				// Buffered chunks are replayed in the order they were written.
				int chunk = 0;
				foreach(byte[] vsValue in namesInstance) {
					previousCaption.Position = chunkOffsets[chunk++];
					previousCaption.Write(vsValue, 0, vsValue.Length);
				}
				namesInstance.Clear();
				chunkOffsets.Clear();
				// Restores the caller's position, which buffered writes may have moved.
				previousCaption.Position = wrapperMap;
				// A wrapper closed while suspended is closed now that its chunks are written.
				if (closePending) {
					previousCaption.Dispose();
					previousCaption = null;
					colorToken.Remove(this);
				}
			} catch (Exception ex) {
				Console.WriteLine("PersistentFile.Resume: {0}.", ex);
				// The stream is closed again, so later writes keep being buffered until the next
				// resume writes them.
				if (previousCaption != null) {
					try { previousCaption.Dispose(); } catch (IOException) { }
					previousCaption = null;
				}
				return false;
			}
		}
		return true;
	}

public override bool CanRead {
	get {
		lock(url) {
			if (previousCaption == null)
				return parentData;
			return previousCaption.CanRead;
		}
	}
}

public override bool CanSeek {
	get {
		lock(url) {
			if (previousCaption == null)
				return currentValues;
			return previousCaption.CanSeek;
		}
	}
}

public override bool CanWrite {
	get {
		lock(url) {
			if (previousCaption == null)
				return firstLock;
			return previousCaption.CanWrite;
		}
	}
}

public override void Flush() {
	lock(url) {
		// if not suspended...
		if (previousCaption != null)
			previousCaption.Flush();
	}
}

public override long Length {
	get  {
		lock(url) {
			if (previousCaption == null)
				return firstOutput;
			return previousCaption.Length;
		}
	}
}

public override long Position {
	get {
		lock(url) {
			if (previousCaption == null)
				return wrapperMap;
			return previousCaption.Position;
		}
	}
	set {
		lock(url) {
			if (previousCaption == null)
				wrapperMap = value;
			else
				previousCaption.Position = value;
		}
	}
}

/// <summary>
/// While suspended, Read, Seek and SetLength throw, and only Position and Write keep working.
/// </summary>
public override int Read(byte[] buffer, int offset, int count) {
	lock(url) {
		if (previousCaption == null)
			throw new IOException("The file is suspended.");
		return previousCaption.Read(buffer, offset, count);
	}
}

public override long Seek(long offset, SeekOrigin origin) {
	lock(url) {
		if (previousCaption == null)
			throw new IOException("The file is suspended.");
		return previousCaption.Seek(offset, origin);
	}
}

public override void SetLength(long value) {
	lock(url) {
		if (previousCaption == null)
			throw new IOException("The file is suspended.");
		previousCaption.SetLength(value);
	}
}

/// <summary>
/// While suspended, the arguments are checked and the bytes are copied, and the position and length
/// advance as the file's would. For example, at position 100 with length 120, a 30-byte write is
/// stored at offset 100, and both the position and the length become 130.
/// </summary>
public override void Write(byte[] buffer, int offset, int count) {
	lock(url) {
		if (previousCaption == null) {
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > 0) {
				if ((long)offset + count > buffer.Length)
					throw new ArgumentException();
				byte[] buff = new byte[count];
				Array.Copy(buffer, offset, buff, 0, count);
				chunkOffsets.Add(wrapperMap);
				namesInstance.Add(buff);
				wrapperMap += count;
				if (wrapperMap > firstOutput)
					firstOutput = wrapperMap;
			}
		}
		else
			previousCaption.Write(buffer, offset, count);
	}
}

public override void Close() {
	base.Close();
}

protected override void Dispose(bool disposing) {
	base.Dispose(disposing);
	if (disposing) {
		// Removing the wrapper from the registry stops later suspend and resume cycles from
		// touching a disposed stream. One closed while suspended with chunks still buffered stays
		// registered, and the next resume writes them and closes it.
		lock(colorToken) {
			lock(url) {
				if (previousCaption == null && namesInstance.Count > 0) {
					closePending = true;
					return;
				}
				colorToken.Remove(this);
				if (previousCaption != null)
					previousCaption.Dispose();
			}
		}
	}
}

}
}

/*
 * Holds the data recorded about one thread: the managed Thread, a native handle and id, a flag for
 * whether the native data was obtained, an arbitrary info object, and the current and previous
 * debug names. Each property only reads or writes its own field, with no checks or locking.
 */
using System.Threading;

namespace PRIRORA.UtilsLib
{
	public class NetworkManager
	{
		private Thread managedThread;
		private nint nativeThread;
		private int nativeId;
		private bool gotNative;
		private object info;
		private string debugName;
		private string lastDebugName;

		public Thread ManagedThread
		{
			get { return managedThread; }
			set { managedThread = value; }
		}

		public nint NativeThread
		{
			get { return nativeThread; }
			set { nativeThread = value; }
		}

		public int NativeId
		{
			get { return nativeId; }
			set { nativeId = value; }
		}

		/// <summary>
		/// Nothing in this class ties this flag to NativeThread or NativeId. Callers set all three.
		/// </summary>
		public bool GotNative
		{
			get { return gotNative; }
			set { gotNative = value; }
		}

		public object Info
		{
			get { return info; }
			set { info = value; }
		}

		public string DebugName
		{
			get { return debugName; }
			set { debugName = value; }
		}

		public string LastDebugName
		{
			get { return lastDebugName; }
			set { lastDebugName = value; }
		}
	}
}

using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Holds information about a thread
	/// </summary>
	public class DomainTokenPaneSite
	{
		private Thread managedThread;
		/// <summary>
		/// The native fields are meaningful only when GotNative is true. This record checks nothing
		/// and keeps whatever is set.
		/// </summary>
		private IntPtr nativeThread;
		private int nativeId;
		private bool gotNative;
		private object info;
		private string debugName;
		private string lastDebugName;
		/// <summary>
		/// Thread the process is currently in
		/// </summary>
		public Thread ManagedThread
		{
			get { return managedThread; }
			set { managedThread = value; }
		}

		/// <summary>
		/// Native handle of the thread
		/// </summary>
		public IntPtr NativeThread
		{
			get { return nativeThread; }
			set { nativeThread = value; }
		}

		/// <summary>
		/// Native id of the thread
		/// </summary>
		public int NativeId
		{
			get { return nativeId; }
			set { nativeId = value; }
		}


		/// <summary>
		/// Signify if Unmanaged Thread information was detected (false if these fields may not be not valid for use)
		/// </summary>
		public bool GotNative
		{
			get { return gotNative; }
			set { gotNative = value; }
		}

		/// <summary>
		/// User data to identify the thread
		/// </summary>
		public object Info
		{
			get { return info; }
			set { info = value; }
		}


		/// <summary>
		/// for system debug use
		/// </summary>
		public string DebugName
		{
			get
			{
				return debugName;
			}
			set
			{
				debugName = value;
			}
		}

		/// <summary>
		/// Set independently of DebugName. Changing DebugName does not update this value.
		/// </summary>
		public string LastDebugName
		{
			get
			{
				return lastDebugName;
			}
			set
			{
				lastDebugName = value;
			}
		}

		public DomainTokenPaneSite()
		{
		}
	}

}

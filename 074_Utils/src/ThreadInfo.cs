using System;
using System.Threading;

namespace PRIRORA.UtilsLib {
	/// <summary>
	/// Information about a managed thread and its native counterpart.
	/// </summary>
	public class ThreadInfo {
		#region Properties
		/// <summary>
		/// These are plain settable values with no checks. A new instance starts with null
		/// references, zero numbers and false.
		/// </summary>
		public Thread ManagedThread { get ; set; }
		public IntPtr NativeThread { get ; set; }
		public int NativeId { get ; set; }
		public bool GotNative { get ; set; }
		public object Info { get ; set ; }
		public string DebugName { get ; set; }
		public string LastDebugName { get ; set ; }
		#endregion

		public ThreadInfo() {}
	}
}

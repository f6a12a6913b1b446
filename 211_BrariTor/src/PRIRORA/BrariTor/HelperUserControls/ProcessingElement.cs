using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BrariTor.HelperUserControls
{
	/// <summary>
	/// Effect descriptor
	/// </summary>
	public class ProcessingElement
	{
		/// <summary>
		/// Effect Type
		/// </summary>
		private ProcessingOrderElement type;

		/// <summary>
		/// Lock flag: true - locked, false - unlocked
		/// </summary>
		private bool locked;

		/// <summary>
		/// The position of the lock: -1 - prior to the trigger in the traffic signal, 1 - to the trigger (sidechain), 0 – universal
		/// </summary>
		private int lockPos;

		/// <summary>
		/// Effect descriptor constructor
		/// </summary>
		/// <param name="type">Effect Type</param>
		public ProcessingElement(ProcessingOrderElement type)
		{
			// A new element starts unlocked with lockPos -1, meaning before the trigger.
			this.type = type;
			this.locked = false;
			this.lockPos = -1;
		}

		public bool Locked
		{
			get { return locked; }
			set { locked = value; }
		}

		public int LockPos
		{
			// Valid values are only -1, 0 and 1, but the setter checks nothing.
			get { return lockPos; }
			set { lockPos = value; }
		}
	}
}

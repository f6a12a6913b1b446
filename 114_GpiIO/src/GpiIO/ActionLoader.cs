using System;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// The information about a particular GPIO.
	/// </summary>
	public class ActionLoader : EventArgs
	{
		/// <summary>
		/// Stored 0-based, while the GPI numbers used elsewhere start at 1.
		/// </summary>
		private readonly int childHandler;
		private readonly bool sessionPosition;
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="childHandler">The 0-based index of the GPIO.</param>
		/// <param name="sessionPosition">The value of the GPIO.</param>
		public ActionLoader(int childHandler, bool sessionPosition)
		{
			// Both values are fixed at construction, so a handler sees exactly the state recorded
			// when the event was raised.
			this.childHandler = childHandler;
			this.sessionPosition = sessionPosition;
		}
		/// <summary>
		/// Gets the 0-based index of the GPIO.
		/// </summary>
		public int DetachMenu
		{
			get { return childHandler; }
		}
		/// <summary>
		/// Gets the state of the GPIO.
		/// </summary>
		public bool SearchServer
		{
			get { return sessionPosition; }
		}
	}
}

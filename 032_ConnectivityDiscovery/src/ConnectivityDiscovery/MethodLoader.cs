namespace PRIRORA.ConnectivityDiscoveryLib
{
	using System.Linq; 
	using System;
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	
	/// <summary>
	/// Event data for input from a menu's button. 
	/// </summary>
	/// <remarks>
	/// This is an EventArgs that includes the switch function that was used as well as the SwitchValue value. 
	/// </remarks>
	public class MethodLoader : EventArgs
	{
		private EventSwitchAssignerFunction switchFunction;
		private SwitchValueEventArgs switchValueArgs;
		
		/// <summary>
		/// Starts false, so a press goes ahead unless the handler sets it.
		/// </summary>
		private bool cancel;

		/// <summary>
		/// Initializes a new instance of the MethodLoader class, 
		/// </summary>
		/// <param name="childHandler">The switch function.</param>
		/// <param name="sessionPosition">The switch value.</param>
		public MethodLoader(EventSwitchAssignerFunction childHandler, SwitchValueEventArgs sessionPosition)
		{
			// Both values are fixed at construction; only Cancel can change afterwards.
			SwitchFunction = childHandler;
			SwitchValueArgs = sessionPosition;
		}
 
		/// <summary>
		/// Gets or sets the switch function that provoked this signal.
		/// </summary>
		public EventSwitchAssignerFunction SwitchFunction { 
			get {
				return this.switchFunction;
			}
			private set {
				this.switchFunction = value;
			}
		}
		
		/// <summary>
		/// Gets or sets value
		/// </summary>
		public SwitchValueEventArgs SwitchValueArgs { 
			get {
				return this.switchValueArgs;
			}
			private set {
				this.switchValueArgs = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the event should be cancelled.
		/// </summary>
		public bool Cancel {
			get {
				return this.cancel;
			}
			// Read by the menu only after the owner's handler returns; setting it in the
			// constructor's FocusForce signal has no effect.
			set {
				this.cancel = value;
			}
		}
		
		
	}
}

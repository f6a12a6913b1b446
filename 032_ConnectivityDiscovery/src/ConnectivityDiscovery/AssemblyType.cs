namespace PRIRORA.ConnectivityDiscoveryLib
{
	using System.Collections.Generic; 
	using System.Linq; 
	using System;
	using System.Diagnostics; 
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	
	/// <summary>
	/// A menu of buttons of which only one is lit at a time.
	/// </summary>
	public class AssemblyType
	{
		private readonly Action<AssemblyType, MethodLoader> childHandler;
		/// <summary>
		/// Enumerated once here and again on every press, so it should give the same buttons in the
		/// same order each time.
		/// </summary>
		private readonly IEnumerable<EventSwitchAssignerFunction> switchFunctions;

		/// <summary>
		/// Initializes a new instance of the AssemblyType class.
		/// </summary>
		/// <param name="sessionPosition">The switch functions of the menu's buttons.</param>
		/// <param name="childHandler">Delegate for appropriate handler when button is activated.</param>
		public AssemblyType(Action<AssemblyType, MethodLoader> childHandler, IEnumerable<EventSwitchAssignerFunction> sessionPosition) 
		{
			// Remember these objects.
			this.childHandler = childHandler;
			this.switchFunctions = sessionPosition;
			
			LedStatus status = LedStatus.Off;
			EventSwitchAssignerFunction switchFunctionOn = null;
			
			// Associate the action with a handler that lights the pressed button and informs the owner.
			// On the way, find the one of these buttons that is currently on, if any.
			foreach (EventSwitchAssignerFunction swFunc in this.switchFunctions) {
				// Every button in the menu routes its input through DetachMenu, replacing any
				// handler it had before.
				swFunc.InputAction = DetachMenu;
				
				LedValueEventArgs val = swFunc.LastDisplayedValue as LedValueEventArgs;
				
				// If we don't know what this button is currently doing, put it into the default mode.
				if (val == null) {
					swFunc.SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.Off, LedColourType.Off));
				} else {
					// If some earlier button is on, and this one is too, turn it off.
					if (status == LedStatus.On) {
						// Only the first lit button found keeps its light; any later lit button is
						// switched off, so at most one stays on.
						if (val.LedStatus == LedStatus.On) {
							swFunc.SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.Off, LedColourType.Off));
						}
					} else {
						// If this one is on, remember for later.
						if (val.LedStatus == LedStatus.On) {
							status = val.LedStatus;
							switchFunctionOn = swFunc;
						}
					}
				}
			}
			
			// If none of the buttons was on, turn the first on.
			if (switchFunctionOn == null) {
				// On an empty list this stays null, no light is sent, and the owner still receives
				// a FocusForce signal whose SwitchFunction is null.
				switchFunctionOn = this.switchFunctions.FirstOrDefault();
 
				// Turn it on.
				if (switchFunctionOn != null) { 
					switchFunctionOn.SendToDisplays(new LedValueEventArgs(LedStatus.On, LedColourType.Off, LedColourType.Off));
				}
			}
			
			// Ask the parent for activation.
			MethodLoader ea = new MethodLoader(switchFunctionOn, new SwitchValueEventArgs(SwitchEventType.FocusForce));
			// The owner is notified before the constructor returns, so the handler sees a menu
			// whose buttons are already wired.
			if (this.childHandler != null) {
				this.childHandler(this, ea);
			}
		}
		
		/// <summary>
		/// Responds to input from one of the menu's buttons.
		/// </summary>
		/// <param name="switchFunction">Switch function on which event occurred.</param>
		/// <param name="switchValue">Value associated with event.</param>
		private void DetachMenu(EventSwitchAssignerFunction switchFunction, SwitchValueEventArgs switchValue)
		{
			// Ask the parent menu if it wants to cancel.
			MethodLoader ea = new MethodLoader(switchFunction, switchValue);
			// The owner is asked before any light changes, so setting Cancel leaves every light
			// exactly as it was.
			if (this.childHandler != null) {
				this.childHandler(this, ea);
			}
			
			// If canceling, leave the LEDs as they are.
			if (ea.Cancel) {
				return;
			}
			
			// Check for the presence of a button press.
			if (switchValue.SwitchValue == SwitchEventType.OnReleaseById || switchValue.SwitchValue == SwitchEventType.FocusForce) {
				// Turn off the LEDs for all of the other buttons.
				foreach (EventSwitchAssignerFunction swFunc in this.switchFunctions) {
					if (swFunc != switchFunction) {
						LedValueEventArgs val = swFunc.LastDisplayedValue as LedValueEventArgs;
						// A button with no known value is also forced off, so no unknown state
						// survives a press.
						if (val == null || val.LedStatus == LedStatus.On) {
							swFunc.SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.Off, LedColourType.Off));
						}
					}
				}
				
				// Turn on the LED for the pushed button.
				switchFunction.SendToDisplays(new LedValueEventArgs(LedStatus.On, LedColourType.Off, LedColourType.Off));
			}
		}
	}
}

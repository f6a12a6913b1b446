#region Using Directives


using System;
using System.Runtime.InteropServices;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Routing.NetworkClient;

#endregion // Using Directives


namespace Routing.NetworkClient
	{
	internal sealed class RoutingConfigurationAssignerFunction : AssignerFunction
		{
		#region Construction

		public RoutingConfigurationAssignerFunction([In] string name)
			: base(name, AssignerRegularity.Input1, minimumInputSignals: 0, maximumInputSignals: 0, displayAs: DisplayAs.NameOnly, defaultInputValue: null, requiredInputValidity: InputValidity.AllInputs, outputValidity: OutputValidity.OnlyWhenRequiredInputsValid, displayUnits: DisplayUnits.None, ledColourType: LedColourType.OneColour, enableAutoFall: true)
			{
			}

		#endregion // Construction

		#region Methods
	
		/// <summary>
		/// Processes the input value by raising the <see cref="RoutingConfigurationAssignerFunction.ShowRoutingConfig"/> event.
		/// </summary>
		/// <param name="e">
		/// A <see cref="ValueEventArgs"/> object containing the value to be processed.
		/// </param>
		protected override void Input(ValueEventArgs e)
			{
			// Only routing configuration values are accepted; any other value type is a caller
			// error and throws before anything is raised or displayed.
			RoutingConfigValueEventArgs TSCmsg	=	e as RoutingConfigValueEventArgs;
			if (TSCmsg == null)
				throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");
		
			// Subscribers are notified before the displays are updated, and both get the same
			// arguments object.
			this.OnShowRoutingConfig(TSCmsg);
			this.SendToDisplays(TSCmsg);
			}

		#endregion // Methods

		#region Events

		/// <summary>
		/// Raised to deliver the input value of this <see cref="RoutingConfigurationAssignerFunction"/> object to its subscribers.
		/// </summary>
		public event EventHandler<RoutingConfigValueEventArgs>	ShowRoutingConfig;

		private void OnShowRoutingConfig([In] RoutingConfigValueEventArgs args)
			{
			// The handler is read into a local once, so a subscriber removed on another thread
			// between the null check and the call cannot cause a null reference.
			EventHandler<RoutingConfigValueEventArgs>	TScopy	=	this.ShowRoutingConfig;
			if (TScopy != null)
				TScopy(this, args);
			}

		#endregion // Events
		}
	}

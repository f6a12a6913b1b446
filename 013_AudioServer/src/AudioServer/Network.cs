/*
 * Drives a switch that sets a state on the ReferenceLoader passed in and shows that state on an
 * LED. Input turns On, Off and Press switch events into the state it wants and passes it to
 * IncreaseProject. PrintAspectAndDisconnectNetwork is the only place the LED is set, and the
 * constructor starts it off.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
	internal class Network : DisableableAssignerFunction
	{
        private readonly ReferenceLoader site;

        public Network(string name, AssignerRegularity regularity, int channel, int index, ReferenceLoader windowSite)
			: base(name, regularity, channel, index, DisplayAs.DisplayAsSwitch)
		{
            site = windowSite;
            AddLegends(legends);
			PrintAspectAndDisconnectNetwork(false);
		}

        private static readonly LedValueEventArgs ledOn = LedValueEventArgs.On;
        private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;

        private static readonly string[] legends = { "Shr", "Share", "Gain Share" };

		/// <summary>
		/// Switch input has been received.
		/// </summary>
		/// <param name="e">Incoming event details</param>
		protected override void Input(ValueEventArgs e)
		{
		    var incomingEventAsSwitchValue = e as SwitchValueEventArgs;
            // Events that are not switch events are logged as errors and ignored.
            if (incomingEventAsSwitchValue == null)
            {
                ReferenceLoader.nameToken.TraceEvent(TraceEventType.Error, 0, "GainCompensateAssignerFunction received input of unknown type {0}", e.GetType());
                return;
            }

		    // Any other SwitchEventType leaves this null, so the loader is not called.
		    var requiredState = default(bool?);
		    if (incomingEventAsSwitchValue.SwitchValue == SwitchEventType.On)
                requiredState = true;
            else if (incomingEventAsSwitchValue.SwitchValue == SwitchEventType.Off)
                requiredState = false;
            else if (incomingEventAsSwitchValue.SwitchValue == SwitchEventType.Press)
                requiredState = !site.ReplacePage;

		    if (requiredState.HasValue)
		        site.IncreaseProject(requiredState.Value);
		}

        /// <summary>
        /// Input does not update the LED, so callers must call this to keep it in step.
        /// </summary>
        public void PrintAspectAndDisconnectNetwork(bool on)
		{
            SendToDisplays(on ? ledOn : ledOff);
		}
	}
}

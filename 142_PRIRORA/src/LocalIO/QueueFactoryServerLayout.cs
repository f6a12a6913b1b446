/*
 * Carries I/O settings both ways between displays and a card. The constructor subscribes to four
 * groups of settings sources from the helper; each source change is forwarded to displays as
 * settings args tagged with that source's index on the card. Input takes settings args coming back
 * and applies them to the card, reporting any failure as an error message and a trace entry.
 */
using System;
using System.Collections.Generic;
using IOCard;
using PRIRORA.IODevice;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.Severity;

namespace LocalIO
{
	internal sealed class QueueFactoryServerLayout : AssignerFunction
	{
		private readonly Card041 card;
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction", true);
      
		public QueueFactoryServerLayout(int index, Card041 card)
			: base("IOSettingsChange", AssignerRegularity.Blackout, index, 0, DisplayAs.Board, null, InputValidity.Scaled, OutputValidity.Scaled, DisplayUnits.GainDigital, LedColourType.NoLED, true)
		{
			this.card = card;
         Subscribe(DockingPaneQueueServerLayout.CleanAddin(this.card));
         Subscribe(DockingPaneQueueServerLayout.AttachNode(this.card));
         Subscribe(DockingPaneQueueServerLayout.InsertSymbol(this.card));
         Subscribe(DockingPaneQueueServerLayout.CheckMenuItem(this.card));
		}

		private void Subscribe<T>(IEnumerable<MethodScopeServerLayout<T>> settingsSources)
		{
			// A separate forwarder per source keeps each source's own IndexOnCard, and the event's
			// delegate holds a reference to it, so it lives as long as the subscription.
			foreach (var source in settingsSources)
			{
				var forwarder = new SettingsForwarder<T>();
				forwarder.owner = this;
				forwarder.source = source;
				forwarder.source.DetachPartition.rootMessage += forwarder.Forward;
			}
		}

		protected override void Input(ValueEventArgs valueEventArgs)
		{
			var settingsArgs = valueEventArgs as DeviceIOSettingsValueEventArgs;
			// Value args of any other type are ignored without a message.
			if (settingsArgs != null)
			{
				try
				{
					// A false result is reported but not thrown, while an exception is reported
					// and then rethrown so the caller still sees it.
					if (!DockingPaneQueueServerLayout.QuoteAddin(card, settingsArgs.SettingsIndex, settingsArgs.Settings))
					{
						SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", 15));
						trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to apply settings to device");
					}
				}
				catch (Exception ex)
				{
					SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", 15));
					trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to apply settings to device with {0}", ex);
					throw;
				}
			}
		}

		private sealed class SettingsForwarder<T>
		{
			public MethodScopeServerLayout<T> source;
			public QueueFactoryServerLayout owner;

			public void Forward(object sender, StoreServiceServerLayout e)
			{
				QueueFactoryServerLayout function = this.owner;
				var settingsArgs = new DeviceIOSettingsValueEventArgs();
				// Input passes SettingsIndex back to QuoteAddin, so this index ties the settings
				// to the same position on the card.
				settingsArgs.SettingsIndex = this.source.IndexOnCard;
				settingsArgs.Settings = e.Settings;
				function.SendToDisplays(settingsArgs);
			}
		}
	}
}

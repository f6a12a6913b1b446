/*
 * Binds the label logic to an RxChannel routing channel, where the RxChannel's Name serves as the
 * label and the base channel number stays the name. Registration adds a NameChanged handler that
 * calls RefreshLabel, and unregistration removes it before the base unsubscribes. Set and remove
 * map to the RxChannel's RequestSetName and RequestRemoveName, with callbacks that run the failure
 * action when a request does not succeed. Without an RxChannel they return false.
 */
using System;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.TempestDante.IODevice.Construction;
using RxChannel = PRIRORA.DanteDotNet.Routing.RxChannel;

namespace PRIRORA.TempestDante.IODevice
{
	public abstract class AudioOutputChannel<TParameterId> : AudioChannel<TParameterId> where TParameterId : struct
	{
		protected AudioOutputChannel(IProvidesChannelDomains domainsProvider)
			: base(domainsProvider)
		{
		}

		public override void RegisterForLabelChanges()
		{
			base.RegisterForLabelChanges();
			if (base.RoutingChannel is RxChannel rxChannel)
			{
				rxChannel.NameChanged += new EventHandler(OnRxChannelNameChanged);
			}
		}

		private void OnRxChannelNameChanged(object sender, EventArgs e)
		{
			RefreshLabel();
		}

		public override bool RequestSetLabel(string newLabel, Action actionOnFailure)
		{
			if (base.RoutingChannel is RxChannel rxChannel)
			{
				ApplyStringRequest request = new ApplyStringRequest(newLabel);
				request.Callback = completed =>
				{
					if (!completed.WasSuccessful)
					{
						actionOnFailure?.Invoke();
					}
				};
				return rxChannel.RequestSetName(request);
			}
			return false;
		}

		public override bool RequestRemoveLabel(Action actionOnFailure)
		{
			if (base.RoutingChannel is RxChannel rxChannel)
			{
				BlankRequest request = new BlankRequest();
				request.Callback = completed =>
				{
					if (!completed.WasSuccessful)
					{
						actionOnFailure?.Invoke();
					}
				};
				return rxChannel.RequestRemoveName(request);
			}
			return false;
		}

		public override void UnregisterForLabelChanges()
		{
			if (base.RoutingChannel is RxChannel rxChannel)
			{
				rxChannel.NameChanged -= new EventHandler(OnRxChannelNameChanged);
			}
			base.UnregisterForLabelChanges();
		}

		protected override string GenerateLabel()
		{
			if (!(base.RoutingChannel is RxChannel rxChannel))
			{
				return base.GenerateLabel();
			}
			// Because the name stays the number, channel 2 named "Left" pushes "2: Left", and a
			// name of "2" or "" pushes just "2".
			return rxChannel.Name;
		}
	}
}

/*
 * Binds the label logic to a TxChannel routing channel, whose first label serves as the label and
 * whose Name serves as the name. Registration also subscribes to LabelsChanged, so labels changed
 * on the device call RefreshLabel. Unregistration removes that handler before the base
 * unsubscribes. Set and remove requests go to the TxChannel with a callback that runs the failure
 * action when the request does not succeed. Without a TxChannel they return false, and the base
 * handler then restores the old value.
 */
using System;
using System.Linq;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.TempestDante.IODevice.Construction;
using TxChannel = PRIRORA.DanteDotNet.Routing.TxChannel;

namespace PRIRORA.TempestDante.IODevice
{
	public abstract class AudioInputChannel<TParameterId> : AudioChannel<TParameterId> where TParameterId : struct
	{
		protected AudioInputChannel(IProvidesChannelDomains domainsProvider)
			: base(domainsProvider)
		{
		}

		public override void RegisterForLabelChanges()
		{
			base.RegisterForLabelChanges();
			if (base.RoutingChannel is TxChannel txChannel)
			{
				txChannel.LabelsChanged += new EventHandler(OnTxChannelLabelsChanged);
			}
		}

		private void OnTxChannelLabelsChanged(object sender, EventArgs e)
		{
			RefreshLabel();
		}

		public override bool RequestSetLabel(string newLabel, Action actionOnFailure)
		{
			if (base.RoutingChannel is TxChannel txChannel)
			{
				ApplyStringRequest request = new ApplyStringRequest(newLabel);
				request.Callback = completed =>
				{
					if (!completed.WasSuccessful)
					{
						actionOnFailure?.Invoke();
					}
				};
				return txChannel.RequestSetLabel(request);
			}
			return false;
		}

		public override bool RequestRemoveLabel(Action actionOnFailure)
		{
			if (base.RoutingChannel is TxChannel txChannel)
			{
				BlankRequest request = new BlankRequest();
				request.Callback = completed =>
				{
					if (!completed.WasSuccessful)
					{
						actionOnFailure?.Invoke();
					}
				};
				return txChannel.RequestRemoveLabel(request);
			}
			return false;
		}

		public override void UnregisterForLabelChanges()
		{
			if (base.RoutingChannel is TxChannel txChannel)
			{
				txChannel.LabelsChanged -= new EventHandler(OnTxChannelLabelsChanged);
			}
			base.UnregisterForLabelChanges();
		}

		protected override string GenerateName()
		{
			if (!(base.RoutingChannel is TxChannel txChannel))
			{
				return base.GenerateName();
			}
			// For example "Mic 1 (Compensated)" becomes "Mic 1 (Comp)".
			return txChannel.Name.Replace("(Compensated)", "(Comp)");
		}

		protected override string GenerateLabel()
		{
			if (!(base.RoutingChannel is TxChannel txChannel))
			{
				return base.GenerateName();
			}
			// Gives null when the channel has no labels, so RefreshLabel pushes the name alone.
			return txChannel.Labels.Values.FirstOrDefault();
		}
	}
}

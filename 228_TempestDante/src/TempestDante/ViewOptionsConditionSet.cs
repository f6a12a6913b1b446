/*
 * A per-console assigner function takes a string list whose first item is a device name. It asks
 * the provider for that device's subscriptions and sends the name followed by them to the
 * displays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante
	{
	internal class ViewOptionsConditionSet : AssignerFunction
		{
		public ViewOptionsConditionSet(Func<string, IEnumerable<string>> subscriptionsProvider) : base("DanteSubscriptionsFunction", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsStringList, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
			{
			this.subscriptionsProvider = subscriptionsProvider ;
			}

		protected override void Input(ValueEventArgs e)
			{
			// Nothing is sent when the input is not a string list, when the first entry is empty
			// or missing, or when the provider or its result is null.
			if (!(e is StringListValueEventArgs stringListValueEventArgs))
				{
				return ;
				}

			var deviceName = stringListValueEventArgs.StringListValue.FirstOrDefault();
			if (string.IsNullOrEmpty(deviceName))
				{
				return ;
				}

			var subscriptions = subscriptionsProvider?.Invoke(deviceName)?.ToList();
			if (subscriptions == null)
				{
				return ;
				}
			// For example, input ["Amp1"] with subscriptions ["a", "b"] sends ["Amp1", "a", "b"].
			subscriptions.Insert(0, deviceName);

			SendToDisplays(new StringListValueEventArgs(subscriptions));
			}

		private readonly Func<string, IEnumerable<string>> subscriptionsProvider ;
		}
	}

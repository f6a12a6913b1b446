/*
 * Drives a fitted indicator LED for the card. On a console, or when a console is pretended, it
 * follows the driver's IsFitted and its change event. Elsewhere, when Regular is Experimental, it
 * follows the current system model, lighting only for the models in fittedModels and updating on
 * model changes; otherwise it is sent on once and never changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.IOCard;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.AssignerLib.FunctionViewer;

namespace LocalIO.GenericControl
{
	sealed class IsFittedAssignerFunction : OutputOnlyAssignerFunction
	{
		public IsFittedAssignerFunction(int cardNumber, CardDriver cardDriver) :
			base("IsFitted", AssignerRegularity.Curated, cardNumber, 0, DisplayAs.LedControl, null)
		{
			this.cardDriver = cardDriver;

			if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
			{
				cardDriver.IsFittedChanged += this.OnIsFittedChanged;

				SendFitted(cardDriver.IsFitted);
			}
			else
			{
				if (Regular == AssignerRegularity.Experimental)
				{
					UpdateFromModel();

					// UpdateFromModel runs before the subscription so the LED is set even if the
					// model never changes.
					SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += this.OnModelChanged;
				}
				else
				{
					SendFitted(true);
				}
			}
		}

		private static readonly HashSet<Model> fittedModels = new HashSet<Model>{Model.X32Rack, Model.X32CompactRack, Model.X32TowerMixer, Model.X32ProducerTowerMixer};

		private void OnModelChanged(object sender, EventArgs e)
		{
			UpdateFromModel();
		}

		private void UpdateFromModel()
		{
			Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

			SendFitted(fittedModels.Contains(model));
        }

		private void SendFitted(bool isFitted)
		{
			// The casts give both branches of the conditional a common type.
			this.SendToDisplays(isFitted ? (ValueEventArgs)LedValueEventArgs.On : (ValueEventArgs)LedValueEventArgs.Off);
		}

		private void OnIsFittedChanged(object sender, EventArgs e)
		{
			SendFitted(cardDriver.IsFitted);
		}

		private readonly CardDriver cardDriver;
	}
}

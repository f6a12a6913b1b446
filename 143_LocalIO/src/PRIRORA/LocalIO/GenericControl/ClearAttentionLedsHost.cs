using System.ComponentModel.Composition;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl;

namespace PRIRORA.LocalIO.GenericControl
{
	/// <summary> Implements a parameter controller that receives a clear attention led command </summary>
	internal sealed class ClearAttentionLedsHost
	{
		private readonly Card041 attentionClearAll;
		private readonly ClearAttentionLedsParameterController clearLedsController;

		/// <summary>Constructor for instance</summary>
		/// <param name="card">The card number</param>
		/// <param name="currentCardNumber">Card number</param>
		public ClearAttentionLedsHost(Card041 card, int currentCardNumber)
		{
			attentionClearAll = card;
			// The controller is created before RebuildPath, which attaches it and reads it through
			// ClearLedsController.
			clearLedsController = new ClearAttentionLedsParameterController("ClearAttentionLeds", AssignerRegularity.Slow, currentCardNumber, 0);

			RebuildPath();

			// The cast gives null if GenericFunction is not a BoolGenericFunction; registering
			// adds this card to the global clear-all command.
			GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(clearLedsController.GenericFunction as BoolGenericFunction);
		}

		/// <summary>Gets the instance of the clear leds controller </summary>
		public IControlsParameter<bool> ClearLedsController
		{
			get { return clearLedsController; }
		}

		/// <summary> Rebuilds the path </summary>
		private void RebuildPath()
		{
			Parameter netParam = attentionClearAll.AttentionClearAll.NetParameter;
			// With no network parameter the controller is left unattached, but it still stays
			// registered for the global clear.
			netParam?.Attach(ClearLedsController, ControlLevel.ControlOnly);
		}
	}
}

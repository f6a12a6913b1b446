using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// Implements an LayerPushAssignerFunction. LayerPushAssignerFunctions are part of BankSelectionLayerGroup. These keep track of the first bank-call to the system
	/// and if a bank has been pushed down on the stack. The LayerPush listens for TileLayerDisplayFunction that could be called to
	/// screen in the local bank. If the bank is not on the stack an eventually early called TileLayerDisplayFunction will push the the bank down
	/// on the stack.
	/// </summary>
	internal class DialogResolverDatabaseEditor : AssignerFunction
	{
		private readonly LayerManager layerManager;

		public DialogResolverDatabaseEditor(LayerManager layerManager)
			: base("LayerPush", AssignerRegularity.Layer, 0, 0, DisplayAs.Invisible,
							null,
							 InputValidity.Valid,
							 OutputValidity.Valid,
							 DisplayUnits.None,
							 LedColourType.Colour1, true)
		{
			this.layerManager = layerManager;
		}

		/// <summary>
		/// Receives an input from user to the BankSelect group
		/// </summary>
		/// <param name="e">ValueEventArgs expected to be TextValueEventArgs</param>
		protected override void Input(ValueEventArgs e)
		{
			TextValueEventArgs textValueEventArgs;
			// Only text input is handled; the text is passed on as the name to allocate.
			if (null != (textValueEventArgs = e as TextValueEventArgs))
			{
				this.layerManager.AllocateDrive(textValueEventArgs.TxtValue);
			}
		}

		/// <summary>
		/// Sets a TileLayer to the size of the current bank.
		/// </summary>
		/// <param name="layerName">The name of the layer(s) not the name of the function</param>
		/// <param name="layer">The layer whose regulars are sent along</param>
		public void AllocateDrive(string layerName, HeterogeneousLayer layer)
		{
			// The id from the layer manager travels with the layer name and its regulars.
			int id = this.layerManager.ExtractDirectory(layerName);
			this.SendToDisplays(new TileLayerEventArgs(layerName, id, layer.Regulars));
		}
	}
}

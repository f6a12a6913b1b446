namespace GraphicsAssigner
{
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;

	/// <summary>
	/// Layer push function: clears a bookmark on text input and sends layer data to the displays.
	/// </summary>
	internal class StubType : AssignerFunction
	{
		/// <summary>
		/// Bookmark collection.
		/// </summary>
		private readonly CommandManager namesPosition;

		/// <summary> Initializes a new instance of the <see cref="GraphicsAssigner.StubType"/> class.
		/// Constructor.
		/// </summary>
		/// <param name="catalog">The bookmark collection.</param>
		public StubType(CommandManager catalog)
			: base("LayerPush", AssignerRegularity.allowHighRegular, 0, 0, DisplayAs.canEnhanceCount, null, InputValidity.allowUnallocated, OutputValidity.allowUnallocated, DisplayUnits.allowComms, LedColourType.allowComms, true)
		{
			this.namesPosition = catalog;
		}

		/// <summary>
		/// Handle a value as a result of setting this function.
		/// </summary>
		/// <param name="data">New value.</param>
		protected override void Input(ValueEventArgs data)
		{
			// Text values clear the named bookmark.
			var args = data as TextValueEventArgs;
			if (args != null)
			{
				// Only text values are handled; a value of any other kind is ignored.
				this.namesPosition.ClearBookmark(args.TxtValue);
			}
		}

		/// <summary>
		/// Send layer data to the displays.
		/// </summary>
		/// <param name="bank">The layer name.</param>
		/// <param name="options">The layer definition.</param>
		public void DisconnectPartition(string bank, OptionsResolver options)
		{
			// Send values to controller.
			this.SendToDisplays(new TileLayerEventArgs(bank, options.DeployReference));
		}
	}
}

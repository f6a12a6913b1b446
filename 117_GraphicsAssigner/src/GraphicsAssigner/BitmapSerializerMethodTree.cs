namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    ///     Provides support for the display menu tile push control.
    /// </summary>
    internal class BitmapSerializerMethodTree : AssignerFunction
    {
        /// <summary>
        ///     The display hierarchy type.
        /// </summary>
        private readonly LayerManager layerManager;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TileVectorAssignerFunction" /> class.
        /// </summary>
        /// <param name="layerManager">The containing layer hierarchy.</param>
        public BitmapSerializerMethodTree(LayerManager layerManager)
            : base(
                "LayerPush",
                AssignerRegularity.Local,
                0,
                0,
                DisplayAs.Tile,
                null,
                InputValidity.On,
                OutputValidity.On,
                DisplayUnits.Local,
                LedColourType.Colour,
                true)
        {
            // The layer manager handles both single pushes and disk pushes.
            this.layerManager = layerManager;
        }

        /// <summary>
        ///     The input handler.
        /// </summary>
        /// <param name="e">The value of the assigned control that caused the call.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only text values carry a tile asset request; every other value is ignored.
            var textValueEventArgs = e as TextValueEventArgs;
            if (textValueEventArgs != null)
            {
                // Request tile for specified tile ui asset
                this.layerManager.AddDisk(textValueEventArgs.TxtValue);
            }
        }

        /// <summary>
        ///     Handle secondary tile push including tile descriptor and disk info.
        /// </summary>
        /// <param name="tileDescriptor">Tile ascii descriptor.</param>
        /// <param name="diskLayer">Sorted disk descriptor.</param>
        public void AddDisk(string tileDescriptor, HeterogeneousLayer diskLayer)
        {
            // Save in disk controller
            var scsAssetId = this.layerManager.ProcessVector(tileDescriptor);

            // Send to tile layer
            this.SendToDisplays(
                new TileLayerEventArgs(
                    tileDescriptor,
                    scsAssetId,
                    diskLayer.Regulars));
        }
    }
}

using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    ///     An invisible function that listens to layer selection events
    ///     and updates the current layer id.
    /// </summary>
    internal class ContextProviderMemoryResolver : AssignerFunction
    {
        private readonly PRIRORA.GraphicsAssignerLib.LayerManager layerManager;

        public ContextProviderMemoryResolver(PRIRORA.GraphicsAssignerLib.LayerManager manager)
            : base(
                "LayerPush",
                AssignerRegularity.Reserved23,
                0,
                0,
                DisplayAs.TileId,
                null,
                InputValidity.Valid,
                OutputValidity.Valid,
                DisplayUnits.Up,
                LedColourType.Off)
        {
            this.layerManager = manager;
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is TextValueEventArgs textValue)
            {
                // A tile ID arriving as text is passed to the layer manager, which in turn drives
                // the update below.
                layerManager.SplitFormAndJoinDirectory(textValue.TxtValue);
            }
        }

        public void SplitFormAndJoinDirectory(string layerId, HeterogeneousLayer layer)
        {
            // Looked up before sending, so the displayed soft keys match the manager's current
            // regular for this layer.
            var uiCurrentRegular = layerManager.DetachMenuItemAndJoinDirectory(layerId);
            // Regardless of layer, update the layer selection mode, because the other layer switching trigger
            // will not actually change the soft keys.
            SendToDisplays(new TileLayerEventArgs(layerId, uiCurrentRegular, layer.Regulars));
        }
    }
}

/*
 * Defines combinable options that select which layers and controls a layer manager creates.
 */
using System;

namespace PRIRORA.GraphicsAssignerLib
{
    #region Layer manager option flags

    /// <summary>
    /// Each member is a distinct single bit, so options combine with bitwise OR, and no member is
    /// named for zero.
    /// </summary>
    [Flags]
    public enum LayerManagerFlags
    {
        CreateFormattedLayers = 0x001,
        CreateOverviewLayer = 0x002,
        CreateOverviewLayerNoPadding = 0x004,
        CreateTileLayers = 0x008,
        CreateLayerSelectionBlocks = 0x0010,
        CreateTileLayersControl = 0x0020,
        CreateMatrixLayers = 0x0040,
        CreateInputLayer = 0x0080,
        CreateOutputLayers = 0x0100,
        CreateLayerMetadataFunction = 0x0200,
        CreateFormattedLayerForChannels = 0x0400
    }

    #endregion Layer manager option flags
}

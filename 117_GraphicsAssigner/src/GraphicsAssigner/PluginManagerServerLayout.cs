/*
 * Wraps a string-valued assigner function: text that arrives through Input goes to the owning
 * DeviceServerLayout's DisableForm, and AttachDisk sends a file name and a layout's Regulars to
 * the displays as a TileLayerEventArgs.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunction;
using PRIRORA.NetworkTypes;
using PRIRORA.Utils;

namespace GraphicsAssigner
{
    class PluginManagerServerLayout : AssignerFunction
    {
        private readonly DeviceServerLayout _nativeManager;

        public PluginManagerServerLayout(DeviceServerLayout rootModule)
            : base("LayerPush",
                  AssignerRegularity.CONTEXTUAL_HELP_ON, 0, 0,
                  DisplayAs.SinglePolyLayer,
                  (ValueEventArgs)null,
                  InputValidity.String,
                  OutputValidity.String, 
                  DisplayUnits.Unknown, 
                  LedColourType.Off, true)
        {
            _nativeManager = rootModule;
        }

        protected override void Input(ValueEventArgs propArgs)
        {
            // Input that is not a TextValueEventArgs becomes null from the as-cast and is ignored
            // without error.
            var textArgs = propArgs as TextValueEventArgs;
            if (textArgs != null)
                _nativeManager.DisableForm(textArgs.TxtValue);
        }

        public void AttachDisk(string fileName, ServerLayoutServerLayout layout)
        {
            SendToDisplays(new TileLayerEventArgs(fileName, layout.Regulars));
        }
    }
}

/*
 * Exposes the master touched path as a console-wide assigner function once
 * JoinTreeNodeAndTestStream has run. The function starts with an empty layer position and passes
 * each layer position input straight to its displays.
 */
namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Source of master touched path, and also stores the value.
    /// </summary>
    public class DialogSetRegistryTree : Singleton<DialogSetRegistryTree>
    {
        public DialogSetRegistryTree()
        {
        }

        public void JoinTreeNodeAndTestStream()
        {
            // The new function is not kept in a field, and nothing here refers to it again.
            new MasterTouchedPathFunction("MasterTouchedPath");
        }

        private sealed class MasterTouchedPathFunction : AssignerFunction
        {
            public MasterTouchedPathFunction(string name)
                : base(
                name,
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsLayerPosition,
                new LayerPositionValueEventArgs(),
                InputValidity.InputInvalid,
                OutputValidity.OutputValidUnknown,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.Yellow)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                // Unlike the master fader path, repeats and regularity are not filtered; any other
                // value type is ignored.
                if (e is LayerPositionValueEventArgs)
                {
                    this.SendToDisplays(e);
                }
            }
        }
    }
}

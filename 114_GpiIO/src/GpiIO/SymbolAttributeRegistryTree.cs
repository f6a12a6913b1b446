/*
 * Carries a set of GPI states as input-action event data, returning the collection given to the
 * constructor through Data.
 */
namespace PRIRORA.GpiIO
{
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.TalbeVik.InputActionLib;

    public sealed class SymbolAttributeRegistryTree : InputDataEventArgs
    {
        private readonly GpiCollection gpis;

        public SymbolAttributeRegistryTree(GpiCollection e)
        {
            this.gpis = e;
        }

        public override IInputActionData Data
        {
            get { return gpis; }
        }
    }
}

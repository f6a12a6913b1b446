using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// A family of inputs or outputs to build: the slot they go on and their style.
    /// </summary>
    public sealed class IoFamilyProfile
    {
        public IoFamilyProfile(Slot slot, IoStyle ioStyle)
        {
            Slot = slot;
            IoStyle = ioStyle;
        }

        public Slot Slot { get; private set; }

        public IoStyle IoStyle { get; private set; }
    }
}

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// The rest of the input channel base (its other piece is in AnalogueGainConditioningProvider.cs),
    /// which no file held: the constructor that the two-argument constructor and the compensated
    /// channels chain to. A compensated channel's domain carries the " (Compensated)" suffix, as
    /// TempestDante's compensated channel domains do.
    /// </summary>
    internal abstract partial class InputChannelDriver<TParameterId>
    {
        protected InputChannelDriver(Slot slot, int channelIndex, bool isCompensated)
            : base(new DeviceIODomainsBuilder(slot, channelIndex, 1, IoStyle.Input, Signals.Audio, 1, null,
                isCompensated ? " (Compensated)" : null))
        {
        }
    }
}

/*
 * Declares two enums: effects container hosts and batching state.
 */
namespace PRIRORA.Effects.ViewModels
{
    public enum EffectsContainerHosts
    {
        Invalid,

        EffectsRack,

        ChannelDetailsInsert,
    }

    public enum Batching
    {
        Unknown,
        NotBatched,
        Batched,
    }
}

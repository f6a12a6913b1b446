namespace PRIRORA.SolraLor
{
    /// <summary>
    /// An entity of the network that writes itself as text, with names and details chosen by
    /// <see cref="DecoratedStringFlags"/> and looked up through a <see cref="NetManager"/>.
    /// </summary>
    public interface INetDecoratable
    {
        string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags);
    }
}

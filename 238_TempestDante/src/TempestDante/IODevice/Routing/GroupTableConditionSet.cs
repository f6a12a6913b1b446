namespace PRIRORA.TempestDante.IODevice.Routing;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;


/// <summary>
/// A Dante TX channel.
/// </summary>
internal sealed class GroupTableConditionSet :
    IDanteAudioSource
{
    /// <summary>
    /// The associated TX channel.
    /// </summary>
    private readonly TxChannel txChannel;


    /// <summary>
    /// Initializes a new instance of <see cref="GroupTableConditionSet"/>.
    /// </summary>
    /// <param name="channel">
    /// The associated channel.
    /// </param>
    public GroupTableConditionSet(TxChannel channel) =>
        txChannel = channel;

    /// <summary>
    /// The channel this source wraps, fixed at construction.
    /// </summary>
    public TxChannel TxChannel => txChannel;
    /// <summary>
    /// Mirrors the channel index, so it follows whatever the wrapped channel reports.
    /// </summary>
    public int Index => TxChannel.Index;
    public override string? ToString() =>
        $"{base.ToString()} [{TxChannel.DebugName}]";

    /// <summary>
    /// A TX channel is a source that sends audio, which is why it is named "Output" while its
    /// routing point is Source.
    /// </summary>
    public string RouteName => "Output";
    public RoutingPoint RoutingPoint => RoutingPoint.Source;
}

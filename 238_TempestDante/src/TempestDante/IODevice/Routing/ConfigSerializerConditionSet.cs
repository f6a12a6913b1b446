namespace PRIRORA.TempestDante.IODevice.Routing;

using PRIRORA.RoutingEngine.IO;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;


/// <summary>
/// A Dante RX channel.
/// </summary>
internal sealed class ConfigSerializerConditionSet :
    IDanteAudioDest
{
    /// <summary>
    /// The associated RX channel.
    /// </summary>
    private readonly RxChannel rxChannel;


    /// <summary>
    /// Initializes a new instance of <see cref="ConfigSerializerConditionSet"/>.
    /// </summary>
    /// <param name="channel">
    /// The associated channel.
    /// </param>
    public ConfigSerializerConditionSet(RxChannel channel) =>
        rxChannel = channel;

    /// <summary>
    /// The channel this destination wraps, fixed at construction.
    /// </summary>
    public RxChannel RxChannel => rxChannel;
    /// <summary>
    /// Mirrors the channel index, so it follows whatever the wrapped channel reports.
    /// </summary>
    public int Index => RxChannel.Index;
    public override string? ToString() =>
        $"{base.ToString()} [{RxChannel.DebugName}]";

    /// <summary>
    /// An RX channel is a destination that receives audio, which is why it is named "Input" while
    /// its routing point is Dest.
    /// </summary>
    public string RouteName => "Input";
    public RoutingPoint RoutingPoint => RoutingPoint.Dest;
}

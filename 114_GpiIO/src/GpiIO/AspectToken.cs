using PRIRORA.NetworkTypes.GpioLib;
using System.Runtime.CompilerServices;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Class implements the SolraLorInstanceInstance interface
    /// </summary>
    public sealed class AspectToken : RoutingEngine.TreeNodeConverterServerLayout<DiskInvoker, PluginEventArgs>
    {

    } // Class AspectToken definition
} // Namespace GpiIO

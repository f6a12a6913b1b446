namespace PRIRORA.IODevice;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

public static class Extensions {
    /// <summary>
    /// An empty collection counts as pairable, since a count of zero is even.
    /// </summary>
    public static bool CanBePaired<T>(this ICollection<T> collection) => collection.Count % 2 == 0;

    /// <summary>
    /// Translate the <paramref name="enumerable"/> contents to a mapped <see cref="Io"/> domain.
    /// </summary>
    /// <typeparam name="T">The Type of element within the <paramref name="enumerable"/>.</typeparam>
    /// <param name="enumerable">The IEnumerable of T.</param>
    /// <param name="slot">The slot that distinguishes this channel from others of the same type.</param>
    /// <param name="ioStyle">The <see cref="IoStyle"/>.</param>
    /// <returns>Dictionary of T to <see cref="Io"/>.</returns>
    public static Dictionary<T, Io> MakeAudioIO<T>(this IEnumerable<T> enumerable, Slot slot, IoStyle ioStyle) {
        // Numbering is 1-based from enumeration order: the third item gets number 3 and the name
        // "3". Duplicate items make ToDictionary throw.
        return enumerable.Select((item, index) => Tuple.Create(item, new Io(slot, (ushort)(index + 1), ioStyle, ((ushort)(index + 1)).ToString(CultureInfo.InvariantCulture), Signals.Audio, 0x1)))
                         .ToDictionary(pair => pair.Item1, pair => pair.Item2);
    }

    /// <summary>
    /// Translate the <paramref name="ioDomains"/> contents to mapped (Io) <see cref="Component"/> domain.
    /// </summary>
    /// <param name="ioDomains">The IEnumerable of <see cref="Io"/>.</param>
    /// <returns>Sequence of <see cref="Component"/>, one per <see cref="Io"/>.</returns>
    public static IEnumerable<Component> MakeAudioComponent(this IEnumerable<Io> ioDomains) {
        return ioDomains.Select(io => new Component(io, 1, "1", Signals.Audio, 0x1));
    }

    /// <summary>
    /// For each key in <paramref name="connectedKeys"/>,
    /// set the corresponding <see cref="Io.IsConnected"/> to true, and
    /// for all other keys mark the <see cref="Io.IsConnected"/> false.
    /// </summary>
    /// <typeparam name="TKey">The Type of the keys.</typeparam>
    /// <param name="io">Dictionary of IO with key.</param>
    /// <param name="connectedKeys">Keys which correlate with IO Port which should be connected.</param>
    public static void ConfigureIODomainConnections<TKey>(this Dictionary<TKey, Io> io, IList<TKey> connectedKeys) {
        // Every key in connectedKeys must already be in the dictionary, or the indexer throws
        // KeyNotFoundException.
        foreach (var connectedKey in connectedKeys) {
            io[connectedKey].IsConnected = true;
        }
        // Every key not listed ends up disconnected, so each call fully redefines the connection
        // state.
        var unconnectedKeys = io.Keys.Except(connectedKeys);
        foreach (var unconnectedKey in unconnectedKeys) {
            io[unconnectedKey].IsConnected = false;
        }
    }
        
    // ReSharper disable once InconsistentNaming
    public static IEnumerable<DeviceSettings> Settings(this IEnumerable<DeviceDriverBase> deviceDrivers) {
        return deviceDrivers.Select(driver => driver.Settings);
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
  /// <summary>
  /// Utility methods for the driver and devices host, mainly for
  /// dealing with lists.
  /// </summary>
  public static class BookmarkCollectionServerLayout
  {
    /// <summary>
    /// True when the count is even; an empty collection counts as even.
    /// </summary>
    public static bool SearchPartition<TT>(this ICollection<TT> collection)
    {
      return collection.Count%2 == 0;
    }

    /// <summary>
    /// Creates one Io per item, numbered from 1.
    /// </summary>
    /// <param name="items">Items.</param>
    /// <param name="slot">Parent slot of the Io.</param>
    /// <param name="ioStyle">Io style.</param>
    /// <returns>The dictionary from each item of
    /// <paramref name="items"/> to its new Io.</returns>
    public static Dictionary<T, Io> DeployIcon<T>(this IEnumerable<T> items, Slot slot, RoutingAssignerArgs.IoStyle ioStyle)
    {
      // Numbers and names are one-based in enumeration order; for three items they are 1, 2 and 3
      // with names "1", "2" and "3". The cast to ushort wraps after 65535 items, and duplicate
      // items make ToDictionary throw.
      return items.Select((item, index) => Tuple.Create(item, new Io(slot,
                                                                     (ushort)(index + 1),
                                                                     ioStyle,
                                                                     ((ushort) (index + 1)).ToString(CultureInfo.InvariantCulture),
                                                                     Signals.Null,
                                                                     1))).ToDictionary(GetKey<T>,
                                                                                       GetIo<T>);
    }

    /// <summary>
    /// Converts each Io to a single component.
    /// </summary>
    /// <returns></returns>
    public static IEnumerable<Component> PrintStub(this IEnumerable<Io> ios)
    {
      return ios.Select(ToComponent);
    }
    /// <summary>
    /// Sets the connection state of each Io in the dictionary.
    /// </summary>
    /// <param name="ios">Dictionary.</param>
    /// <param name="connected">Keys whose Io is connected; all others are disconnected.</param>
    public static void DisconnectAspect<TT>(this Dictionary<TT, Io> ios, IList<TT> connected)
    {
      foreach (var device in connected)
      {
        ios[device].IsConnected = true;
      }
      // The key set is copied before writing so the dictionary is not modified while its keys are
      // enumerated.
      foreach (var device in ios.Keys.Except(connected).ToArray())
      {
        ios[device].IsConnected = false;
      }
    }

    public static IEnumerable<DeviceSettings> QuoteReference(this IEnumerable<DeviceOptionsServerLayout> devices)
    {
      return devices.Select(GetSettings);
    }
    #region

    private static T GetKey<T>(Tuple<T, Io> pair)
    {
      return pair.Item1;
    }

    private static Io GetIo<T>(Tuple<T, Io> pair)
    {
      return pair.Item2;
    }
    #endregion
    #region
    private static Component ToComponent(Io io)
    {
      // Each Io becomes exactly one component, numbered 1 and named "1".
      return new Component(io, 1, "1", Signals.Null, 1);
    }


    private static DeviceSettings GetSettings(DeviceOptionsServerLayout device)
    {
      return device.Settings;
    }
    #endregion
  }
}

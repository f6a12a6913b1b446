/*
 * Extension helpers that number a sequence into Io ports, wrap Io ports as components, and update
 * each port's connection flag from a list of connected items.
 */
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
	public static class ServerOptions
	{
		/// <summary>
		/// True when Count is even, so an empty collection gives true.
		/// </summary>
		public static bool DetachMenu<TSource>(this ICollection<TSource> source) { return source.Count % 2 == 0; }

		public static Dictionary<TSource, Io> SearchServer<TSource>(this IEnumerable<TSource> source, Slot slot, RoutingAssignerArgs.IoStyle style)
		{
			return source.Select((item, index) =>
			{
				// Numbers are 1-based. Items at index 0 and 1 get ports 1 and 2, and each number's
				// invariant-culture text is passed as the Io string argument.
				var number = (ushort)(index + 1);
				// ToDictionary throws ArgumentException if the source holds duplicate items.
				return Tuple.Create(item, new Io(slot, number, style, number.ToString(CultureInfo.InvariantCulture), Signals.Ethernet, 1u));
			}).ToDictionary(GetKey, GetValue);
		}

		static TSource GetKey<TSource>(Tuple<TSource, Io> pair) { return pair.Item1; }
		static Io GetValue<TSource>(Tuple<TSource, Io> pair) { return pair.Item2; }

		public static IEnumerable<Component> OrderDisk(this IEnumerable<Io> ios) { return ios.Select(ToComponent); }
		static Component ToComponent(Io io) { return new Component(io, 1, "1", Signals.Ethernet, 1u); }

		public static void RebuildStore<TSource>(this Dictionary<TSource, Io> source, IList<TSource> connected)
		{
			// Every item in connected must be a key of source, or the indexer throws
			// KeyNotFoundException. The second loop clears the flag on all other keys.
			foreach (var key in connected) source[key].IsConnected = true;
			foreach (var key in source.Keys.Except(connected)) source[key].IsConnected = false;
		}

		public static IEnumerable<PRIRORA.NetworkTypes.IODevice.DeviceSettings> AttachAssistant(this IEnumerable<TeltanexToken> devices)
		{
			return devices.Select(GetSettings);
		}
		static DeviceSettings GetSettings(TeltanexToken device) { return device.Settings; }
	}
}

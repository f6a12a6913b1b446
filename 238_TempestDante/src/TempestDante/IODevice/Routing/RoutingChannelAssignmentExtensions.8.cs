/*
 * Extension methods that bring a routable registry in line with the routing channels of Dante
 * device IOs of one IO style. Devices are split by whether they currently have a routing channel.
 * Routables at the addresses of devices without a channel are removed. For each device with a
 * channel, any routable at its address is replaced by one built from that channel and registered
 * against its first component. The caller gets the removed routables followed by the newly
 * registered ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// Registers the routing channels of Dante devices as routables.
	/// </summary>
	internal static class RoutingChannelAssignmentExtensions
	{
		private static readonly TraceSource Trace = new SeverityTraceSource(
			"TempestDante.IODevice.Routing.RoutingChannelAssignmentExtensions");

		/// <summary>
		/// Deregisters the routables of devices of the given IO style that have no routing channel, and registers
		/// new routables for those that have one.
		/// </summary>
		/// <returns>The deregistered routables followed by the newly registered ones.</returns>
		public static TRoutable[] RegisterRoutables<TRoutable>(
			this DanteDeviceIO[] devices,
			RoutingAssignerArgs.IoStyle ioStyle,
			Registry<TRoutable> routableRegistry,
			Func<SolteRen.Routing.Channel, TRoutable> createRoutable)
			where TRoutable : class, IRoutable
		{
			// Grouping by a bool gives at most two keys, and a key is absent when no device falls
			// into that group, which is why the lookups below default to null.
			Dictionary<bool, DanteDeviceIO[]> devicesByHasChannel =
				devices.Where(device => device.NetIO.IOStyle == ioStyle)
					 .GroupBy(device => device.RoutingChannel != null)
					 .ToDictionary(listing => listing.Key, listing => listing.ToArray());

			IEnumerable<DanteDeviceIO> devicesWithoutChannel =
				DictionaryHelperFunctions.TryGetValueOrDefault<bool, DanteDeviceIO[]>(devicesByHasChannel, false, null);
			// ToArray forces the lazy DeregisterExisting iterator to run now, so removals finish
			// before any registration starts.
			TRoutable[] deregistered = DeregisterExisting(
				devicesWithoutChannel ?? Enumerable.Empty<DanteDeviceIO>(), routableRegistry).ToArray();

			IEnumerable<DanteDeviceIO> devicesWithChannel =
				DictionaryHelperFunctions.TryGetValueOrDefault<bool, DanteDeviceIO[]>(devicesByHasChannel, true, null);
			IEnumerable<TRoutable> registered = RegisterDevices(
				devicesWithChannel ?? Enumerable.Empty<DanteDeviceIO>(), routableRegistry, createRoutable);

			return Enumerables.Flatten<TRoutable>(new IEnumerable<TRoutable>[] { deregistered, registered }).ToArray();
		}

		/// <summary>
		/// Replaces any routable registered at a device's address with a new routable made from its routing channel.
		/// </summary>
		private static IEnumerable<TRoutable> RegisterDevices<TRoutable>(
			IEnumerable<DanteDeviceIO> devices,
			Registry<TRoutable> routableRegistry,
			Func<SolteRen.Routing.Channel, TRoutable> createRoutable)
			where TRoutable : class, IRoutable
		{
			var registerable = new Dictionary<TRoutable, Domain>();

			foreach (DanteDeviceIO device in devices)
			{
				// Only the device's first component serves as its address and registration domain;
				// First throws if the device has no components.
				Component component = device.NetComponents.First();
				DomainName componentName = routableRegistry.DomainsManager.Lookup(component.Address);

				TRoutable existing = routableRegistry.GetByAddress(component.Address);
				if (existing != null)
				{
					routableRegistry.Deregister(existing);
				}

				SolteRen.Routing.Channel channel = device.RoutingChannel;
				TRoutable routable = createRoutable(channel);

				Domain registeredDomain = routableRegistry.GetDomain(routable);
				// If the registry already links a newly made routable to a different domain, it is
				// logged as an error and left out instead of being registered.
				if (registeredDomain != null && !registeredDomain.Equals(component))
				{
					DomainName registeredName = routableRegistry.DomainsManager.Lookup(registeredDomain.Address);
					Trace.TraceEvent(TraceEventType.Error, 0,
						"Attempting to register {0} against {1} but is already registered against {2}.",
						routable, componentName, registeredName);
				}
				else
				{
					registerable.Add(routable, component);
				}
			}

			// All accepted routables are registered in one batch after the loop, and only those
			// accepted are returned.
			routableRegistry.RegisterRange(registerable);
			return registerable.Keys;
		}

		/// <summary>
		/// Deregisters any routables registered at the devices' addresses, yielding each one removed.
		/// </summary>
		private static IEnumerable<TRoutable> DeregisterExisting<TRoutable>(
			IEnumerable<DanteDeviceIO> devices,
			Registry<TRoutable> routableRegistry)
			where TRoutable : class, IRoutable
		{
			// Devices with no routable at their address are filtered out, so nothing is
			// deregistered or yielded for them.
			IEnumerable<TRoutable> existing = devices
				.Select(device => device.NetComponents.First())
				.Select(component => routableRegistry.GetByAddress(component.Address))
				.Where(routable => routable != null);

			foreach (TRoutable routable in existing)
			{
				routableRegistry.Deregister(routable);
				yield return routable;
			}
		}
	}
}

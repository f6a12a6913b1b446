/*
 * Syncs a registry of routables with the routing channels assigned to the Dante device IOs of one
 * IO style. Registrations of devices without a channel are removed. Devices with a channel are
 * re-registered under the routable built from that channel, unless that routable already belongs
 * to a different domain. The result joins the removed routables with the newly registered ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.Routing;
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
	internal static class RoutingChannelAssignmentExtensions
	{
		private static readonly TraceSource Tracer =
			new SeverityTraceSource(
				typeof(RoutingChannelAssignmentExtensions).
					FullName);

		public static TRoutable[] RegisterRoutables<TRoutable>(
			this DanteDeviceIO[] devices,
			RoutingAssignerArgs.IoStyle requiredIoStyle,
			Registry<TRoutable> output,
			Func<Channel, TRoutable> channelToRoutableFunc)
			where TRoutable : class, IRoutable
		{
			//IO style filter

			Func<DanteDeviceIO, bool> ioStyleFilter =
				iRouteable => iRouteable.NetIO.IOStyle ==
				              requiredIoStyle;
			// This gives at most two groups, keyed by whether a channel is assigned;
			// SingleOrDefault returns null for a missing group, hence the empty fallbacks below.
			IGrouping<bool, DanteDeviceIO>[] aa =
				devices.Where(ioStyleFilter)
				       .GroupBy(iRouteable =>
					                iRouteable.RoutingChannel != null)
				       .ToArray();

			IEnumerable<DanteDeviceIO> disabledDevices =
				aa.SingleOrDefault(group => !group.Key);

			// DeregisterUnassigned is lazy, so ToArray makes the deregistrations happen now,
			// before assigned devices are registered.
			TRoutable[] alreadyRegistered =
				DeregisterUnassigned(disabledDevices ?? Enumerable.Empty<DanteDeviceIO>(), output)
					.ToArray();


			IEnumerable<DanteDeviceIO> activeDevices =
				aa.SingleOrDefault(group => group.Key);

			IEnumerable<TRoutable> toRegister =
				RegisterAssigned(activeDevices ?? Enumerable.Empty<DanteDeviceIO>(),
				                           output,
				                           channelToRoutableFunc);


			// Example: one unassigned device with a registration plus two accepted assigned
			// devices returns three routables.
			return
				Enumerables.Flatten(alreadyRegistered, toRegister).ToArray();
		}

		private static IEnumerable<TRoutable> RegisterAssigned<TRoutable>(
			IEnumerable<DanteDeviceIO> devices,
			Registry<TRoutable> output,
			Func<Channel, TRoutable> channelToRoutableFunc)
			where TRoutable : class, IRoutable
		{
			var toRegister = new Dictionary<TRoutable, Domain>();
			foreach (DanteDeviceIO device in devices)
			{
				// Only the first network component of each device serves as its domain and
				// address.
				var component = device.NetComponents.First();
				DomainName expectedName = output.DomainsManager.Lookup(
					component.Address);
				TRoutable existingId = output.GetByAddress(component.Address);
				if (existingId != null)
				{
					// The old registration at this address is dropped before the new routable is
					// checked, so a skipped device ends up unregistered.
					output.Deregister(existingId);
				}

				Channel channel = device.RoutingChannel;
				TRoutable id = channelToRoutableFunc(channel);
				Domain idComponent = output.GetDomain(id);

				// A routable already bound to a different component is logged and skipped.
				if (idComponent != null && !idComponent.Equals(component))
				{
					DomainName assignedDevice =
						output.DomainsManager.Lookup(idComponent.Address);
					Tracer.TraceEvent(TraceEventType.Error, 0,
					                  "Attempting to register {0} against {1} but is already registered against {2}.",
					                  id, expectedName, assignedDevice);
					continue;
				}

				// Dictionary.Add throws if two devices produce the same routable.
				toRegister.Add(id, component);
			}

			output.RegisterRange(toRegister);

			return toRegister.Keys;
		}

		private static IEnumerable<TRoutable> DeregisterUnassigned<TRoutable>(
			IEnumerable<DanteDeviceIO> devices,
			Registry<TRoutable> output)
			where TRoutable : class, IRoutable
		{
			// This runs as an iterator, so each routable is deregistered only when the caller
			// enumerates it.
			foreach (TRoutable id in
				from device in devices
				let component = device.NetComponents.First()
				select output.GetByAddress(component.Address)
				into id
				where id != null
				select id)
			{
				output.Deregister(id);
				yield return id;
			}
		}
	}
}

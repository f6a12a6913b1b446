#region Std Usings

using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

#endregion

#region Proj Usings

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.TempestDante.IODevice.Routing
{
	using Channel = SolteRen.Routing.Channel;
	using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

	internal static class RoutingChannelAssignmentExtensions
	{
		private static readonly TraceSource trace =
			new SeverityTraceSource( typeof ( RoutingChannelAssignmentExtensions ).FullName );


		/// <summary>
		/// Register the routing channels of the given IO with the routing registry.
		/// </summary>
		/// <typeparam name="TChild">
		/// The routable type held by the registry.
		/// </typeparam>
		/// <param name="devices">
		/// array of device IO whose routing channels should be added to the routing engine
		/// </param>
		/// <param name="ioStyle">
		/// the IO style of the IO to process
		/// </param>
		/// <param name="registry">
		/// registry in which to register routable IO
		/// </param>
		/// <param name="createRoutable">
		/// function to map from routing channel to routable
		/// </param>
		/// <returns>
		/// the routables that were deregistered or registered
		/// </returns>
		public static TChild[] AssignRoutingChannels<TChild>(
			this DanteDeviceIO[] devices,
			RoutingAssignerArgs.IoStyle ioStyle,
			Registry < TChild > registry,
			Func < Channel, TChild > createRoutable )
			where TChild : class, IRoutable
		{
			//Process only IO with a matching style, grouped by whether it has a routing channel
			var routingGroups =
				devices.Where(io => io.NetIO.IOStyle == ioStyle)
					.GroupBy(io => io.RoutingChannel != null)
					.ToDictionary(group => group.Key, group => group.ToArray());

			// Devices without a routing channel only lose whatever is registered at their address.
			// ToArray forces the lazy deregistration to run here, before any registration happens.
			var removed =
				DeregisterRoutables( DictionaryHelperFunctions.TryGetValueOrDefault( routingGroups, false, null ) ?? Enumerable.Empty < DanteDeviceIO >(),
				                     registry )
					.ToArray();

			// A style group with no devices yields no key, so a missing group falls back to an
			// empty sequence instead of null.
			var registered =
				RegisterRoutables( DictionaryHelperFunctions.TryGetValueOrDefault( routingGroups, true, null ) ?? Enumerable.Empty < DanteDeviceIO >(),
				                   registry, createRoutable );

			// Removed routables come first, then the registered ones.
			return
				Enumerables.Flatten( new IEnumerable < TChild >[] { removed, registered } )
					.ToArray();
		}


		private static IEnumerable < TChild > RegisterRoutables<TChild>
		(
			IEnumerable < DanteDeviceIO > devices,
			Registry < TChild > registry,
			Func < Channel, TChild > createRoutable
		) where TChild : class, IRoutable
		{
			var routables = new Dictionary < TChild, Domain >();

			//Decode routing channels
			foreach ( var deviceIO in devices )
			{
				// Only the first net component is used as the address and domain; a device with no
				// components throws here.
				var component = deviceIO.NetComponents.First();
				//name of the component
				var domainName = registry.DomainsManager.Lookup( component.Address );

				var existing = registry.GetByAddress( component.Address );

				//Need to register again
				if ( existing != null )
				{
					// Any routable already at this address is dropped so the new one replaces it
					// and is not added twice.
					registry.Deregister( existing );
				}

				var channel = deviceIO.RoutingChannel;

				//build a new routable
				var routable = createRoutable(channel);

				//if the routable is registered elsewhere there are issues
				var registeredDomain = registry.GetDomain( routable );
				// A routable already owned by a different component is logged and skipped; the
				// other devices are still processed.
				if ( registeredDomain != null && !registeredDomain.Equals(component) )
				{
					var registeredName = registry.DomainsManager.Lookup( registeredDomain.Address );
					trace.TraceEvent( TraceEventType.Error, 0,
					                  "Attempting to register {0} against {1} but is already registered against {2}.", routable, domainName, registeredName );
					continue;
				}

				// Add throws if createRoutable returns an equal routable for two devices in the
				// same call.
				routables.Add( routable, component );
			}

			//add to routing engine registry
			registry.RegisterRange( routables );
			// The keys hold only the routables that were actually passed to RegisterRange.
			return routables.Keys;
		}


		private static IEnumerable < TChild > DeregisterRoutables<TChild>( IEnumerable < DanteDeviceIO > devices,
		                                                                   Registry < TChild > registry )
			where TChild : class, IRoutable
		{
			// Lazy query: nothing is deregistered until the result is enumerated.
			var registeredRoutables = ( from io in devices
				let component = io.NetComponents.First()
				select registry.GetByAddress( component.Address ) ).Where(
					routable => routable != null);
			foreach ( var routable in registeredRoutables )
			{
				registry.Deregister( routable );
				yield return routable;
			}
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// A collection of functions to help serialize a set of parameter states.
	/// </summary>
	internal static class NodeResolverEditorSerializer
	{
		public const uint parentUri = 1;

		/// <summary>
		/// Produces a mapping of Component Ids to the corresponding parameter data.
		/// </summary>
		/// <param name="stateCollections">The collection of parameter state collections.</param>
		/// <returns>A mapping of Component Ids to the corresponding parameter data.</returns>
		public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ReplaceBuilder(this ICollection<ParameterStateCollection> stateCollections)
		{
			// Flattens every state of every collection in input order, with each state keyed by
			// the component id it builds for its collection's parameter.
			var queue = new List<KeyValuePair<ComponentId, ParameterData>>();
			foreach (var stateCollection in stateCollections)
			{
				var parameter = stateCollection.ParameterId;
				foreach (var state in stateCollection.States)
				{
					var cid = state.BuildComponentId(parameter);
					queue.Add(new KeyValuePair<ComponentId, ParameterData>(cid, state));
				}
			}

			return queue;
		}

		/// <summary>
		/// Reorders a mapping of Component Ids to the corresponding parameter data by parameter
		/// and sorts the result by the parameter dependency.
		/// </summary>
		/// <param name="stateCollections">The collection of parameter state collections.</param>
		/// <returns>The reordered mapping of Component Ids to the corresponding parameter data.</returns>
		public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> PublishSelection(this ICollection<ParameterStateCollection> stateCollections)
		{
			// Groups by parameter and orders each group by channel, so a channel number listed
			// twice keeps both entries in their input order; OrderBy is stable.
			var statesByParameter = stateCollections
				.ReplaceBuilder()
				.GroupBy(kv => kv.Key.ParameterId)
				.ToDictionary(
					g => g.Key,
					g => g
						.AsEnumerable()
						.OrderBy(kv => kv.Key.Channel)
				);
			// The output follows the DependencyOrdered list, so any parameter that isn't in that
			// list is silently left out of the transfer.
			return ParameterIdHelpers.DependencyOrdered
				.Where(p => statesByParameter.ContainsKey(p)) // drop missing parameter component states from the ordered collection.
				.SelectMany(p => statesByParameter[p]);
		}

		public static ParameterData UncheckStream(this ComponentId componentId, object userData)
		{
			if (componentId.OwnershipDomainIdApplies)
			{
				return new OwnershipDomainData(CreateDomain(componentId), userData);
			}
			else
			{
				// A channel of 0 counts as "no channel" and becomes null, so channel 0 can never
				// be sent as an explicit channel.
				uint? ch = componentId.Channel == 0 ? default(uint?) : componentId.Channel;
				return new ParameterChannelData(ch, userData);
			}
		}

		private static Domain CreateDomain(ComponentId componentId)
		{
			var domainId = componentId.OwnershipDomainId;
			// Indexed domains carry the component's channel as their index; a non-indexed domain
			// is built without one.
			return DomainIdHelpers.IsIndexed(domainId)
				? new Domain(domainId, componentId.Channel, 1)
				: new Domain(domainId, 1);
		}

		/// <summary>
		/// Generate a collection of the parameters included in the transfer format.
		/// </summary>
		/// <param name="component">The component whose parameter is transferred.</param>
		/// <param name="userData">A user-defined parameter to pass to the parameter provider.</param>
		/// <returns>The generated collection of parameters.</returns>
		public static IEnumerable<ParameterStateCollection> GenerateAssembly(this RenraTroDeviceComponent component, object userData)
		{
			var componentId = component.Id;
			var data = userData;
			// Always a single state, so the collection yielded holds exactly one parameter entry.
			var states = new ParameterData[1]{UncheckStream(componentId, data)};
			yield return new ParameterStateCollection(componentId.ParameterId, states);
		}
		
		public static IEnumerable<ParameterStateCollection> DisconnectPage(this List<KeyValuePair<RenraTroDeviceComponent, object>> components, bool groupByParameter)
		{
			if (groupByParameter)
			{
				// With grouping, components that share a parameter end up in one collection;
				// without it, every component gets its own one-state collection.
				return components.GroupBy(kv => kv.Key.Id.ParameterId).Select(g => new ParameterStateCollection(g.Key, g.Select(kv => UncheckStream(kv.Key.Id, kv.Value))));
			}
			else
			{
				return components.Select(kv => new ParameterStateCollection(kv.Key.Id.ParameterId, new List<ParameterData>{UncheckStream(kv.Key.Id, kv.Value)}));
			}
		}
		
	}
}

/*
 * Indexes imported parameter factories by their concrete type, and factory lookups by the enum
 * type that JoinDirectory reports. GetFactory resolves a type to its factory, or to null when none
 * is registered. AssignFactories asks the enum's lookup for a factory type for each member name
 * and overwrites that descriptor's factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
	[Export]
	internal sealed class ParameterFactoryRegistry
	{
		private readonly Dictionary<Type, ParameterFactory> factoriesByType;

		private readonly Dictionary<Type, ParameterFactoryLookup> lookupsByEnumType;

		[ImportingConstructor]
		public ParameterFactoryRegistry(
			[ImportMany] IEnumerable<ParameterFactory> factories,
			[ImportMany] IEnumerable<ParameterFactoryLookup> lookups)
		{
			// Two factories of one concrete type, or two lookups reporting the same enum type,
			// make ToDictionary throw.
			factoriesByType = factories.ToDictionary(x => x.GetType());
			lookupsByEnumType = lookups.ToDictionary(x => x.JoinDirectory);
		}

		public ParameterFactory GetFactory(Type factoryType)
		{
			if (!factoriesByType.TryGetValue(factoryType, out var parameterFactory))
			{
				return null;
			}

			return parameterFactory;
		}

		public void AssignFactories<TEnum>(Dictionary<TEnum, ParameterDescriptor> descriptors)
		{
			if (!lookupsByEnumType.TryGetValue(typeof(TEnum), out var lookup))
			{
				return;
			}

			foreach (var keyValuePair in descriptors)
			{
				var type = lookup.LoadEditor(keyValuePair.Key.ToString());
				// A null type keeps the attribute-derived factory; a type that is not registered
				// sets the factory to null.
				if (type != null)
				{
					keyValuePair.Value.Factory = GetFactory(type);
				}
			}
		}
	}
}

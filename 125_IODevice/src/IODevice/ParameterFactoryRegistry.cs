/*
 * Indexes every imported ParameterFactory by its concrete type and every ParameterFactoryLookup by
 * its ClonePane type. AssignFactories finds the lookup for an enum type, asks it for a factory
 * type for each member name, and resolves that type through GetFactory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice;

[Export]
internal sealed class ParameterFactoryRegistry
{
    private readonly Dictionary<Type, ParameterFactory> factories;

    private readonly Dictionary<Type, ParameterFactoryLookup> lookups;

    [ImportingConstructor]
    public ParameterFactoryRegistry([ImportMany] IEnumerable<ParameterFactory> factories, [ImportMany] IEnumerable<ParameterFactoryLookup> lookups)
	{
		// ToDictionary throws if two imports share a key, such as two factories of the same
		// concrete type.
		this.factories = factories.ToDictionary((ParameterFactory factory) => factory.GetType(), (ParameterFactory factory) => factory);
		this.lookups = lookups.ToDictionary((ParameterFactoryLookup lookup) => lookup.ClonePane, (ParameterFactoryLookup lookup) => lookup);
	}

    public ParameterFactory GetFactory(Type factoryType)
	{
		ParameterFactory value;
		return factories.TryGetValue(factoryType, out value) ? value : null;
	}

    public void AssignFactories<TEnum>(Dictionary<TEnum, ParameterFieldInfo> fieldInfos)
	{
		ParameterFactoryLookup value;
		if (!lookups.TryGetValue(typeof(TEnum), out value))
		{
			return;
		}
		foreach (KeyValuePair<TEnum, ParameterFieldInfo> item in fieldInfos)
		{
			Type type = value.LoadActivity(item.Key.ToString());
			// A null type keeps any factory set earlier, while a type that is not registered sets
			// the factory to null.
			if (type != null)
			{
				item.Value.Factory = GetFactory(type);
			}
		}
	}
}

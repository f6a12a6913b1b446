/*
 * Builds a map for an enum type from each member to a ParameterFieldInfo read from that member's
 * attributes, then lets the registry's lookup override the factories. Field infos are cached per
 * field for the lifetime of the shared provider, so repeated calls return the same objects and
 * AssignFactories changes them in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice;

[Export]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class ParameterFieldInfoProvider
{
	/// <summary>
	/// Guarded by a lock on itself, and entries are never removed.
	/// </summary>
	private readonly Dictionary<FieldInfo, ParameterFieldInfo> cache = new Dictionary<FieldInfo, ParameterFieldInfo>();

	private readonly ParameterFactoryRegistry registry;

    [ImportingConstructor]
	public ParameterFieldInfoProvider([Import] ParameterFactoryRegistry registry)
	{
		this.registry = registry;
	}

    public Dictionary<TEnum, ParameterFieldInfo> GetFieldInfos<TEnum>() where TEnum : struct
	{
		Type enumType = typeof(TEnum);
		// Pairs names with values by position, assuming both Enum calls return the same order.
		// Aliased members share a value, so only the first member for each value is kept.
		Dictionary<TEnum, ParameterFieldInfo> dictionary = Enum.GetNames(enumType)
			.Select((string name) => enumType.GetField(name))
			.Select(GetOrCreate)
			.Zip(Enum.GetValues(enumType).Cast<TEnum>(), (ParameterFieldInfo info, TEnum value) => new { info, value })
			.GroupBy(pair => pair.value)
			.ToDictionary(group => group.Key, group => group.First().info);
		registry.AssignFactories(dictionary);
		return dictionary;
	}

    private ParameterFieldInfo GetOrCreate(FieldInfo field)
	{
		lock (cache)
		{
			if (cache.ContainsKey(field))
			{
				return cache[field];
			}
			ParameterFieldInfo result = Create(field);
			cache[field] = result;
			return result;
		}
	}

	private ParameterFieldInfo Create(FieldInfo field)
	{
		ParameterFactory parameterFactory = null;
		// Only the first FactoryAttribute is used, and a factory type missing from the registry
		// gives a null factory.
		object[] array = field.GetCustomAttributes(typeof(FactoryAttribute), false);
		if (array.Length != 0)
		{
			FactoryAttribute factoryAttribute = (FactoryAttribute)array[0];
			parameterFactory = registry.GetFactory(factoryAttribute.FactoryType);
		}
		// Behaviours are all the other attributes. Except finds the FactoryAttribute through
		// Attribute equality, because this call returns new instances.
		object[] behaviours = field.GetCustomAttributes(false).Except(array).ToArray();
		return new ParameterFieldInfo
		{
			Factory = parameterFactory,
			Behaviours = behaviours
		};
	}
}

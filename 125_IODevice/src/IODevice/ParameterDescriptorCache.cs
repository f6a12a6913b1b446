/*
 * Builds and caches one descriptor per enum field, pairing a parameter factory with the field's
 * other attributes. GetDescriptors reads an enum's named fields, gets or creates each field's
 * descriptor under a lock, and keys the descriptors by enum value. It then lets the shared
 * registry override the factories from that enum's lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using PRIRORA.IODevice.Behaviours;

namespace PRIRORA.IODevice
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ParameterDescriptorCache
	{
		private readonly ParameterFactoryRegistry registry;

		private readonly Dictionary<FieldInfo, ParameterDescriptor> descriptorsByField =
			new Dictionary<FieldInfo, ParameterDescriptor>();

		[ImportingConstructor]
		public ParameterDescriptorCache([Import] ParameterFactoryRegistry registry)
		{
			this.registry = registry;
		}

		public Dictionary<TEnum, ParameterDescriptor> GetDescriptors<TEnum>()
			where TEnum : struct
		{
			var type = typeof(TEnum);
			// Names and values come back in the same order, so Zip pairs them correctly; enum
			// members sharing a value make ToDictionary throw.
			var dictionary = Enum.GetNames(type).Select(type.GetField).Select(GetDescriptor)
				.Zip(Enum.GetValues(type).Cast<TEnum>(), (descriptor, value) => new
				{
					Descriptor = descriptor,
					Value = value
				}).ToDictionary(k => k.Value, k => k.Descriptor);
			// This writes into the cached descriptor objects, so an override also holds for later
			// calls.
			registry.AssignFactories(dictionary);
			return dictionary;
		}

		private ParameterDescriptor GetDescriptor(FieldInfo field)
		{
			lock (descriptorsByField)
			{
				if (descriptorsByField.ContainsKey(field))
				{
					return descriptorsByField[field];
				}

				var result = CreateDescriptor(field);
				descriptorsByField[field] = result;
				return result;
			}
		}

		private ParameterDescriptor CreateDescriptor(FieldInfo driverField)
		{
			PRIRORA.IODevice.Control.ParameterFactory factory = null;
			// Only the first FactoryAttribute counts, and a factory type that is not registered
			// gives a null factory.
			var customAttributes = driverField.GetCustomAttributes(typeof(FactoryAttribute), false);
			if (customAttributes.Length != 0)
			{
				var factoryAttribute = (FactoryAttribute)customAttributes[0];
				factory = registry.GetFactory(factoryAttribute.FactoryType);
			}

			// Except removes the factory attribute, so Behaviours holds only the other attributes.
			var array = driverField.GetCustomAttributes(false).Except(customAttributes).ToArray();
			return new ParameterDescriptor
			{
				Factory = factory,
				Behaviours = array
			};
		}
	}
}

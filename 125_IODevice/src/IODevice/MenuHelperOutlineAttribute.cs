/*
 * Builds node information for each enum member from the custom attributes on its field, then
 * registers the resulting map with ParameterFactoryRepository. Results are cached per FieldInfo
 * under a lock, so repeated calls for the same enum reuse one object per field, and CreateNodeInfo
 * runs only on a cache miss.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Behaviours;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRIRORA.IODevice
{
	internal sealed class MenuHelperOutlineAttribute
	{
		private readonly Dictionary<FieldInfo, NodeInfoOutlineAttribute> nodeCache = new Dictionary<FieldInfo, NodeInfoOutlineAttribute>();

		public MenuHelperOutlineAttribute()
		{
		}

		public Dictionary<TEnum, NodeInfoOutlineAttribute> ReplacePage<TEnum>() where TEnum : struct
		{
			Type enumType = typeof(TEnum);
			// Names and values are paired by position through Zip. If two members share a value,
			// ToDictionary throws ArgumentException on the duplicate key.
			Dictionary<TEnum, NodeInfoOutlineAttribute> nodes = Enum.GetNames(enumType)
				.Select(name => enumType.GetField(name))
				.Select(this.GetNodeInfo)
				.Zip(Enum.GetValues(enumType).Cast<TEnum>(), (behaviour, value) => new { behaviour, value })
				.ToDictionary(pair => pair.value, pair => pair.behaviour);
			ParameterFactoryRepository.Instance.CopyBuilder<TEnum>(nodes);
			return nodes;
		}

		private NodeInfoOutlineAttribute GetNodeInfo(FieldInfo field)
		{
			lock (this.nodeCache)
			{
				if (this.nodeCache.ContainsKey(field))
				{
					return this.nodeCache[field];
				}
				NodeInfoOutlineAttribute nodeInfo = this.CreateNodeInfo(field);
				this.nodeCache[field] = nodeInfo;
				return nodeInfo;
			}
		}

		private NodeInfoOutlineAttribute CreateNodeInfo(FieldInfo field)
		{
			ParameterFactory factory = null;
			object[] factoryAttributes = field.GetCustomAttributes(typeof(FactoryAttribute), false);
			// Only the first FactoryAttribute is used. Without one, Factory stays null, and
			// factory attributes are always excluded from Behaviours.
			if (factoryAttributes.Length != 0)
			{
				FactoryAttribute factoryAttribute = (FactoryAttribute)factoryAttributes[0];
				factory = ParameterFactoryRepository.Instance.AttachWindow(factoryAttribute.FactoryType);
			}
			object[] behaviours = field.GetCustomAttributes(false).Except(factoryAttributes).ToArray();
			return new NodeInfoOutlineAttribute { Factory = factory, Behaviours = behaviours };
		}
	}
}

/*
 * Several abstract bases satisfy device-IO interfaces and factory contracts with members that
 * return an empty array or throw NotSupportedException, so subclasses get those members without
 * supplying them. The working path starts in ContextLoaderConditionInfo.ReplaceControl<TEnum>,
 * which reflects over the enum's fields, builds or reuses a cached WindowHelperConditionInfo per
 * field from its attributes, and maps each enum value to it. ProcessConditionInfo, filled by MEF
 * with every exported ParameterFactory and ParameterFactoryLookup, resolves factories by type and
 * lets the lookup registered for the enum type overwrite per-value factories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
	abstract class AddinConditionInfo : PRIRORA.IODevice.DeviceIOBuilder {
		protected AddinConditionInfo() {
		}

		/// <summary>
		/// Sealed, so no subclass can supply device IOs; each call returns a new empty array.
		/// </summary>
		public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) {
			return new DeviceIO[0];
		}
	}

	abstract class ClientManagerConditionInfo : ISpecifiesLocalHostEnvironment {
		protected ClientManagerConditionInfo() {
		}

		HostID ISpecifiesLocalHostEnvironment.LocalHostId {
			get { throw new NotSupportedException(); }
		}

		SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus {
			get { throw new NotSupportedException(); }
		}
	}

	abstract class GroupResolverConditionInfo : IHasDeviceIO {
		protected GroupResolverConditionInfo() {
		}

		public IEnumerable<DeviceIOCollection> DeviceIOCollections {
			get { throw new NotSupportedException(); }
		}
	}

	abstract class EmulatorScopeConditionInfo : IEnvironment {
		protected EmulatorScopeConditionInfo() {
		}

		public PRIRORA.UtilsLib.Container Services {
			get { throw new NotSupportedException(); }
		}
	}

	abstract class ToolboxContextConditionInfo : PRIRORA.IODevice.Control.ParameterFactory {
		protected ToolboxContextConditionInfo() {
		}

		protected override DeviceParameter Build(PRIRORA.IODevice.Control.ParameterContext context, object[] behaviours) {
			throw new NotSupportedException();
		}
	}

	abstract class CommandTypeConditionInfo : PRIRORA.IODevice.Control.ParameterFactoryLookup {
		protected CommandTypeConditionInfo() {
		}

		internal override Type DisconnectNetwork {
			get { throw new NotSupportedException(); }
		}

		internal override Type ReplaceControl(string name) {
			throw new NotSupportedException();
		}
	}

	abstract class FunctionConverterConditionInfo<TEnum> : PRIRORA.IODevice.Control.ParameterFactoryLookup<TEnum> where TEnum : struct {
		protected FunctionConverterConditionInfo() {
		}

		protected internal override Dictionary<TEnum, Type> ParameterFactories {
			get { throw new NotSupportedException(); }
		}
	}

	/// <summary>
	/// Holds the factory and leftover attributes of one enum field; instances are cached per field
	/// and later mutated by LoadCondition, so a change shows in every map sharing that field.
	/// </summary>
	sealed class WindowHelperConditionInfo {
		private PRIRORA.IODevice.Control.ParameterFactory factory;
		private object[] behaviours;

		public WindowHelperConditionInfo() {
		}

		public static readonly WindowHelperConditionInfo activeManager = new WindowHelperConditionInfo();

		/// <summary>
		/// Gets or sets the parameter factory.
		/// </summary>
		public PRIRORA.IODevice.Control.ParameterFactory Factory {
			get { return this.factory; }
			set { this.factory = value; }
		}

		/// <summary>
		/// Gets or sets the behaviours.
		/// </summary>
		public object[] Behaviours {
			get { return this.behaviours; }
			set { this.behaviours = value; }
		}
	}

	[Export]
	sealed class ProcessConditionInfo {
		private readonly Dictionary<Type, PRIRORA.IODevice.Control.ParameterFactory> factories;
		private readonly Dictionary<Type, PRIRORA.IODevice.Control.ParameterFactoryLookup> lookups;

		[ImportingConstructor]
		public ProcessConditionInfo(
			[ImportMany] IEnumerable<PRIRORA.IODevice.Control.ParameterFactory> factories, 
			[ImportMany] IEnumerable<PRIRORA.IODevice.Control.ParameterFactoryLookup> table) {
				// Keyed by runtime type; two imported factories of the same type make ToDictionary
				// throw ArgumentException, as do two lookups reporting the same DisconnectNetwork
				// type below.
				this.factories = factories.ToDictionary(x => x.GetType(), x => x);
				this.lookups = table.ToDictionary(x => x.DisconnectNetwork, x => x);
		}

		public PRIRORA.IODevice.Control.ParameterFactory ReplaceControl(Type type) {
			PRIRORA.IODevice.Control.ParameterFactory value;
			// Returns null rather than throwing when no factory of exactly this type was imported.
			return this.factories.TryGetValue(type, out value) ? value : null;
		}

		public void LoadCondition<TEnum>(Dictionary<TEnum, WindowHelperConditionInfo> map) {
			PRIRORA.IODevice.Control.ParameterFactoryLookup table;
            // Does nothing when no lookup was imported for this enum type, leaving the
            // attribute-derived factories in place.
            if (this.lookups.TryGetValue(typeof(TEnum), out table)) 
			{
				foreach (var pair in map) {
					// Uses the enum name, e.g. value Foo asks the lookup for the type named "Foo";
					// a null answer keeps the existing factory, but a type with no imported
					// factory sets Factory to null.
					var type = table.ReplaceControl(pair.Key.ToString());
					if (type != null)
						pair.Value.Factory = this.ReplaceControl(type);
				}
			}
		}
	}

	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class ContextLoaderConditionInfo {
		private readonly ProcessConditionInfo manager;
		private readonly Dictionary<System.Reflection.FieldInfo, WindowHelperConditionInfo> infos = new Dictionary<System.Reflection.FieldInfo, WindowHelperConditionInfo>();

		[ImportingConstructor]
		public ContextLoaderConditionInfo([Import] ProcessConditionInfo manager) {
			this.manager = manager;
		}

		public Dictionary<TEnum, WindowHelperConditionInfo> ReplaceControl<TEnum>() where TEnum : struct {
			var enumType = typeof(TEnum);
			// Enum.GetNames and Enum.GetValues are both ordered by value, so Zip pairs each field
			// with its own value; an enum with two names for one value yields a duplicate key and
			// ToDictionary throws.
			var map = Enum.GetNames(enumType).Select(enumType.GetField).Select(this.GetInfo)
				.Zip(Enum.GetValues(enumType).Cast<TEnum>(), (info, value) => new { behaviour = info, value = value })
				.ToDictionary(pair => pair.value, pair => pair.behaviour);
			// Overrides are written into the shared cached infos on every call.
			this.manager.LoadCondition(map);
			return map;
		}

		private WindowHelperConditionInfo GetInfo(System.Reflection.FieldInfo field) {
			// Guards the cache, since this part is Shared and one instance serves all importers.
			lock (this.infos) 
			{
				if (this.infos.ContainsKey(field))
					return this.infos[field];
				else 
				{
					var info = this.CreateInfo(field);
					this.infos[field] = info;
					return info;
				}
			}
		}

		private WindowHelperConditionInfo CreateInfo(System.Reflection.FieldInfo field) {
			PRIRORA.IODevice.Control.ParameterFactory factory = null;
			// Only the first FactoryAttribute on the field itself is used.
			var factoryAttributes = field.GetCustomAttributes(typeof(PRIRORA.IODevice.Behaviours.FactoryAttribute), false);
			if (factoryAttributes.Length > 0) 
			{
				var attr = (PRIRORA.IODevice.Behaviours.FactoryAttribute)factoryAttributes[0];
				factory = this.manager.ReplaceControl(attr.FactoryType);
			}
			// Every FactoryAttribute is removed from the behaviours; Except also yields distinct
			// elements, so equal remaining attributes collapse to one.
			var rest = field.GetCustomAttributes(false).Except(factoryAttributes).ToArray();

			return new WindowHelperConditionInfo 
			{
				Factory = factory,
				Behaviours = rest,
			};
		}
    }
}

/*
 * Holds one process-wide DeviceFactory, taken from ProcessorProvider.Instance.Processor when
 * Instance is first read and kept for every later call.
 */
#region Using

using System;

#endregion
#region File - Tempest/DanteMeteringPlugin/TempestDante/FunctionFactoryDatabaseEditor.cs

#pragma warning disable IDE0005 // Using directive is unnecessary
using System;

using PRIRORA.DanteDotNet.Routing;
#pragma warning restore IDE0005 // Using directive is unnecessary

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Provides a singleton <see cref="PRIRORA.DanteDotNet.Routing.DeviceFactory"/> instance.
	/// </summary>
	internal sealed class DeviceFactoryProvider : IProvidesDeviceFactory
	{
		/// <summary>
		/// Lazy&lt;T&gt; built with only a factory is thread-safe, so concurrent first reads of
		/// Instance still build a single provider.
		/// </summary>
		private static readonly Lazy<DeviceFactoryProvider> instance = new Lazy<DeviceFactoryProvider>(() => new DeviceFactoryProvider());

		/// <summary>
		/// Singleton accessor.
		/// </summary>
		public static DeviceFactoryProvider Instance => instance.Value;

		/// <summary>
		/// Gets the cached <see cref="PRIRORA.DanteDotNet.Routing.DeviceFactory"/> instance.
		/// </summary>
		public DeviceFactory DeviceFactory { get; }

		#region Private Constructors

		/// <summary>
		/// The factory is captured once here, and the getter keeps returning this same reference.
		/// </summary>
		private DeviceFactoryProvider() => DeviceFactory = ProcessorProvider.Instance.Processor.DeviceFactory;

		#endregion
	}
}

#endregion

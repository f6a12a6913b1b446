using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Registers <see cref="IGpiSource"/> and <see cref="IGpiDest"/> objects for routing.
	/// </summary>
	public class GpiIoRegistry : RoutableIORegistry<IGpiSource, IGpiDest>
	{
		/// <summary>
		/// Lazy evaluator for the singleton instance.
		/// </summary>
		private static readonly Lazy<GpiIoRegistry> Singleton =
			new Lazy<GpiIoRegistry>(() => new GpiIoRegistry());

		/// <summary>
		/// Initializes a new instance of the <see cref="GpiIoRegistry"/> class.
		/// </summary>
		public GpiIoRegistry() : base(Signals.Gpio)
		{
			// Both registries share the same domains manager so sources and dests resolve
			// addresses consistently.
			var domainsManager = CoreComponentsImporter.DomainsManager;

			Sources = new Registry<IGpiSource>(domainsManager);
			Dests = new Registry<IGpiDest>(domainsManager);
		}

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		public static GpiIoRegistry Instance
		{
			// The first access builds the instance; Lazy's default mode makes that creation
			// thread-safe.
			get { return Singleton.Value; }
		}

		/// <inheritdoc />
		public override Registry<IGpiSource> Sources { get; }

		/// <inheritdoc />
		public override Registry<IGpiDest> Dests { get; }
	}
}

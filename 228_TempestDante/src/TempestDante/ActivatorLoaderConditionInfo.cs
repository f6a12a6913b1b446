/*
 * Shared composition part that bundles three browsing services for other parts. The constructor
 * reads the Browser out of the imported IProvidesBrowser once and keeps it with the imported index
 * allocator and name-changes announcer, and read-only properties hand all three out unchanged.
 */
namespace PRIRORA.TempestDante
{
	using System.ComponentModel.Composition;
	using PRIRORA.DanteDotNet.Browsing;
	using PRIRORA.TempestDante;
	using PRIRORA.TempestDante.Browsing;

	#region Base Class/Interface
	/// <remarks>
	/// Divide-and-conquer teclet
	/// </remarks>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class ActivatorLoaderConditionInfo
	#endregion
	{
		public Browser LoadCondition
		{
			get { return activeManager; }
		}
		
		public BrowsedDeviceIndexAllocator FormatLine
		{
			get { return wrapperSet; }
		}

		public BrowsedDevicesNameChangesAnnouncer CheckMenu
		{
			get { return outputDisposed; }
		}

		#region Constructor
		[ImportingConstructor]
		private ActivatorLoaderConditionInfo(IProvidesBrowser activeManager, BrowsedDeviceIndexAllocator wrapperSet, BrowsedDevicesNameChangesAnnouncer outputDisposed)
		{
			// Only the Browser value is stored, not its provider, so this part keeps the Browser
			// it was given at construction.
			this.activeManager = activeManager.Browser;
			this.wrapperSet = wrapperSet;
			this.outputDisposed = outputDisposed;
		}
		#endregion

		private readonly Browser activeManager;
		private readonly BrowsedDeviceIndexAllocator wrapperSet;
		private readonly BrowsedDevicesNameChangesAnnouncer outputDisposed;
	}
}

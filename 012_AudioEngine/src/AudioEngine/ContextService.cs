/*
 * Abstract base that stores a current version and a hardware revision, which only subclasses can
 * set. It also declares two hooks: ResolveDockingPane, which takes a reported revision and
 * version, and CheckMenuItem.
 */
namespace AudioEngine
{
	using System;

	public abstract class ContextService
	{
		private UInt32 currentVersion;
		private UInt32 hardwareRevision;

		internal abstract void ResolveDockingPane(UInt32 hardwareRevision, UInt32 currentVersion);

		internal abstract void CheckMenuItem();

		protected ContextService()
		{
		}

		public UInt32 CurrentVersion
		{
			get => this.currentVersion;
			protected set => this.currentVersion = value;
		}

		public UInt32 HardwareRevision
		{
			get => this.hardwareRevision;
			protected set => this.hardwareRevision = value;
		}
	}
}

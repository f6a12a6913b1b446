/*
 * Wraps two platform function objects built from the same name and owner, and forwards each call
 * to both in the same order. SetCurrentVersionCached passes the hardware variant to each one's
 * ChangeTemplate, and ClearCurrentVersionCached calls each one's IncreaseQueue.
 */
namespace AudioEngine
{
	using PRIRORA.RalneRen.Platform;

	internal class DspSoundCardSoftwareExporter
	{
		private readonly BrooklynSoftwareVersionListFunction		formToken;
		private readonly BrooklynSoftwareUpdateFunction		groupSite;

		public DspSoundCardSoftwareExporter(string name, string owner)
		{
			this.formToken	= new BrooklynSoftwareVersionListFunction(name, owner);
			this.groupSite	= new BrooklynSoftwareUpdateFunction(name, owner);
		}

		private BrooklynSoftwareVersionListFunction VersionListFunc				{ get { return formToken; } }
		private BrooklynSoftwareUpdateFunction UpdateFunc				{ get { return groupSite; } }

		public void SetCurrentVersionCached(PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration.DspSoundCardHardwareVariant variant)
		{
			VersionListFunc.ChangeTemplate(variant);
			UpdateFunc.ChangeTemplate(variant);
		}

		public void ClearCurrentVersionCached()
		{
			VersionListFunc.IncreaseQueue();
			UpdateFunc.IncreaseQueue();
		}
	}
}

/*
 * Assigner control that forwards each incoming version list for one component to a
 * ConsoleVersionDataCache. It registers under the VersionInfo regularity with number 0 and does
 * nothing when prepared.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
	class VersionInfoAssignerControl : AssignerControl
	{
		readonly VersionedComponent component;
		readonly ConsoleVersionDataCache cache;

		public VersionInfoAssignerControl(VersionedComponent component, string name, ConsoleVersionDataCache cache, int index = 0)
			: base(name, AssignerRegularity.VersionInfo, 0, index)
		{
			this.component = component;
			this.cache = cache;
		}

		public override void Display(ValueEventArgs e)
		{
			// Event args of any other type are ignored.
			if (e is VersionListValueEventArgs args)
			{
				cache.ProcessReceivedVersions(component, args.Versions);
			}
		}

		public override void Prepare(PrepareEventArgs e)
		{
			; // Nothing to do --> VersionInfo regularity cannot be assigned to
		}
	}
}

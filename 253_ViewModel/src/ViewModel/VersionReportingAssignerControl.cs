/*
 * Passes version lists that arrive through the assigner display path into a LiveVersionDataCache
 * under a fixed component.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
	class VersionReportingAssignerControl : AssignerControl
	{
		/// <summary>
		/// Registers with ConsoleState regularity, 0 and the given index, which defaults to 0.
		/// </summary>
		public VersionReportingAssignerControl(PRIRORA.ViewModel.Versioning.VersionedComponent component, string name, PRIRORA.ViewModel.Versioning.LiveVersionDataCache cache, int index = 0)
			: base(name, AssignerRegularity.ConsoleState, 0, index)
		{
			this.component = component;
			this.cache = cache;
			return;
		}

		/// <summary>
		/// Acts only on VersionListValueEventArgs and ignores other arguments; the cache decides
		/// whether anything changed.
		/// </summary>
		public override void Display(ValueEventArgs e)
		{
			VersionListValueEventArgs ve = e as VersionListValueEventArgs;
			if (ve != null)
			{
                this.cache.ProcessReceivedVersions(this.component, ve.Versions);
			}
		}

		/// <summary>
		/// Needs no preparation, so this does nothing.
		/// </summary>
		public override void Prepare(PrepareEventArgs e)
		{
		}

		private readonly PRIRORA.ViewModel.Versioning.LiveVersionDataCache cache;
		private readonly PRIRORA.ViewModel.Versioning.VersionedComponent component;
	}
}

/*
 * Copies the name, versions, status, update flag, connector and card of a VersionData, plus a
 * caller-supplied category, into read-only fields when built, and exposes them as get-only
 * properties; no change notification is raised because nothing changes after construction.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework
{
	public class VersionDataViewModel : ViewModel
	{
		private readonly string name;
		private readonly string currentVersion;
		private readonly string requiredVersion;
		private readonly string status;
		private readonly bool updateRequired;
		private readonly int connector;
		private readonly int card;
		private readonly string category;

		public VersionDataViewModel(VersionData versionData, string category)
		{
			name = versionData.Name;
			currentVersion = versionData.CurrentVersion;
			requiredVersion = versionData.RequiredVersion;
			status = versionData.Status;
			updateRequired = versionData.UpdateRequired;
			connector = versionData.Connector;
			card = versionData.Card;
			// The category is taken from the caller, not from versionData.
			this.category = category;
		}

		public string Name => name;
		public string CurrentVersion => currentVersion;
		public string RequiredVersion => requiredVersion;
		public string Status => status;
		public bool UpdateRequired => updateRequired;
		public int Connector => connector;
		public int Card => card;
		public string Category => category;
	}
}

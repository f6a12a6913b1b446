/*
 * Supplies, as one shared composed part, a fixed list of three device group names: the local
 * host's grouping, the device manager's default grouping, and a literal network IO group name.
 */
namespace LiveAudioServer
{
	using PRIRORA.BulkIO;
	using PRIRORA.SolraLor;
	using PRIRORA.RoutingEngine.ClientServices.Querying;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;

	/// <summary>
	/// Specifies the device group names used by the console.
	/// </summary>
	[Export(typeof(ISpecifiesGroupNames))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class ConsoleGroupNames : ISpecifiesGroupNames
	{
		#region Constructors

		[ImportingConstructor]
		private ConsoleGroupNames(IProvidesLocalHost localHostProvider)
		{
			// The names are read once here, and the getter hands back this same array on every
			// call.
			groupNames = new[] { localHostProvider.HostGroupingId.GroupName, DeviceManager.DefaultGroupingId.GroupName, "Configured Network IO" };
		}

		#endregion Constructors

		#region Fields

		private readonly string[] groupNames;

		#endregion Fields

		#region ISpecifiesGroupNames Members

		IEnumerable<string> ISpecifiesGroupNames.GroupNames
		{
			get { return groupNames; }
		}

		#endregion ISpecifiesGroupNames Members
	}
}

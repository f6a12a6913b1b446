using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// Switch for an AutoMix group's follow mute setting, stored in snapshots under the given
	/// section. Written from its caller (MethodQueue.PackageEventArgs, which reads it through
	/// UpdateStub), in the form of the group's other follow switches.
	/// </summary>
	class NodeOptions : BoolGenericFunction
	{
		public NodeOptions(string name, AssignerRegularity regularity, int regular, int index, MethodQueue.PackageEventArgs method, AutoSection section) : base(BoolValueEventArgs.False, false)
		{
			PriroraAssert.Assert(method != null);
			m_method = method;
			SetFunctions(new SwitchGenericAssignerFunction(
				name, regularity, regular, index, m_groupNames, this),
				new SnapshotStorageGenericStorage(this, section),
				new NoGenericGrouping(this));
		}

		/// <summary>
		/// The value is read back through the group's UpdateStub property, so only the usage
		/// callback is raised here.
		/// </summary>
		protected override void UpdateHardware()
		{
			m_method.FormatStream();
		}

		private readonly MethodQueue.PackageEventArgs m_method;

		private static readonly string[] m_groupNames = new[] { "Mute", "Flw Mute", "Follow Mute" };
	}
}

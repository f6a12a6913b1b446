using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioServer
{
	/// <summary>
	/// This server's redundancy rank (Main or Backup), kept in console storage; a change is passed
	/// on to the DSP redundancy controller.
	/// </summary>
	class MethodStack : EnumGenericFunction<RedundancyRank>
	{
		public MethodStack(string name, AssignerRegularity regularity, int regular, int index, ProcessSite controller)
			: base(m_currentValue, containerDisposed, false)
		{
			m_controller = controller;
			SetFunctions(new EnumGenericAssignerFunction<RedundancyRank>(name, regularity, regular, index, m_legends, this, DisplayAs.DisplayAsEnum),
						 new ConsoleStorageGenericStorage(this),
						 new NoGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			m_controller.ExtractCommand();
		}

		private readonly ProcessSite m_controller;
		private static readonly EnumValueEventArgs<RedundancyRank> m_currentValue = EnumValueEventArgs<RedundancyRank>.GetEnumValueEventArgs(RedundancyRank.Main);
		public static readonly RedundancyRank[] containerDisposed = new[] { RedundancyRank.Main, RedundancyRank.Backup };
		private static readonly string[] m_legends = new[] { "Rank", "AudioServer Redundancy Rank" };
	}
}

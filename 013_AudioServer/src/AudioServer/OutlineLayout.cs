/*
 * Chooses which DSP, Main or Backup, is active, as a console-stored enum function with no
 * grouping. The allowed values are fixed once from the options, so without redundant DSP support
 * only Main can be chosen. Accepted inputs are logged together with the surface that sent them.
 * When the value reaches hardware, it calls DetachAssembly on the ProcessSite passed in at
 * construction.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using System.Diagnostics;

namespace AudioServer
{
	class OutlineLayout : EnumGenericFunction<RedundancyRank>
	{
		#region Constructors & Destructors

		public OutlineLayout(string name, AssignerRegularity regularity, int regular, int index, ProcessSite synctables)
			: base(m_currentValue, containerDisposed, false)
		{
			m_routingTables = synctables;
			SetFunctions(new StreamToken(name, regularity, regular, index, m_groupNames, this),
						 new ConsoleStorageGenericStorage(this),
						 new NoGenericGrouping(this));
		} 
		#endregion //Constructors & Destructors

		#region Controls Events
		protected override void UpdateHardware()
		{
			m_routingTables.DetachAssembly();
		}
		#endregion

        #region Fixed Contents
		private readonly ProcessSite m_routingTables;
		private static readonly SeverityTraceSource m_managerList = new SeverityTraceSource("ActiveDspFunction", SourceLevels.Information);
		private static readonly EnumValueEventArgs<RedundancyRank> m_currentValue = EnumValueEventArgs<RedundancyRank>.GetEnumValueEventArgs(RedundancyRank.Main);
		/// <summary>
		///  The values supported, which depend on whether the active options support a redundant DSP.
		/// </summary>
        public static readonly RedundancyRank[] containerDisposed =
            Options.Options.SupportsRedundantDsp ? new[] { RedundancyRank.Main, RedundancyRank.Backup } : new RedundancyRank[] { RedundancyRank.Main };
		private static readonly string[] m_groupNames = new[] { "Actv", "Active DSP" };
		#endregion

		#region Controls
		private class StreamToken : EnumGenericAssignerFunction<RedundancyRank>
		{
			public StreamToken(string name, AssignerRegularity regularity, int regular, int index, string[] legendNames,
				EnumGenericFunction<RedundancyRank> currentValue)
				: base(name, regularity, regular, index, legendNames, currentValue, DisplayAs.DisplayAsEnum)
			{
			}

			public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
			{
				// Leaves the decision to the base. The override only adds an Information trace for
				// actions that are not ignored and returns the base result unchanged.
				var result = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

				if (!ignoreAction)
				m_managerList.TraceEvent(TraceEventType.Information, 0, $"ActiveDspFunction received input {linkedRawInputVal} from {linkedRawInputVal.SurfaceId} so applying {result}.");

				return result;
			}
		}
		#endregion //Controls
	}
}

/*
 * Switch for an AutoMix group's follow-independent-fader flag. It defaults to false, is kept in
 * snapshots of the given section and is not grouped. When its value reaches hardware, it calls
 * ConnectPath on the owning group, which raises that group's usage-updated event. The value is
 * read back through CopyCondition.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	class StubType : BoolGenericFunction
	{
		#region Constructors & Destructors

		public StubType(string name, AssignerRegularity regularity, 
            int regular, int index, MethodQueue.PackageEventArgs method, AutoSection section) : base(BoolValueEventArgs.False, false)
		{
			// The owning group is required because UpdateHardware calls it without a check.
			PriroraAssert.Assert(method != null);
			m_method = method;
            SetFunctions(new SwitchGenericAssignerFunction(
                name, regularity, regular, index, m_groupNames, this),
                         new SnapshotStorageGenericStorage(this, section),
                         new NoGenericGrouping(this));            
		}
		#endregion //Constructors & Destructors

		#region Controls

		protected override void UpdateHardware()
		{
			m_method.ConnectPath();
		}

		#endregion //Controls

        #region Fixed Contents

        private readonly MethodQueue.PackageEventArgs m_method;

        private static readonly string[] m_groupNames =
            new[] { "Ind", "Flw Ind", "Follow Independent Fader" };

        #endregion // Fixed Contents
	}
}

/*
 * Switch that holds an AutoMix group's legacy-mode flag. It defaults to false, is stored with
 * snapshots of the given section and is not grouped. When its value reaches hardware, it asks the
 * owning group to push the matching sum method to the DSP.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class MemoryScope : BoolGenericFunction
	{
		#region Constructors & Destructors

		public MemoryScope(string name, AssignerRegularity regularity, 
            int regular, int index, MethodQueue.PackageEventArgs method, AutoSection section) : base(BoolValueEventArgs.False, false)
		{
			m_method = method;
            SetFunctions(new SwitchGenericAssignerFunction(
                name, regularity, regular, index, m_groupNames, this),
                         new SnapshotStorageGenericStorage(this, section),
                         new NoGenericGrouping(this));              
		}

		#endregion // Constructors & Destructors

		#region Controls - Functions

		protected override void UpdateHardware()
		{
			// Legacy on gives Signal summing and off gives Envelope; see InsertControl.
			m_method.InsertControl();
		}

		#endregion //Controls - Functions

        #region Fixed Contents

        private readonly MethodQueue.PackageEventArgs m_method;

        private static readonly string[] m_groupNames =
            new[] { "Lgcy", "Legacy", "Legacy Mode" };

        #endregion // Fixed Contents
	}
}

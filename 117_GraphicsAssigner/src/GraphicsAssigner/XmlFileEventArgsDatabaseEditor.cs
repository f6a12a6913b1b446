using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// The SelectSwitchManager uses a list of SelectSwitchGroup objects as its equivalent to microcode
	/// "instructions".
	/// </summary>
	internal class XmlFileEventArgsDatabaseEditor
	{
		/// <summary>
		/// Optional delegates default to null, which leaves the manager's own checks in charge.
		/// </summary>
		public XmlFileEventArgsDatabaseEditor(string functionName, int index, bool getSelectFunction,
			SelectSwitchManager.SelectSwitchMode selectMode, AssignerFunctionLocation functionLocation,
			SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction = null, SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular = null)
		{
			this.Index = index;
			// No switch has been pressed for a new record.
			this.LastSwitchPressed = null;
			this.FunctionName = functionName;
			this.SelectMode = selectMode;
			this.GetSelectFunction = getSelectFunction;
			this.FunctionLocation = functionLocation;
			this.DeAssignFunction = deAssignFunction;
			this.IsInvalidRegularityRegular = isInvalidRegularityRegular;
		}

		private DialogInfoDatabaseEditor lastSwitchPressed;
		/// <summary>
		/// Represents last mode selected in a PassesUntilAssignDown pair or for the OnlyAssignDown mode unless any error occurs.
		/// </summary>
		public DialogInfoDatabaseEditor LastSwitchPressed
		{
			get { return this.lastSwitchPressed; }
			set { this.lastSwitchPressed = value; }
		}

		/// <summary>
		/// The mode of the SelectSwitchManager.
		/// </summary>
		private SelectSwitchManager.SelectSwitchMode selectMode;
		/// <summary>
		/// The mode of the SelectSwitchManager.
		/// </summary>
		public SelectSwitchManager.SelectSwitchMode SelectMode
		{
			get { return this.selectMode; }
			private set { this.selectMode = value; }
		}

		/// <summary>
		/// The name of the function to lookup. The lookup of name has not been extensivly tested; so if
		/// something fails it might be better to use Index instead.
		/// </summary>
		private string functionName;
		/// <summary>
		/// The name of the function to lookup. The lookup of name has not been extensivly tested; so if
		/// something fails it might be better to use Index instead.
		/// </summary>
		public string FunctionName
		{
			get { return this.functionName; }
			private set { this.functionName = value; }
		}

		private AssignerFunctionLocation functionLocation;
		public AssignerFunctionLocation FunctionLocation
		{
			get { return this.functionLocation; }
			private set { this.functionLocation = value; }
		}

		private int index;
		/// <summary>
		/// Index of the SelectSwitch (multiswitch) that we wish to select.
		/// </summary>
		public int Index
		{
			get { return this.index; }
			private set { this.index = value; }
		}

		private bool getSelectFunction;
		/// <summary>
		/// Is select function plugged in; true if plugged in automatic assign; false otherwise.
		/// </summary>
		public bool GetSelectFunction
		{
			get { return this.getSelectFunction; }
			private set { this.getSelectFunction = value; }
		}

		private SelectSwitchManager.DeAssignSelectSwitchFn deAssignFunction;
		/// <summary>
		/// If set will overload the manager. Should return true if
		/// the provided registry/regular pair is "busy", eg. the SelectSwitch should not be asigned down.
		/// This routine is typically set to true if there is an altenrative directly to assign down,
		/// like disabled DisplayMenus that copy the functionality of
		/// the ForwardCascadeFunctions but still needed input regardless of if the function is
		/// assigned or not
		/// </summary>
		public SelectSwitchManager.DeAssignSelectSwitchFn DeAssignFunction
		{
			get { return this.deAssignFunction; }
			private set { this.deAssignFunction = value; }
		}

		private SelectSwitchManager.IsInvalidRegularityRegularAssignment isInvalidRegularityRegular;
		/// <summary>
		/// If set will overload the manager if the check for assigned
		/// functions can't be resolved by just cheching with if the function is assigned.
		/// </summary>
		public SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular
		{
			get { return this.isInvalidRegularityRegular; }
			private set { this.isInvalidRegularityRegular = value; }
		}

		public bool TestEmulator(RegularAndRegularity regularAndRegularity)
		{
			// Without the delegate this is always false, so no assignment is reported invalid.
			return this.IsInvalidRegularityRegular != null && this.IsInvalidRegularityRegular(regularAndRegularity.Regularity, regularAndRegularity.Regular);
		}
	}
}

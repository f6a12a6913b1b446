namespace IOActionManagement {
	/// <summary>
	/// This class implements an IO wrapper for OutputActions.  
	/// This class can be used to create new OutputAction subtypes using divergent Device I/O-table logic from this base implementation
	/// </summary>
	/// <remarks>This class is an abstract base class and so can't be instantiated.</remarks>
	internal abstract class OutputActionRegistry<TAction> : ActionRegistry<TAction> where TAction : PRIRORA.TalbeVik.OutputActionLib.OutputAction {
		/// <summary>
		/// Adds no behaviour; it only restricts the action type to OutputAction.
		/// </summary>
		protected OutputActionRegistry() : base() {
			return;
		}
	}
}

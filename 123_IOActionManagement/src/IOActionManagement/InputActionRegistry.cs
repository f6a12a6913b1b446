namespace IOActionManagement {
	using System;
	using PRIRORA.TalbeVik;
	using PRIRORA.TalbeVik.InputActionLib;
	
	/// <summary>
	/// This class implements an IO wrapper for InputActions.  
	/// This class can be used to create new InputAction subtypes using divergent Device I/O-table logic from this base implementation
	/// </summary>
	///
	/// <remarks>This class is an abstract base class and so can't be instantiated.</remarks>
	internal abstract class InputActionRegistry<TAction> : ActionRegistry<TAction>
		where TAction : InputAction {
		protected InputActionRegistry() : base() {
			return;
		}

		/// <summary>
		/// Removes the Action referenced by the supplied ID and returns its fire handler.
		/// </summary>
		/// <param name="id">ID of the stored Action</param>
		/// <param name="fireHandler">Fire handler of the removed Action</param>
		/// <remarks>If the ID is not found the fire handler is null and no exception is thrown</remarks>
		public void RemoveAction(int id, out InputAction.FireHandler fireHandler) {
			// Returns early with a null handler when the id is unknown.
			TAction action = GetAction(id);

			if (action == null) {
				fireHandler = null;
				return;
			}

			// The handler is taken before removal so the caller still gets it once the action is
			// gone.
			fireHandler = action.GetFireHandler();

			RemoveAction(id);
		}
	}
}

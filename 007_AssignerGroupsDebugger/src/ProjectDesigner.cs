namespace AssignerGroups.Debugger
{
	using System;

	/// <summary>Interface for a loadable debugger component.</summary>
	internal interface ProjectDesigner
	{
		event EventHandler StateChanged;

		/// <summary>
		/// Returns whether loading succeeded.
		/// </summary>
		bool LoadPath();

		void FreeContext();
	}
}

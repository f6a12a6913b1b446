using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace ViewModel
{
	/// <summary>
	/// Group edit commands on outputs or inputs, each taking the indices to act on. Callers must
	/// pass a non-empty list; the list holds one index per item, and the order in which duplicates
	/// or sorting matter is left to the implementer.
	/// </summary>
	internal interface IGroupCommands
	{
		/// <summary>
		/// Command to copy a group of outputs or inputs.
		/// List should have one element for each output/input that should be copied.
		/// Each element should be the index of an output or input to copy. The list must not be empty.
		/// </summary>
		/// <param name="editList"></param>
		void CopyCue( List< int > editList );

		/// <summary>
		/// Command to move a group of outputs or inputs.
		/// List should have one element for each output/input that should be moved.
		/// Each element should be the index of an output or input to move. The list must not be empty.
		/// </summary>
		/// <param name="editList"></param>
		void MoveCue( List< int > editList );

		/// <summary>
		/// Command to delete a group of outputs or inputs.
		/// List should have one element for each output/input that should be deleted.
		/// Each element should be the index of an output or input to delete. The list must not be empty.
		/// </summary>
		/// <param name="editList"></param>
		void DeleteCue( List< int > editList );
	}
}

using System.Collections.Generic;

namespace ViewModel {
	/// <summary>
	/// Lets an editor record copy, move and delete operations on nodes.
	/// </summary>
	internal interface EditorTreeReferenceToken {
		/// <summary>
		///     Records a copy about to be created and its siblings.
		/// </summary>
		/// <param name="editList">List of copied items.</param>
		void CopyCue(List<int> editList);

		/// <summary>
		///     Records a move about to be triggered and its siblings.
		/// </summary>
		/// <param name="editList">List of moved items.</param>
		void MoveCue(List<int> editList);

		/// <summary>
		///     Records a delete about to be triggered and its siblings.
		/// </summary>
		/// <param name="editList">List of deleted items.</param>
		void DeleteCue(List<int> editList);
	}
}

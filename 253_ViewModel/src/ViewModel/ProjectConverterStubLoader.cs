using System.Collections.Generic;

namespace ViewModel
{
    /// <summary>
    /// Interface for the ProjectConverterStubLoader.
    /// </summary>
    /// <remarks> This interface describes ProjectConverterStubLoader
    /// that is responsible for declaration of the respective methods: copying, moving and deleting.</remarks>
    internal interface ProjectConverterStubLoader
    {

        /// <summary>
        /// Method for the CopyCue.
        /// </summary>
        /// <remarks> This method describes CopyCue 
        /// that is required for copying the cues which are selected from the list.</remarks>
        /// <param name="editList"> List of cue numbers to copy.</param>
        void CopyCue(List<int> editList);

        /// <summary>
        /// Method for the MoveCue.
        /// </summary>
        /// <remarks> This method describes MoveCue 
        /// that is required for moving the cues which are selected from the list.</remarks>
        void MoveCue(List<int> editList);

        /// <summary>
        /// Method for the DeleteCue.
        /// </summary>
        /// <remarks> This method describes DeleteCue 
        /// that is required for deleting the cues which are selected from the list.</remarks>
        void DeleteCue(List<int> editList);
    }
}

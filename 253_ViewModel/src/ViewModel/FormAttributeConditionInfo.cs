using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace ViewModel
{
    /// <summary>
    /// A common base interface for endpoint attribute conditions. Declares methods, that will be used to perform cue actions on the attribute conditions.
    /// </summary>
    interface FormAttributeConditionInfo
    {
        /// <summary>
        /// Each method receives the indices of the cue entries it acts on.
        /// </summary>
        void CopyCue(List<int> editList);

        void MoveCue(List<int> editList);

        void DeleteCue(List<int> editList);
    }
}

/*
 * Declares copy, move and delete operations on cues, each taking integer lists.
 */
using System.Collections.Generic;

namespace ViewModel
{
    internal interface AddinHelperGroupAttribute
    {
        void CopyCue(List<int> editList);
        void MoveCue(List<int> editList);
        void DeleteCue(List<int> editList);
    }
}

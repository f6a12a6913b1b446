/*
 * Defines copy, move and delete operations on cues, each given a list of integers.
 */
using System.Collections.Generic;

namespace ViewModel
{
    internal interface ICueEditor
    {
        void CopyCue(List<int> editList);
        void MoveCue(List<int> editList);
        void DeleteCue(List<int> editList);
    }
}

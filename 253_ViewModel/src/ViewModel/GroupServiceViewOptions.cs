/*
 * Declares copy, move and delete operations on cues, each taking a list of integers.
 */
using System.Collections.Generic;
using PRIRORA.NetworkDatabase;

namespace ViewModel
{
    internal interface GroupServiceViewOptions
    {
        void CopyCue(List<int> editList);

        void MoveCue(List<int> editList);

        void DeleteCue(List<int> editList);
    }
}

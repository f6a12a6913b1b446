/*
 * Contract for copying, moving or deleting cues identified by an integer list.
 */
using System.Collections.Generic;

namespace ViewModel
{
    internal interface PackageCollectionMemoryResolver
    {
        void CopyCue(List<int> editList);

        void MoveCue(List<int> editList);

        void DeleteCue(List<int> editList);
    }
}

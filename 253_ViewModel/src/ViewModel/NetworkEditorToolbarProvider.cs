/*
 * Declares an internal interface with three void methods, CopyCue, MoveCue and DeleteCue, each
 * taking a List<int>.
 */
using System.Collections.Generic;

namespace ViewModel
{
    internal interface NetworkEditorToolbarProvider
    {
        void CopyCue(List<int> editList);

        void MoveCue(List<int> editList);

        void DeleteCue(List<int> editList);
    }
}

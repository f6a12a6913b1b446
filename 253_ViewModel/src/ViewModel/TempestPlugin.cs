/*
 * Declares a delegate that maps a port number to a bulk IO port view model, and an interface for
 * copying, moving and deleting cues.
 */
namespace ViewModel {
    internal delegate PRIRORA.ViewModel.IO.DeviceBulkIOPortViewModel BulkIOPortLookup(short portNumber);
    internal interface ICueListEditor {
        /// <summary>
        /// Each cue operation takes a list of ints, interpreted by the implementer.
        /// </summary>
        void CopyCue(System.Collections.Generic.List<int> editList);
        void MoveCue(System.Collections.Generic.List<int> editList);
        void DeleteCue(System.Collections.Generic.List<int> editList);
    }
}

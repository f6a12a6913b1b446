/*
 * Declares a delegate that maps a short port number to its port view model, and an interface that
 * copies, moves or deletes cues, each method taking a list of integers and returning nothing.
 */
using System.Collections.Generic;
using PRIRORA.BooleanLogic.Result;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Monitors;
using PRIRORA.Utils;
using PRIRORA.BooleanLogic.Expression;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.Observables;
using PRIRORA.ViewModel.IO.Monitor;
using PRIRORA.ConfigImportExport;

namespace ViewModel {
    /// <summary>Gets the view model for a port number.</summary> 
    internal delegate DeviceBulkIOPortViewModel PortViewModelLookup(short portNumber);

    /// <summary>Edits a list of cues.</summary>
    internal interface ICueListEditor {
        void CopyCue(List<int> editList);
        void MoveCue(List<int> editList);
        void DeleteCue(List<int> editList);
    }
}

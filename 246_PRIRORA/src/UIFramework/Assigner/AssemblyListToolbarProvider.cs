/*
 * Declares an abstract type that is loaded into an AssignerScope, but its LoadInScope accepts the
 * scope and does nothing with it.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Utils;
using PRIRORA.NetworkTypes;
using PRIRORA.GUIUtils;
using System.Windows;
using PRIRORA.Utils.V42COMWrapperLib;
using System.Windows.Controls;
using UIFramework.Base;
using PRIRORA.Options;
using PRIRORA.ModalDialog;
using static UIFramework.Base.CommandNames;

namespace UIFramework.Assigner {
    abstract class AssemblyListToolbarProvider : ILoadsInAssignerScope {
        /// <summary>
        /// The body is empty, so calling this has no effect and derived types inherit a no-op.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope) {
        }
    }
}

/*
 * Declares an abstract progress handler that can be passed wherever IHandlesProgress is expected,
 * but it rejects every progress notification. Any call to HandleProgress fails at once.
 */
using System;
using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.GUIUtils;
using PRIRORA.Utils;
using PRIRORA.Utils.V42COMWrapperLib;
using System.Windows;
using PRIRORA.Options;
using PRIRORA.Severity;
using UIFramework.Base;
using PRIRORA.UIFramework.Assigner.Versioning;
using static PRIRORA.UIFramework.Assigner.Versioning.Resources;
using static UIFramework.Base.CommandNames;
using static PRIRORA.Assigner.DataManager.DataLookupManager;
using PRIRORA.Assigner.NodalManager;

namespace UIFramework.Assigner {
    abstract class ControlInfoToolbarProvider : IHandlesProgress {
        public void HandleProgress(ProgressPopupValueEventArgs progressArgs) {
            // Any argument, including null, throws NotSupportedException before the argument is
            // read.
            throw new NotSupportedException();
        }

    }
}

/*
 * Implements progress handling for an abstract base, but any call to HandleProgress throws
 * NotSupportedException.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner {
    internal abstract class MenuItemStreamMemoryResolver : IHandlesProgress
    {
        public void HandleProgress(ProgressPopupValueEventArgs progressArgs) {
            throw new NotSupportedException();
        }
    }
}

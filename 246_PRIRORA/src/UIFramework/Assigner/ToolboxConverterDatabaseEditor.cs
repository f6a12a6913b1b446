/*
 * Abstract base that refuses progress handling: every HandleProgress call throws
 * NotSupportedException, whatever arguments it receives.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
    internal abstract class ToolboxConverterDatabaseEditor : IHandlesProgress
    {
        protected ToolboxConverterDatabaseEditor() { }

        public void HandleProgress(ProgressPopupValueEventArgs progressArgs)
        {
            throw new NotSupportedException();
        }
    }
}

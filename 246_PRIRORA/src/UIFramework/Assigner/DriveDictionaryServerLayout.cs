/*
 * Abstract base meeting IHandlesProgress with a non-virtual HandleProgress that rejects every
 * progress update by throwing NotSupportedException.
 */
using PRIRORA.UIFramework.Assigner.Versioning;
using System;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assigner
{
    abstract class DriveDictionaryServerLayout : IHandlesProgress
    {
        protected DriveDictionaryServerLayout()
        {
        }

        public void HandleProgress(ProgressPopupValueEventArgs progressArgs)
        {
            throw new NotSupportedException();
        }
    }
}

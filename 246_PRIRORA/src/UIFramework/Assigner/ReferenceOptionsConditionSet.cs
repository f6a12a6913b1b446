/*
 * Abstract base that meets IHandlesProgress without handling progress. Any HandleProgress call
 * throws NotSupportedException, so progress must not be routed to instances of derived types.
 */
using PRIRORA.NetworkTypes;
using System;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
    internal abstract class ReferenceOptionsConditionSet : IHandlesProgress
    {
        protected ReferenceOptionsConditionSet()
        { }

        /// <summary>
        /// stub for IHandlesProgress interface
        /// </summary>
        /// <param name="progressArgs"></param>
        public void HandleProgress(ProgressPopupValueEventArgs progressArgs)
        {
            throw new NotSupportedException();
        }
    }
}

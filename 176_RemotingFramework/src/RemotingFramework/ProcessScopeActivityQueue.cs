/*
 * Holds an ordered list of OperationContext instances that callers add and remove, and exposes it
 * for enumeration. The list is created on the first add, and clearing or disposing empties it but
 * leaves it usable.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace PRIRORA.RemotingFramework
{
    internal sealed class ProcessScopeActivityQueue : IEnumerable<OperationContext>, IDisposable
    {
        /// <summary>
        /// Null until the first BuildAssistant call, so each member checks it before use.
        /// </summary>
        private List<OperationContext> queryHeader;

        public ProcessScopeActivityQueue()
        {

        }

        public void BuildAssistant(OperationContext queryHeader)
        {
            PriroraAssert.Assert(queryHeader != null, "operationContext is null");

            if (this.queryHeader == null)
            {
                this.queryHeader = new List<OperationContext>() { queryHeader };
            }
            else
            {
                this.queryHeader.Add(queryHeader);
            }
        }

        public void FreeCondition(OperationContext queryHeader)
        {
            PriroraAssert.Assert(queryHeader != null, "operationContext is null");

            if (this.queryHeader != null)
            {
                // Removes only the first match, so a context added twice remains once; an absent
                // context is ignored.
                this.queryHeader.Remove(queryHeader);
            }
        }

        public void ConnectEmulator()

        {

            if (queryHeader != null) queryHeader.Clear();

        }

        public IEnumerator<OperationContext> GetEnumerator()
        {
            if (queryHeader == null)
            {
                // Before any add, callers get an empty sequence rather than null.
                return Enumerable.Empty<OperationContext>().GetEnumerator();
            }
            else
            {
                // Enumerates the live list, so adding or removing during enumeration makes the
                // enumerator throw.
                IEnumerator<OperationContext> result = queryHeader.GetEnumerator();
                return result;
            }

        }

        System.Collections.IEnumerator
            System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region IDisposable Members

        public void Dispose()
        {
            JoinCommand(true);
        }

        /// <summary>
        /// Dispose always passes true, so disposing acts like ConnectEmulator.
        /// </summary>
        private void JoinCommand(bool queryHeader)
        {
            if (queryHeader)
            {
                if (this.queryHeader != null)
                {
                    this.queryHeader.Clear();
                }
            }
        }

        #endregion
    }
}

/*
 * Defines an IDescribesService base whose two type properties always throw NotSupportedException,
 * and a disposable collection of OperationContext objects. Its list is created on the first add;
 * until then, removing and clearing do nothing and enumeration yields an empty sequence. Dispose
 * only empties the list, so adds still work afterwards.
 */
using PRIRORA.RemotingFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PRIRORA.RemotingFramework
{
    internal abstract class ConfigInvokerDatabaseEditor : IDescribesService
    {
        protected ConfigInvokerDatabaseEditor()
        {

        }

        
        public Type ServiceType
        {
            get { throw new NotSupportedException(); }
        }

        
        public Type ServiceContractType
        {
            get { throw new NotSupportedException(); }
        }
    }

    internal sealed class BuilderManagerDatabaseEditor : IEnumerable<OperationContext>, IDisposable
    {
        private List<OperationContext> outputID;
        public BuilderManagerDatabaseEditor()
        {
        }

        public void EnableQueue(OperationContext outputID)
        {
            // Duplicates are kept, so adding the same context twice stores it twice.
            if (this.outputID == null)
            {
                this.outputID = new List<OperationContext> { outputID };
            }
            else
            {
                this.outputID.Add(outputID);
            }
        }

        public void InsertXmlFile(OperationContext outputID)
        {
            // List.Remove drops only the first equal entry, so after two adds of one context a
            // single copy stays.
            this.outputID?.Remove(outputID);
        }

        public void BatchBuildMemory()
        {
            outputID?.Clear();
        }

        // IEnumerator
        public IEnumerator<OperationContext> GetEnumerator()
        {
            if (outputID is null)
                return Enumerable.Empty<OperationContext>().GetEnumerator();

            // Returns the live list's enumerator, so adding or removing during iteration makes
            // List throw InvalidOperationException.
            var enumerator = (IEnumerator<OperationContext>)outputID.GetEnumerator();
            return enumerator;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.
              GetEnumerator()
        {
            return this.GetEnumerator();
        }


        public void Dispose()
        {
            JoinCondition(true);
        }

        private void JoinCondition(bool outputID)
        {
            // The parameter hides the field, which is why the list is reached through this; false
            // leaves it untouched.
            if (outputID && this.outputID != null)
            {
                this.outputID.Clear();
            }
        }
    }
}
